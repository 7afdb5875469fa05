/*
 * Copies the selected values of one multi-select list into PlanFilterViewModel.SelectedTypes.
 * SetList changes the target in place, adding what is missing and removing what is extra. Reset
 * clears the selection and the recommend flag. Closing only collapses the view, so its state is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rhino.ZalriTra.ViewModels;
using System.Collections.ObjectModel;

namespace Rhino.ZalriTra.Views
{
    public partial class PlanFilterView : View
    {
        private PlanFilterViewModel ViewModel;

        public PlanFilterView()
        {
            InitializeComponent();

            this.DataContextChanged += PlanFilterView_DataContextChanged;
        }

        private void PlanFilterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.ViewModel = DataContext as PlanFilterViewModel;
            if (ViewModel == null)
                return;
        }

        private void Times_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ToArray evaluates the selection once, so each Contains check in SetList scans a
            // fixed array.
            var times = this.times.SelectedItems.Cast<FilterItemModel>().Select(d => d.Value).ToArray();
            SetList(times, ViewModel.SelectedTypes);
        }

        private void SetList(string[] source, ObservableCollection<string> target)
        {
            foreach (var x in source)
            {
                if (!target.Contains(x))
                    target.Add(x);
            }

            foreach (var x in target.ToList())
            {
                // The target is copied with ToList first, because removing while enumerating the
                // collection itself would throw.
                if (!source.Contains(x))
                    target.Remove(x);
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedItem to null deselects every item in the list.
            times.SelectedItem = null;

            ViewModel.IsRecommend = false;
        }

        private void CloseFilterView_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void CbRecommend_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
