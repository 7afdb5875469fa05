/*
 * Shows a binding QR code or the already-bound panel, polls until the account is bound, and offers
 * an unbind action. BindData asks UserService for a QR code. On success it shows the code and
 * starts a background loop that checks HasBindWx every 300 ms after a 1.5 s pause; on failure it
 * shows the bound panel. When the check reports a binding, the loop updates the current user on
 * the UI thread, saves it and publishes UpdateUserInfoEvent. Unloading the view sets isStop, which
 * ends the loop, and unbinding rebuilds the state by calling BindData again.
 */
using Microsoft.AppCenter.Analytics;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// SupportMainView.xaml 的交互逻辑
    /// </summary>
    public partial class SupportMainView : View
    {
        UserService _userService;
        /// <summary>
        /// Written on the UI thread by Unloaded and read by the polling thread; apart from a found
        /// binding, it is the only way the loop ends.
        /// </summary>
        bool isStop;
        public SupportMainView()
        {
            InitializeComponent();
            _userService = new UserService();
            Unloaded += SupportMainView_Unloaded;
            this.BindData();
        }

        private void SupportMainView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.isStop = true;
        }

        private async void BindData()
        {
            var qrCodeResult = await _userService.GetBindQrCode();
            if (qrCodeResult.result)
            {
                // qrCodeResult.data is read as a URI string and loaded as the image.
                imgQrCode.Source = new BitmapImage(new Uri(qrCodeResult.data.ToString()));
                hasBindPanel.Visibility = Visibility.Hidden;
                unBindPanel.Visibility = Visibility.Visible;

                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(1500);
                    CheckBind();
                });
            }
            else
            {
                hasBindPanel.Visibility = Visibility.Visible;
                unBindPanel.Visibility = Visibility.Hidden;
            }
        }

        private void CheckBind()
        {
            while (!this.isStop)
            {
                var bindResult = _userService.HasBindWx();
                if (bindResult.result && bindResult.data != null)
                {
                    // Control and user changes have to happen on the UI thread, so the update is
                    // marshalled back with Invoke.
                    this.Dispatcher.Invoke(() =>
                    {
                        hasBindPanel.Visibility = Visibility.Visible;
                        unBindPanel.Visibility = Visibility.Hidden;
                        PubCommData.CurrentUser.WxHeadImg = bindResult.data.WxHeadImg;
                        PubCommData.CurrentUser.Nickname = bindResult.data.Nickname;
                        _userService.Update(PubCommData.CurrentUser);
                        this.EventAggregator.GetEvent<UpdateUserInfoEvent>().Publish();
                    });
                    break;
                }

                System.Threading.Thread.Sleep(300);
            }
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            this.GoTrainCourse();
        }

        private void BtnUnbind_Click(object sender, RoutedEventArgs e)
        {
            if (!this.ShowConfirmMsg("您确定要取消绑定吗？", ""))
            {
                return;
            }
            var unbindResult = _userService.UnbindWx();
            if (unbindResult.result)
            {
                PubCommData.CurrentUser = unbindResult.data;
                _userService.Update(PubCommData.CurrentUser);
                this.EventAggregator.GetEvent<UpdateUserInfoEvent>().Publish();
                BindData();
            }
            else
            {
                this.ShowErrMsg(unbindResult.errMsg);
            }
        }
    }
}
