using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rhino.ZalriTra.ViewModels;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// One room: its details, members, showcase images, workouts, plans and members' rides.
    /// </summary>
    public partial class RoomDetailView : View
    {
        private readonly RoomDetailViewModel ViewModel;

        public RoomDetailView(Model.Room room)
        {
            InitializeComponent();

            ViewModel = new RoomDetailViewModel(room.Id);
            DataContext = ViewModel;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // More member rides once less than 150 px remain below the viewport; the view model
            // skips the call while a page is loading.
            if (e.VerticalOffset > 0 && e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
                ViewModel.LoadWorkout();
        }

        private void MemberSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.SearchMember(memberSearch.Text);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Shown to the owner only. Saving publishes RoomUpdateEvent with this room's id, which
            // reloads this detail.
            OpenRight(new RoomEditView { DataContext = new RoomEditViewModel(ViewModel.Model) });
        }

        private void Notices_Click(object sender, RoutedEventArgs e)
        {
            // Shown to the owner only, once the detail has loaded. The notices view starts from
            // the room's loaded notices, newest first.
            var notices = new RoomNoticesViewModel(ViewModel.Model);
            foreach (var notice in ViewModel.Notices.OrderByDescending(n => n.Id))
            {
                notices.List.Add(notice);
            }
            OpenRight(new RoomNoticesView { DataContext = notices });
        }

        private void Plans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this again with no item. A plan started from
            // here carries the room, so PlanView stores the room id on its plan record.
            if (!(plans.SelectedItem is Model.Plan plan))
                return;

            OpenRight(new PlanView(plan) { Source = "room", SourceId = ViewModel.Id });
            plans.SelectedItem = null;
        }
    }
}
