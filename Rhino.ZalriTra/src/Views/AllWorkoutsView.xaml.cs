/*
 * Shows a searchable, sortable list of workouts that loads more as the user scrolls, with a filter
 * panel bound to the view model's own filter model. Sort clicks, keyword typing and scroll
 * position are all forwarded to one AllWorkoutsViewModel created here, and a FilterFtpTest event
 * fills the search box from elsewhere in the app.
 */
using Prism.Events;
using Rhino.ZalriTra.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// AllWorkoutsView.xaml 的交互逻辑
    /// </summary>
    public partial class AllWorkoutsView : View
    {
        /// <summary>
        /// Created once in the constructor and shared by every handler, so sorting, searching and
        /// paging all act on the same list state.
        /// </summary>
        private AllWorkoutsViewModel ViewModel;
        public AllWorkoutsView()
        {
            InitializeComponent();
            ViewModel = new AllWorkoutsViewModel();
            this.DataContext = ViewModel;
            filterView.DataContext = ViewModel.FilterViewModel;
            // Setting the box text raises TextChanged, so the published event ends up as a search
            // through SearchKeyword_TextChanged.
            EventAggregator.GetEvent<FilterFtpTest>().Subscribe(() =>
            {
                searchKeyword.Text = "FTP测试";
            }, ThreadOption.UIThread);
        }
        /// <summary>
        /// Set only around the Load call, so scroll events raised while that call runs are ignored.
        /// </summary>
        private bool isLoading;

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isLoading)
            {
                return;
            }
            // An offset of zero or less means the list is at the top, which happens when it is
            // first shown or reset, so no page is requested then.
            if (e.VerticalOffset <= 0)
            {
                return;
            }
            // Loads more once less than 150 pixels remain below the viewport, e.g. extent 2000,
            // offset 1400 and viewport 500 leave 100, so Load runs.
            if ((e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight)) < 150)
            {
                isLoading = true;
                this.ViewModel.Load();
                isLoading = false;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SortCommand.Execute(ViewModel.HotSort);
        }
        private void TimeSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SortCommand.Execute(ViewModel.TimeSort);
        }
        private void UpdateSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SortCommand.Execute(ViewModel.UpdateSort);
        }

        private async void SearchKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke waits 200 ms and then copies whatever the box holds at that moment,
            // so quick typing sets SearchWord several times, each time to the latest text.
            await Task.Delay(200);
            this.ViewModel.SearchWord = this.searchKeyword.Text;
        }

        private void OpenFilterView_Click(object sender, RoutedEventArgs e)
        {
            this.filterView.Visibility = Visibility.Visible;
        }

        private void TssSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SortCommand.Execute(ViewModel.TSSSort);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
