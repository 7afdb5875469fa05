using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Prism.Ioc;

namespace Rhino.ZalriTra.Views
{
    public partial class MyPlanView : View
    {
        PlanRecord _planRecord;
        private PlanService _planService;
        private readonly PlanRecordService _planRecordService;
        private readonly PlanWeekService _planWeekService;
        private readonly PlanWorkoutService _planWorkoutService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordService _workoutRecordService;
        private readonly WorkoutService _workoutService;
        public MyPlanView()
        {
            InitializeComponent();
            _planService = new PlanService();
            _planRecordService = new PlanRecordService();
            _planWeekService = new PlanWeekService();
            _planWorkoutService = new PlanWorkoutService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordService = new WorkoutRecordService();
            _workoutService = Container.Resolve<WorkoutService>();
            this.Loaded += Wdxl_Loaded;
        }
        private void Wdxl_Loaded(object sender, RoutedEventArgs e)
        {
            BindData();
        }
        public void BindData()
        {
            // Looked up on every Loaded, so returning to this view shows a plan started or ended
            // elsewhere. With no active plan the empty panel is shown and nothing else is built.
            _planRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            if (_planRecord == null)
            {
                gdPlan.Visibility = Visibility.Collapsed;
                gdnull.Visibility = Visibility.Visible;
                return;
            }
            gdPlan.Visibility = Visibility.Visible;
            gdnull.Visibility = Visibility.Collapsed;
            spPlans.Children.Clear();
            // Only the text before the first '-' is shown; a name without '-' is shown whole.
            txtName.Text = _planRecord.Name.Split('-')[0];
            var plan = _planService.GetById(_planRecord.PlanId);
            txtQD.Text = GetLang("MyPlan."+_planWorkoutService.GetIntensity(plan.Id));
            gdPlan.Visibility = Visibility.Visible;
            //progress
            List<PlanWorkoutRecord> list = _planWorkoutRecordService.GetList(_planRecord.Id);
            if(list.Count()>0)
            {
                // A record counts as done once it has a workout record or is skipped. For example,
                // 10 records with 3 trained and 1 skipped give 40. The Count check above avoids
                // dividing by zero.
                progress.Value = ((double)(list.Count(p => !(string.IsNullOrWhiteSpace(p.WorkoutRecordId) && p.Skipped==false))) / list.Count)*100;
            }
            else
            {
                progress.Value = 0;
            }
            // The "0" format rounds to a whole percent, so 66.67 shows as "67%".
            progressTxt.Text = progress.Value.ToString("0")+"%";

            var lstWorkouts = _planWorkoutService.GetList(_planRecord.PlanId);
            var lstWeeks = _planWeekService.GetList(_planRecord.PlanId);
            for (int i = 0; i < lstWeeks.Count; i++)
            {
                var week = lstWeeks[i];
                // Workouts are matched to a week by its zero-based position in lstWeeks, so Week
                // values must start at 0 and follow the order of the week list.
                var lstWorkout = lstWorkouts.Where(l => l.Week == i).ToList();
                var lstData = _workoutService.GetTrainingPlanDataS(lstWorkout.Select(p => p.WorkoutId.ToString()).ToArray());

                // Tiles of a room plan carry the room as Source/SourceId. These values go on to
                // WorkoutRecordView or WorkoutView when the tile is opened.
                if (_planRecord.RoomId > 0)
                {
                    foreach (var val in lstData)
                    {
                        val.Source = "room";
                        val.SourceId = _planRecord.RoomId;
                    }
                }
                
                ucWeekInfoTop weekInfoTop = new ucWeekInfoTop(week, lstData, lstWorkout);
                weekInfoTop.SelectOK += WeekInfoTop_SelectOK;
                spPlans.Children.Add(weekInfoTop);
            }
        }

        private void WeekInfoTop_SelectOK(object sender, EventArgs e)
        {
            // The week control raises SelectOK with the tile's TrainingPlanData as sender, not
            // with itself.
            TrainingPlanData model = sender as TrainingPlanData;

            // This local shadows the field and reads the active plan at click time. If the plan
            // has ended since BindData ran, WorkoutView opens.
            var _planRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            if (_planRecord != null)
            {
                var _recordModel = _planWorkoutRecordService.Get(_planRecord.Id, model.id, model.Week, model.DayOfWeek);
                // Only a linked workout record opens the result view; a skipped tile without one
                // opens WorkoutView.
                if (_recordModel != null && !string.IsNullOrWhiteSpace(_recordModel.WorkoutRecordId))
                {
                    var view = new WorkoutRecordView(_workoutRecordService.GetById(_recordModel.WorkoutRecordId), model.Source, model.SourceId);
                    OpenRight(view);
                    return;
                }
            }

            var _view = new WorkoutView(model);
            OpenRight(_view);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoPlan();
        }


        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private async void stopPlan_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (_planRecord == null) { return; }
            // The panels swap only when StopPlan reports success; a false result leaves the plan
            // shown.
            if (await _planRecordService.StopPlan(_planRecord))
            {
                gdPlan.Visibility = Visibility.Collapsed;
                gdnull.Visibility = Visibility.Visible;
            }
        }

        private async void btnEnd_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // The rider confirms before anything is stopped.
            if (ShowConfirmMsg(GetLang("MyPlan.EndPlan"), GetLang("MyPlan.ClosingPlan")))
            {
                if (_planRecord == null)
                {
                    return;
                }
                if (await _planRecordService.StopPlan(_planRecord))
                {
                    gdPlan.Visibility = Visibility.Collapsed;
                    gdnull.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
