/*
 * Lets the user pick a workout from a list that loads 20 entries per page and filters on the
 * keyword box. Each entry is a SelectWorkoutItem that receives the Selected callback, and the pick
 * reaches the caller through that callback. Loading starts when the control has loaded. Scrolling
 * near the bottom appends the next page, and editing the keyword reloads the list from the first
 * page.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra
{
    /// <summary>
    /// SelectWorkoutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWorkoutDialog : UserControl
    {
        private int pageIndex = 0;
        private readonly WorkoutService _workoutService;
        private readonly WorkoutRecordService _workoutRecordService;
        /// <summary>
        /// Passed to every item; the item uses it to return the chosen plan.
        /// </summary>
        private Action<TrainingPlanData> Selected;
        public SelectWorkoutDialog(Action<TrainingPlanData> func)
        {
            InitializeComponent();
            _workoutService = new WorkoutService();
            _workoutRecordService = new WorkoutRecordService();
            Selected = func;
            Loaded += SelectWorkoutDialog_Loaded;
        }

        private void SelectWorkoutDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        private void Load(int pageIndex = 0)
        {
            // Page 0 starts a fresh list; every later page is appended to what is already shown.
            if (pageIndex == 0) spallkc.Children.Clear();
            var pageSize = 20;
            var lstnotplan = _workoutService.GetListForEditPlan(PubCommData.CurrentUser, pageIndex, pageSize, keyword.Text);

            foreach (var item in lstnotplan)
            {
                // Entries with a blank MemberName are shown with a fixed label instead.
                if (string.IsNullOrWhiteSpace(item.MemberName))
                {
                    item.MemberName = "功率房";
                }
                // Makes one service call per entry to count the current user's records for that
                // workout.
                item.MyTotal = _workoutRecordService.Count(PubCommData.CurrentUser.Id, item.id);
                var planitem = new SelectWorkoutItem(item, Selected);
                spallkc.Children.Add(planitem);
            }
        }
        /// <summary>
        /// Guards against a second page load starting while one is still being added.
        /// </summary>
        bool loadingPage = false;
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (loadingPage) return;
            // Loads the next page once less than 150 units of content remain below the viewport.
            // For example, with ExtentHeight 1000, VerticalOffset 600 and ViewportHeight 300, 100
            // units remain, so the next page loads.
            if ((e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight)) < 150)
            {
                loadingPage = true;
                pageIndex++;
                Load(pageIndex);
                loadingPage = false;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void Keyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new keyword restarts paging, so the list is cleared and refilled with matches from
            // page 0.
            pageIndex = 0;
            Load(pageIndex);
        }
    }
}
