using System.Windows.Controls;
using Rhino.ZalriTra.ViewModels;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// Paged list of rooms, all of them (type "all") or the joined ones; picking one opens its
    /// detail in the parent view.
    /// </summary>
    public partial class RoomListView : View
    {
        private readonly RoomListViewModel ViewModel;
        private readonly WorkoutMainView _parentView;

        public RoomListView(WorkoutMainView parentView, string type)
        {
            InitializeComponent();

            _parentView = parentView;
            ViewModel = new RoomListViewModel(type);
            DataContext = ViewModel;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Next page once less than 150 px remain below the viewport; the view model skips the
            // call while a page is loading.
            if (e.VerticalOffset > 0 && e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
                ViewModel.Load();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this again with no item.
            if (!(list.SelectedItem is Model.Room room))
                return;

            _parentView.GotoDetail(room);
            list.SelectedItem = null;
        }
    }
}
