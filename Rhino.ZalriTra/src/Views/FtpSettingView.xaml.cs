/*
 * Panel for setting the current user's FTP. Each button changes PubCommData.CurrentUser, awaits
 * UserService.UpdateAndSync, then closes the right panel, or publishes a test event instead.
 */
namespace Rhino.ZalriTra.Views
{
    using Prism.Ioc;
    using Rhino.ZalriTra.Model;
    using Rhino.ZalriTra.Services;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// FtpSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class FtpSettingView : View
    {
        private readonly UserService _userService;
        public FtpSettingView()
        {
            InitializeComponent();
            _userService = this.Container.Resolve<UserService>();
        }
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var ftp = CommonHelper.ConvertToInt(this.txtFtp.Text);
            // Rejects zero or negative values before the shared user object is changed.
            if (ftp <= 0)
            {
                this.ShowErrMsg("ftp值必须大于0");
                return;
            }
            PubCommData.CurrentUser.FTP = ftp;
            // Awaited so the success message and panel close come only after the update finishes.
            await _userService.UpdateAndSync(PubCommData.CurrentUser);
            this.ShowMsg("保存成功");
            this.CloseRight(false);
        }

        private async void BtnDefaultFtp_Click(object sender, RoutedEventArgs e)
        {
            // Resets FTP to 200 without reading the text box.
            PubCommData.CurrentUser.FTP = 200;
            await _userService.UpdateAndSync(PubCommData.CurrentUser);
            this.ShowMsg("保存成功");
            this.CloseRight(false);
        }

        private void BtnTestFtp_Click(object sender, RoutedEventArgs e)
        {
            // Publishes FilterFtpTest for whichever subscriber starts the test, then closes the
            // panel.
            EventAggregator.GetEvent<FilterFtpTest>().Publish();
            this.CloseRight(false);
        }
    }
}
