/*
 * Lists the user's rooms with their own MyRoomsViewModel and loads more as the list scrolls near
 * its end. A RoomUpdateEvent sets pageIndex to -1 and loads again on the UI thread. Picking a room
 * hands it to the parent view's GotoDetail. The add button opens an empty room editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Prism.Events;
using Rhino.ZalriTra.ViewModels;

namespace Rhino.ZalriTra.Views
{
    public partial class MyRoomsView : View
    {
        private bool isLoading;
        private MyRoomsViewModel ViewModel;
        private WorkoutMainView _parentView;

        public MyRoomsView(WorkoutMainView parentView)
        {
            InitializeComponent();

            _parentView = parentView;
            ViewModel = new MyRoomsViewModel();
            DataContext = ViewModel;

            base.EventAggregator.GetEvent<RoomUpdateEvent>().Subscribe(id => 
            {
                // pageIndex is set to -1 before Load, so the reload does not carry on from the
                // current page.
                ViewModel.pageIndex = -1;
                ViewModel.Load();
            }, ThreadOption.UIThread);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // isLoading stops a second Load while one is running. A zero or negative offset, such as
            // at the top of the list, never triggers paging.
            if (isLoading || e.VerticalOffset <= 0)
                return;

            // Loading starts within 150 px of the bottom. For example, extent 2000, offset 1300
            // and viewport 600 leave 100, so Load runs.
            if (e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
            {
                isLoading = true;
                ViewModel.Load();
                isLoading = false;
            }
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            RoomEditView detail = new RoomEditView();
            // A null room gives the editor nothing to edit, so it opens for a new room.
            detail.DataContext = new RoomEditViewModel(null);
            OpenRight(detail);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.Room room = list.SelectedItem as Model.Room;
            if (room == null)
                return;

            // The room is sent to the parent before the selection is cleared. Clearing raises this
            // handler again with null, which returns early.
            _parentView.GotoDetail(room);

            // 没有使用RaisePropertyChanged 手动处理
            list.SelectedItem = null;
        }
    }
}
