/*
 * Browses official plans with infinite scroll, sorting, keyword search and a filter panel. The
 * constructor binds the page to a PlanOfficialViewModel and the filter panel to that model's
 * FilterViewModel. The first page loads on Loaded, and later pages load from the scroll handler.
 * Sort clicks pass one of the model's sort values to SortCommand, search text reaches SearchWord
 * after a short delay, and choosing a plan opens it in a PlanView on the right.
 */
using Rhino.ZalriTra.Services;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlanOfficialView.xaml 的交互逻辑
    /// </summary>
    public partial class PlanOfficialView : View
    {
        ViewModels.PlanOfficialViewModel ViewModel;
        private readonly PlanService _planService;
        bool isLoading = false;
        public PlanOfficialView()
        {
            InitializeComponent();
            this._planService = new PlanService();
            ViewModel = new ViewModels.PlanOfficialViewModel();
            this.DataContext = ViewModel;
            this.filterView.DataContext = this.ViewModel.FilterViewModel;
            this.Loaded += TrainingPlanOfficial_Loaded;
        }

        private void TrainingPlanOfficial_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Load();
        }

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
            // Less than 150 px left below the viewport triggers Load; isLoading blocks re-entry while
            // it runs.
            if (e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
            {
                isLoading = true;
                ViewModel.Load();
                isLoading = false;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ViewModel.SortCommand.Execute(this.ViewModel.HotSort);
        }

        private void TimeSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ViewModel.SortCommand.Execute(this.ViewModel.TimeSort);
        }

        private async void SearchKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke waits 200 ms and then copies the box's current text. Every keystroke
            // still sets SearchWord once, but with the text as it stands after the wait.
            await Task.Delay(200);
            this.ViewModel.SearchWord = searchKeyword.Text;
        }

        private void OpenFilterView_Click(object sender, RoutedEventArgs e)
        {
            this.filterView.Visibility = Visibility.Visible;
        }

        private void TssSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ViewModel.SortCommand.Execute(this.ViewModel.TSSSort);
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (list.SelectedItem == null)
            {
                return;
            }
            var plan = list.SelectedItem as Model.Plan;
            var view = new PlanView(plan);
            this.OpenRight(view);

            // Resetting to null lets the same plan be opened twice in a row; the SelectionChanged
            // this raises exits at the null check.
            this.list.SelectedItem = null;
        }
    }
}
