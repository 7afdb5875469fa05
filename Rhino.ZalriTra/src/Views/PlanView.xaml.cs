/*
 * Shows one training plan in detail: its name, short name and description, plus one ucWeekInfo per
 * plan week listing that week's workouts. Picking a workout opens a WorkoutView whose data carries
 * this view's Source and SourceId. The Border handler starts the plan. It asks for confirmation if
 * the member already has an active plan, then writes a PlanRecord. Next it copies each plan week
 * into a PlanWeekRecord and each plan workout into a PlanWorkoutRecord, linked by week index. It
 * saves them together, closes the right panel and publishes a FirstNavEvent with the my-plans
 * path.
 */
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
    /// PlanView.xaml 的交互逻辑
    /// </summary>
    public partial class PlanView : View
    {

        /// <summary>
        /// Names where the view was opened from; defaults to an empty string and is only compared
        /// with "room" when a plan is started.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
                                          "Source", typeof(string), typeof(PlanView),
                                          new PropertyMetadata(""));
        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        /// <summary>
        /// Defaults to 0; it is stored as the record's RoomId only when Source is "room" and the
        /// value is above 0.
        /// </summary>
        public static readonly DependencyProperty SourceIdProperty = DependencyProperty.Register(
                                            "SourceId", typeof(int), typeof(PlanView),
                                            new PropertyMetadata(0));
        public int SourceId { get => (int)GetValue(SourceIdProperty); set => SetValue(SourceIdProperty, value); }


        readonly Plan planModel;
        readonly PlanRecordService _planRecordService;
        readonly PlanWeekService _planWeekService;
        readonly PlanWeekRecordService _planWeekRecordService;
        readonly PlanWorkoutService _planWorkoutService;
        readonly PlanWorkoutRecordService _planWorkoutRecordService;
        public PlanView(Plan plan)
        {
            this.InitializeComponent();
            planModel = plan;
            this.gdcontrol.DataContext = plan;
            this.txtDescription.Text = plan.Description;
            this.Loaded += UcPlanInfo_Loaded;
            _planRecordService = new PlanRecordService();
            _planWeekService = new PlanWeekService();
            _planWeekRecordService = new PlanWeekRecordService();
            _planWorkoutService = new PlanWorkoutService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();

        }

        private void UcPlanInfo_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtcategory.Text = planModel.Name;
            this.txtSb.Text = planModel.ShortName;
            BindData();
        }

        public void BindData()
        {
            var allWorks = _planWorkoutService.GetList(planModel.Id);

            // Weeks are sorted by SortOrder and matched to workouts by position, so a workout's
            // Week is a zero-based index; e.g. Week 2 shows under the third week in SortOrder.
            var allWeeks = _planWeekService.GetList(this.planModel.Id).OrderBy(w => w.SortOrder).ToList();
            for (int i = 0; i < allWeeks.Count; i++)
            {
                var week = allWeeks[i];
                var dayWorks = allWorks.Where(w => w.Week == i).ToList();
                ucWeekInfo weekInfo = new ucWeekInfo(week, dayWorks);
                weekInfo.SelectOK += WeekInfo_SelectOK;
                // spPlans is never cleared here, so each further call to BindData appends another
                // full set of week controls.
                this.spPlans.Children.Add(weekInfo);
            }
        }

        private void WeekInfo_SelectOK(object sender, EventArgs e)
        {
            // The handler expects sender to be the selected TrainingPlanData; Source and SourceId
            // are copied onto that data before the view is opened.
            var data = sender as TrainingPlanData;
            WorkoutView workoutView = new WorkoutView(data);
            data.Source = this.Source;
            data.SourceId = this.SourceId;
            OpenRight(workoutView);
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseRight(false);
        }

        private void Border_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var oldModel = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            if (oldModel != null) //存在激活的训练计划，需要提示是否结束
            {
                // Declining the prompt returns before anything is written; accepting goes on to
                // create the new record without touching the old one in this method.
                if (!this.ShowConfirmMsg(GetLang("MyPlan.Replace"), GetLang("WorkoutView.Start")))
                {
                    return;
                }
            }

            // One timestamp is shared by Started and Updated on the plan record and by Updated on
            // every week and workout record.
            DateTime now = DateTime.Now;
            PlanRecord record = new PlanRecord();
            record.Id = Guid.NewGuid().ToString();
            record.MemberId = PubCommData.CurrentUser.Id;
            record.Name = planModel.Name;
            record.ShortName = planModel.ShortName;
            record.Description = planModel.Description;
            record.Color = planModel.Color;
            record.PlanId = planModel.Id;
            record.CategoryId = 0;
            record.SortOrder = planModel.SortOrder;
            record.IsDeleted = 0;
            record.IsNew = 0;
            record.IsActive = 1;
            record.SyncState = SyncState.WaitUpload;
            record.Started = now;
            record.Updated = now;
            // The comparison ignores case; with the default empty Source it fails, so RoomId stays
            // unset.
            if (this.Source.Equals("room", StringComparison.InvariantCultureIgnoreCase) && SourceId > 0)
            {
                record.RoomId = this.SourceId;
            }
            _planRecordService.AddPlan(record);

            // The child records take PlanRecordId and PlanId from the record read back as active
            // after AddPlan, not from the local record object.
            var addPlanRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            // Same SortOrder ordering as BindData, so position i in weekRecords matches the
            // zero-based Week used for workouts below.
            var weeks = _planWeekService.GetList(addPlanRecord.PlanId).OrderBy(w => w.SortOrder).ToList();
            List<PlanWeekRecord> weekRecords = new List<PlanWeekRecord>();
            foreach (var week in weeks)
            {
                PlanWeekRecord weekRecord = new PlanWeekRecord()
                {
                    PlanWeekId = week.Id,
                    PlanRecordId = addPlanRecord.Id,
                    Name = week.Name,
                    Description = week.Description,
                    Tips = "",
                    SortOrder = week.SortOrder,
                    IsNew = false,
                    Updated = now,
                    SyncState = SyncState.WaitUpload
                };
                // Each week record is added through its own service and also collected for the
                // combined _planRecordService.Add call after the loops.
                _planWeekRecordService.Add(weekRecord);
                weekRecords.Add(weekRecord);
            }


            var allWorkModels = _planWorkoutService.GetList(addPlanRecord.PlanId).OrderBy(w => w.Week).ToList();
            List<PlanWorkoutRecord> works = new List<PlanWorkoutRecord>();
            foreach (var w in allWorkModels)
            {
                PlanWorkoutRecord workoutRecord = new PlanWorkoutRecord
                {
                    PlanRecordId = addPlanRecord.Id,
                    PlanWeekRecordId = weekRecords[w.Week].Id,
                    PlanWorkoutId = w.Id,
                    WorkoutId = w.WorkoutId,
                    WorkoutRecordId = "",
                    Week = w.Week,
                    DayOfWeek = w.DayOfWeek,
                    Completed = null,
                    Skipped = false,
                    OutdoorRide = false,
                    SyncState = SyncState.WaitUpload,
                    Updated = now
                };
                _planWorkoutRecordService.Add(workoutRecord);
                works.Add(workoutRecord);
            }
            _planRecordService.Add(record, weekRecords, works);

            // The panel is closed before the navigation event is published.
            CloseRight(false);
            base.EventAggregator.GetEvent<FirstNavEvent>().Publish("/xljh/wdjh");
        }

    }
}
