/*
 * Shows one room member in a list and lets the owner accept or reject a pending request. The
 * member comes from DataContext, and its Sex value picks the icon. Its State sets which parts are
 * visible. Accept and Reject call the member service with the member id, then on success set the
 * state locally and redraw.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// RoomDetailMemberItem.xaml 的交互逻辑
    /// </summary>
    public partial class RoomDetailMemberItem : View
    {
        /// <summary>
        /// Kept in step with DataContext and read by the button handlers and Init.
        /// </summary>
        private RoomMember Model;
        private RoomMemberService _roomMemberService;

        public RoomDetailMemberItem()
        {
            this.InitializeComponent();
            this._roomMemberService = new RoomMemberService();
            this.DataContextChanged += RoomDetailMemberItem_DataContextChanged;
        }

        private void RoomDetailMemberItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a RoomMember gives null, and the early return leaves
            // whatever the item showed before.
            var model = this.DataContext as RoomMember;
            this.Model = model;
            if (this.Model == null)
            {
                return;
            }
            // Sex "2" picks the female icon; any other value, including null, picks the male one.
            var url = model.Sex == "2" ? @"/Images/1-女.png" : @"/Images/1-男.png";
            // The pack URI loads the image from the application's own resources.
            this.imgSex.Source = new BitmapImage(new Uri(@"pack://application:,,," + url));
            Init();
        }

        private async void BtnPass_Click(object sender, RoutedEventArgs e)
        {
            // true means accept; on success the local state becomes 1 without reloading the member
            // from the server.
            var json = await _roomMemberService.Handle(this.Model.Id, true);
            if (!json.result)
            {
                ShowErrMsg(json.errMsg);
                return;
            }
            ShowMsg("操作成功");
            this.Model.State = 1;
            Init();
        }

        private async void BtnReject_Click(object sender, RoutedEventArgs e)
        {
            // false means reject; on success the state becomes 2, which hides the item.
            var json = await _roomMemberService.Handle(this.Model.Id, false);
            if (!json.result)
            {
                ShowErrMsg(json.errMsg);
                return;
            }
            ShowMsg("操作成功");
            this.Model.State = 2;
            Init();
        }

        private void Init()
        {
            // State 0 is pending: both action buttons show and the area text is hidden.
            if (this.Model.State == 0)
            {
                this.Visibility = Visibility.Visible;
                this.txtArea.Visibility = Visibility.Collapsed;
                this.txtCreated.Visibility = Visibility.Visible;
                this.btnPass.Visibility = Visibility.Visible;
                this.btnReject.Visibility = Visibility.Visible;
            }
            else if (this.Model.State == 1)
            {
                this.Visibility = Visibility.Visible;
                this.txtArea.Visibility = Visibility.Visible;
                this.txtCreated.Visibility = Visibility.Collapsed;
                this.btnPass.Visibility = Visibility.Collapsed;
                this.btnReject.Visibility = Visibility.Collapsed;
            }
            else if (this.Model.State == 2)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
