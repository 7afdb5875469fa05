/*
 * Hosts a workout list with two tabs (favorited and created) and hands every user action to
 * FavoriteWorkoutsViewModel, which owns sorting, searching, tab selection and paged loading. The
 * constructor binds the view model and gives its FilterViewModel to the filter panel. The Loaded
 * handler then selects the starting tab from the type argument. Scrolling near the bottom asks the
 * view model for the next page.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// FavoriteWorkoutsView.xaml 的交互逻辑
    /// </summary>
    public partial class FavoriteWorkoutsView : View
    {

        FavoriteWorkoutsViewModel ViewModel;
        bool isLoading;
        string type = "";
        /// <summary>
        /// An empty type, the default, makes the view open on the favorite tab.
        /// </summary>
        public FavoriteWorkoutsView(string type = "")
        {
            InitializeComponent();
            ViewModel = new FavoriteWorkoutsViewModel();
            this.DataContext = ViewModel;
            this.type = type;
            filterView.DataContext = ViewModel.FilterViewModel;
            Loaded += FavoriteWorkoutsView_Loaded;
        }

        private void FavoriteWorkoutsView_Loaded(object sender, RoutedEventArgs e)
        {
            // The click handlers ignore their arguments, so they are called with nulls here to
            // reuse their tab selection.
            if (type == "我的创建")
                MyCreated_MouseLeftButtonDown(null, null);
            else
                MyFavorite_MouseLeftButtonDown(null, null);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isLoading) return;
            // The early return stops a load when the list sits at the top, for example right after
            // it is filled.
            if (e.VerticalOffset <= 0)
                return;
            // Loads when under 150 px remain below the viewport; e.g. extent 2000, offset 1400,
            // viewport 500 leaves 100, so Load runs.
            if (e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
            {
                isLoading = true;
                ViewModel.Load();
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
            // Each keystroke waits 200 ms and then copies the box's current text, so several quick
            // changes each assign SearchWord, mostly with the latest text.
            await System.Threading.Tasks.Task.Delay(200);
            ViewModel.SearchWord = searchKeyword.Text;
        }
        private void OpenFilterView_Click(object sender, RoutedEventArgs e)
        {
            filterView.Visibility = Visibility.Visible;
        }

        private void MyFavorite_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tab model is read from the DataContext of the TextBlock inside the tab border
            // and cast to AllWorkoutsViewModel.TabModel.
            this.ViewModel.TypeCommand.Execute((myFavorite.Child as TextBlock).DataContext as AllWorkoutsViewModel.TabModel);
        }

        private void MyCreated_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ViewModel.TypeCommand.Execute((myCreated.Child as TextBlock).DataContext as AllWorkoutsViewModel.TabModel);
        }
    }
}
