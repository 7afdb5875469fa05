/*
 * Lists the current user's workout records page by page and opens a detail view for a chosen
 * record. Load advances a shared page index, clears the list when it starts again from page zero,
 * and appends twenty records filtered by the upper-cased search keyword. Scrolling near the bottom
 * loads the next page. Search, delete and add events reload or edit the list. Selecting a row
 * opens that record and then clears the selection.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// TrainHistorysView.xaml 的交互逻辑
    /// </summary>
    public partial class TrainHistorysView : View
    {
        private readonly WorkoutRecordService _workoutRecordService;
        private TrainHistorysViewModel ViewModel;

        public TrainHistorysView()
        {
            InitializeComponent();

            _workoutRecordService = new WorkoutRecordService();
            ViewModel = new TrainHistorysViewModel();
            this.DataContext = ViewModel;

            this.Loaded += Allkc_Loaded;
        }

        private void Allkc_Loaded(object sender, RoutedEventArgs e)
        {
            Load();

            // The search and delete handlers do nothing while the view has no parent; the add
            // handler reloads in either case.
            EventAggregator.GetEvent<SearchEvent>().Subscribe((p) =>
            {
                if (this.Parent == null)
                {
                    return;
                }
                // Setting -1 makes the next Load step to page 0, which clears the list and fetches
                // the first page again.
                pageIndex = -1;
               Load();
            });

            EventAggregator.GetEvent<DeleteWorkoutRecordEvent>().Subscribe((id) =>
            {
                if (this.Parent == null)
                {
                    return;
                }
                // SingleOrDefault throws if more than one listed record has this id.
                ViewModel.List.Remove(ViewModel.List.SingleOrDefault(r => r.Id == id));
            });

            EventAggregator.GetEvent<AddWorkoutRecordEvent>().Subscribe(() =>
            {
                pageIndex = -1;
                Load();
            });
        }

        /// <summary>
        /// Starts at -1 so the first Load works on page 0.
        /// </summary>
        int pageIndex = -1;
        private void Load()
        {
            pageIndex++;
            if (pageIndex <= 0)
            {
                ViewModel.List.Clear();
            }

            var list = _workoutRecordService.GetList(PubCommData.CurrentUser.Id, pageIndex, 20, PubCommData.SearchKeyword.ToUpper());
            ViewModel.List.AddRange(list);

            txtcount.Text = ViewModel.List.Count.ToString();
        }

        bool isLoading = false;
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isLoading)
            {
                return;
            }
            // Scroll events at the very top never trigger loading.
            if (e.VerticalOffset <= 0)
            {
                return;
            }
            // For example, an extent of 1000, an offset of 400 and a viewport of 500 leave 100
            // below the view, which is under 150, so the next page loads.
            if (e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
            {
                isLoading = true;
                Load();
                isLoading = false;
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = this.list.SelectedItem as WorkoutRecord;
            if (selectedItem == null)
            {
                return;
            }

            WorkoutRecordView childView = new WorkoutRecordView(selectedItem);
            this.OpenRight(childView);
            // Clearing the selection lets the same row be chosen again later; the SelectionChanged
            // raised by this line returns early on the null item.
            this.list.SelectedItem = null;
        }
    }
}
