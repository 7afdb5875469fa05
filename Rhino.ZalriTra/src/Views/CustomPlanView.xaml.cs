/*
 * Lists custom plans, loads more as the user scrolls near the end, and routes a chosen plan by its
 * state. The view model gets the origin string and becomes the data context. Edited plans open in
 * a PlanView on the right, and all others go to the view model's EditCommand.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// CustomPlanView.xaml 的交互逻辑
    /// </summary>
    public partial class CustomPlanView : View
    {
        ViewModels.CustomPlanViewModel ViewModel;
        private readonly Services.PlanService _planService;
        bool isLoading = false;
        public CustomPlanView(string origin)
        {
            InitializeComponent();
            _planService = new Services.PlanService();
            this.ViewModel = new ViewModels.CustomPlanViewModel();
            this.ViewModel.Origin = origin;
            this.DataContext = this.ViewModel;
        }

        /// <summary>
        /// Example: extent 1000, offset 700 and viewport 200 leave 100 px below the viewport, which
        /// is under 150, so Load runs. An offset of 0 never loads.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isLoading)
            {
                return;
            }
            if (e.VerticalOffset <= 0)
            {
                return;
            }
            if (e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
            {
                isLoading = true;
                ViewModel.Load();
                isLoading = false;
            }
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            // No plan: the editor opens a new one.
            ViewModel.EditCommand.Execute(null);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var plan = list.SelectedItem as Model.Plan;
            if (plan == null)
            {
                return;
            }

            if (plan.State == Model.PlanState.Edited)
            {
                var view = new PlanView(plan);
                this.OpenRight(view);
            }
            else
            {
                ViewModel.EditCommand.Execute(plan);
            }
            // Clearing the selection lets the same plan be chosen again; the SelectionChanged this
            // raises stops at the null check.
            list.SelectedItem = null;
        }

    }
}
