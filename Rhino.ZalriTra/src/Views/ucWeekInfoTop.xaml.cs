/*
 * Week header for the current member's active plan. It shows the week name, the description,
 * completed versus planned time as "hh:mm/hh:mm", and an xmItem in each day Border of gdMain.
 * Completed time comes from a chain of record lookups: active plan record, then this week's
 * record, then the week's workout records, then each workout record's TotalTicks. Item selections
 * are re-raised through SelectOK.
 */
using Prism.Events;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// ucWeekInfoTop.xaml 的交互逻辑
    /// </summary>
    public partial class ucWeekInfoTop : View
    {
        List<PlanWorkout> planWorkoutList;
        PlanWeek planWeek;
        List<TrainingPlanData> currTrainingPlanDataList;
        private readonly PlanRecordService _planRecordService;
        private readonly PlanWeekRecordService _planWeekRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordService _workoutRecordService;
        private readonly WorkoutService _workoutService;
        private readonly PlanWeekService _planWeekService;

        public event EventHandler SelectOK;
     
        /// <summary>
        /// The plan data is passed in here, and the texts and days are filled in the constructor
        /// rather than on Loaded. Entries in trainingPlanDataList are changed in place by BindData.
        /// </summary>
        public ucWeekInfoTop(PlanWeek model,List<TrainingPlanData> trainingPlanDataList, List<PlanWorkout> planworkoutlist)
        {
            InitializeComponent();
            this.planWeek = model;
            this.currTrainingPlanDataList = trainingPlanDataList;
            this.planWorkoutList = planworkoutlist;
            this.Loaded += UcWeekInfoTop_Loaded;
            // The record services are created directly, while the workout and week services come
            // from the container. All of them must be assigned before the texts below and BindData
            // use them.
            _planRecordService = new PlanRecordService();
            _planWeekRecordService = new PlanWeekRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordService = new WorkoutRecordService();
            _workoutService = Container.Resolve<WorkoutService>();
            _planWeekService = Container.Resolve<PlanWeekService>();
            txtweek.Text = _planWeekService.GetWeekName(planWeek.Name);
            txtDescription.Text = planWeek.Description;
            BindData();
        }
        private void UcWeekInfoTop_Loaded(object sender, RoutedEventArgs e)
        {
        }
        public void BindData()
        {
            // Single throws unless each planned workout has exactly one data entry; TotalTicks
            // counts as seconds, so 3600 + 5400 gives 02:30.
            TimeSpan plannedTime = TimeSpan.FromSeconds(planWorkoutList.Sum(s => currTrainingPlanDataList.Single(w => w.id == s.WorkoutId).TotalTicks));

            // Completed time comes from the member's active plan record, narrowed to this week's
            // record. Both planRecord and weekRecord are dereferenced, so they must not be null.
            var planRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            var weekRecord = _planWeekRecordService.Get(planWeek.Id, planRecord.Id);
            // All workout records of the plan record are loaded and then reduced to those
            // belonging to this week's record.
            var weekWorkoutRecords = _planWorkoutRecordService.GetList(planRecord.Id).Where(r => weekRecord.Id == r.PlanWeekRecordId);
            int totalTime = 0;
            foreach (var item in weekWorkoutRecords)
            {
                var workoutRecord = _workoutRecordService.GetById(item.WorkoutRecordId);
                // When no workout record is found, the null passes to Convert.ToInt32 as 0, so it
                // adds nothing to the completed total.
                totalTime += Convert.ToInt32(workoutRecord?.TotalTicks);
            }
            TimeSpan doneTime = TimeSpan.FromSeconds(totalTime);
            // Only Hours and Minutes are printed. For example, 5400 s done of 9000 s planned gives
            // "01:30/02:30". Whole days are dropped, so 25 h shows as "01:00".
            txtTime.Text = string.Format("{0}:{1}/{2}:{3}", doneTime.Hours.ToString("00"), doneTime.Minutes.ToString("00"), plannedTime.Hours.ToString("00"), plannedTime.Minutes.ToString("00"));
            // The outer loop runs over workouts and the inner over borders. If two workouts fall
            // on the same day, the later one's xmItem replaces the earlier child.
            for (int j = 0; j < planWorkoutList.Count; j++)
            {
                foreach (var item in gdMain.Children)
                {
                    if (item is Border)
                    {
                        var bd = item as Border;
                        if (bd.Tag != null)
                        {
                            if (bd.Tag.ToString() == planWorkoutList[j].DayOfWeek.ToString())
                            {
                                // The data entry must exist, since it is dereferenced. Week is
                                // taken from the week's SortOrder and DayOfWeek from the plan
                                // workout before the item is built.
                                var trainingPlanData = currTrainingPlanDataList.SingleOrDefault(a => a.id == planWorkoutList[j].WorkoutId);
                                trainingPlanData.Week = Convert.ToInt32(planWeek.SortOrder);
                                trainingPlanData.DayOfWeek = planWorkoutList[j].DayOfWeek;
                                xmItem uc = new xmItem(trainingPlanData);
                                uc.SelectOK += XmItem_SelectOK;
                                bd.Child = uc;
                            }
                        }
                    }
                }
            }
        }
        private void XmItem_SelectOK(object sender, EventArgs e)
        {
            // Forwards with the xmItem as sender, so the host knows which day's item was chosen.
            SelectOK?.Invoke(sender, e);
        }
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapsed becomes Visible; every other state becomes Collapsed.
            txtDescription.Visibility = txtDescription.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
