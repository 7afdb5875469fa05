/*
 * Shows one plan week: its name, total planned duration, description, and one ucPlanWeekOne card
 * inside each day Border of gdMain. The training data for all of the week's workouts is fetched
 * once in the constructor; the texts and cards are filled when the control is Loaded. Card
 * selections are re-raised through this control's SelectOK.
 */
using Prism.Events;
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
    /// ucWeekInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ucWeekInfo : View
    {
        private List<PlanWorkout> _planWorkoutList;
        private PlanWeek _planWeek;
        private List<TrainingPlanData> currTrainingPlanDataList;
        private readonly WorkoutService _workoutService;
        private readonly PlanWeekService _planWeekService;

        public event EventHandler SelectOK;

        public ucWeekInfo(PlanWeek model, List<PlanWorkout> planWorkoutList)
        {
            InitializeComponent();
            _workoutService = Container.Resolve<WorkoutService>();
            _planWeekService = Container.Resolve<PlanWeekService>();
            this._planWeek = model;
            this._planWorkoutList = planWorkoutList;

            // One batch lookup by workout ids, given as strings. Both the duration sum and the
            // cards below read from this list.
            currTrainingPlanDataList = _workoutService.GetTrainingPlanDataS(planWorkoutList.Select(w => w.WorkoutId.ToString()).ToArray());
            this.Loaded += UcWeekInfo_Loaded;
        }
        private void UcWeekInfo_Loaded(object sender, RoutedEventArgs e)
        {
            txtWeek.Text = _planWeekService.GetWeekName(_planWeek.Name);
            // Single throws unless each planned workout has exactly one matching data entry.
            // TotalTicks is read as seconds; for example, 1800 + 2700 = 4500 is shown as
            // "01:15:00".
            int time = _planWorkoutList.Sum(p => currTrainingPlanDataList.Single(w => w.id == p.WorkoutId).TotalTicks);
            txtHours.Text = TimeSpan.FromSeconds(time).ToString();
            txtDescription.Text = _planWeek.Description;

            BindData();
        }

        public void BindData()
        {
            foreach (var item in gdMain.Children)
            {
                if (item is Border)
                {
                    var bd = item as Border;
                    if (bd.Tag != null)
                    {
                        // A Border matches when its Tag text equals the workout's DayOfWeek text.
                        // SingleOrDefault throws if two workouts share a day. Borders with no
                        // workout or no data keep their existing child.
                        var planWorkout = _planWorkoutList.SingleOrDefault(p => p.DayOfWeek.ToString() == bd.Tag.ToString());
                        if (planWorkout != null)
                        {
                            TrainingPlanData data = currTrainingPlanDataList.FirstOrDefault(a => a.id == planWorkout.WorkoutId);
                            if (data != null)
                            {
                                ucPlanWeekOne uc = new ucPlanWeekOne();
                                uc.DataContext = data;
                                uc.SelectOK += UcPlanWeekOne_SelectOK;
                                bd.Child = uc;
                            }
                        }
                    }
                }
            }
        }

        private void UcPlanWeekOne_SelectOK(object sender, EventArgs e)
        {
            // Forwards the event with the inner card as sender, so subscribers see which card was
            // chosen.
            SelectOK?.Invoke(sender, e);
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any state other than Collapsed, including Hidden, is switched to Collapsed;
            // Collapsed is switched to Visible.
            txtDescription.Visibility = txtDescription.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
