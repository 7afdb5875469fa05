/*
 * Shows a summary card for the Plan held in the control's DataContext. On Loaded it fills in the
 * week count, the average weekly TSS, the weekly hours and the average number of workouts per
 * week, using the plan and its week and workout services. Clicking the button opens a PlanView for
 * the same plan through OpenRight.
 */
using Prism.Ioc;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlanItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlanItemControl : View
    {
        readonly PlanService _planService;
        readonly PlanWeekService _planWeekService;
        readonly PlanRecordService _planRecordService;
        readonly WorkoutService _workoutService;
        readonly PlanWorkoutService _planWorkoutService;
        public PlanItemControl()
        {
            this.InitializeComponent();
            _planService = new PlanService();
            _planWeekService = new PlanWeekService();
            _planRecordService = new PlanRecordService();
            _workoutService = this.Container.Resolve<WorkoutService>();
            _planWorkoutService = new PlanWorkoutService();
            this.Loaded += PlanItemControl_Loaded;
        }



        private void PlanItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindData();
        }

        private void BindData()
        {
            // BindData runs on Loaded and needs DataContext to already be a Plan; otherwise model
            // is null and model.Id throws.
            var model = this.DataContext as Plan;
            var list = _planWorkoutService.GetList(model.Id);

            this.txtShortDesc.Text = $"{GetLang("Common.Training")}{_planWeekService.Count(model.Id)}{GetLang("Common.Week")}";
            this.txtTss.Text = model.WeekAverageTss.ToString("#") + "TSS";
            // WeekTime is divided by 3600, so it is read as seconds and shown as whole hours.
            this.txtHrs.Text = (model.WeekTime / 3600).ToString("0") + GetLang("Common.Hour");


            // With no plan workouts, txtRides keeps whatever text the XAML gives it.
            if (list.Any())
            {
                // Workouts are grouped by their Week number and counted per group, so weeks with
                // no workouts do not enter the average; e.g. 3 workouts in week 0 and 4 in week 1
                // give 3.5.
                var workoutsPerWeek = list.GroupBy(w => w.Week).Select(d => d.Count());
                this.txtRides.Text = workoutsPerWeek?.Average().ToString("0.#") + GetLang("Common.Time");
            }

        }

        private void Button_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Leaving the event unhandled lets the mouse press keep routing, so the button's Click
            // still reaches Button_Click.
            e.Handled = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PlanView view = new PlanView(this.DataContext as Plan);
            OpenRight(view);
        }
    }
}
