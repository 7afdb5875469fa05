/*
 * Copies the selections of five multi-select lists into the matching string collections on
 * FilterViewModel. Each list's SelectionChanged handler maps the selected FilterItemModel values
 * and passes them to SetList. SetList changes the target in place instead of replacing it. Reset
 * clears every list's selection and the recommend and video flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using Rhino.ZalriTra.ViewModels;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Model;
using System.Collections.ObjectModel;

namespace Rhino.ZalriTra.Views
{
    public partial class FilterView : View
    {
        private FilterViewModel ViewModel;

        public FilterView()
        {
            InitializeComponent();

            this.DataContextChanged += FilterView_DataContextChanged;
        }

        private void FilterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handlers below dereference ViewModel, so they rely on the DataContext being a
            // FilterViewModel by the time selections change.
            this.ViewModel = DataContext as FilterViewModel;
            if (ViewModel == null)
                return;
        }

        private void Times_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IEnumerable<string> times = this.times.SelectedItems.Cast<FilterItemModel>().Select(d => d.Value);
            SetList(times, ViewModel.SelectedTimes);
        }

        private void Targets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var targets = this.targets.SelectedItems.Cast<FilterItemModel>().Select(d => d.Value);
            SetList(targets, ViewModel.SelectedTargets);
        }

        private void Tss_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IEnumerable<string> tss = this.tss.SelectedItems.Cast<FilterItemModel>().Select(d => d.Value);
            SetList(tss, ViewModel.SelectedTSS);
        }

        private void IfList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ifs = this.ifList.SelectedItems.Cast<FilterItemModel>().Select(d => d.Value);
            SetList(ifs, ViewModel.SelectedIFs);
        }

        private void IntervalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var intervals = this.intervalList.SelectedItems.Cast<FilterItemModel>().Select(d => d.Value);
            SetList(intervals, ViewModel.SelectedIntervals);
        }

        /// <summary>
        /// This adds missing values and removes extra ones rather than clearing and refilling, so
        /// existing entries stay put. For example, target [a,b] with source [b,c] first becomes
        /// [a,b,c], then [b,c].
        /// </summary>
        private void SetList(IEnumerable<string> source, ObservableCollection<string> target)
        {
            foreach (var x in source)
            {
                if (!target.Contains(x))
                    target.Add(x);
            }

            // ToList takes a snapshot, because removing from an ObservableCollection while
            // enumerating it would throw.
            foreach (var x in target.ToList())
            {
                if (!source.Contains(x))
                    target.Remove(x);
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedItem to null deselects every item, even in a multi-select list.
            times.SelectedItem = null;
            targets.SelectedItem = null;
            tss.SelectedItem = null;
            ifList.SelectedItem = null;
            intervalList.SelectedItem = null;

            ViewModel.IsRecommend = false;
            ViewModel.HasVideo = false;

        }

        private void CloseFilterView_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing only hides the view, so selections and the view model survive until it is
            // shown again.
            this.Visibility = Visibility.Collapsed;
        }

        private void CbRecommend_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
