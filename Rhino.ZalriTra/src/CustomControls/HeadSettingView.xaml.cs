/*
 * Shows the current user's nickname and head image. It refreshes them whenever the main window's
 * event aggregator publishes UpdateUserInfoEvent. Clicking the image switches the main window to
 * "my".
 */
using System.Windows;
using System.Windows.Input;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Views;

namespace Rhino.ZalriTra.CustomControls
{

    /// <summary>
    /// HeadSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HeadSettingView
    {
        public HeadSettingView()
        {
            InitializeComponent();
            Loaded += HeadSettingView_Loaded;
        }

        private void HeadSettingView_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscription is made in Loaded. Each Loaded adds another subscription.
            MainWindow.getInstance()._ea.GetEvent<UpdateUserInfoEvent>().Subscribe(delegate
            {
                // The label gets CommonHelper.SubString's shortened form (10, "..."), while the
                // tooltip keeps the full nickname.
                lblUser.Content = CommonHelper.SubString(PubCommData.CurrentUser.Nickname, 10, "...");
                lblUser.ToolTip = PubCommData.CurrentUser.Nickname;
                // A blank image address falls back to the bundled default image path.
                if (string.IsNullOrWhiteSpace(PubCommData.CurrentUser.WxHeadImg))
                    imgHead.DataContext = "/Images/内页默认头像.png";
                else
                    imgHead.DataContext = PubCommData.CurrentUser.WxHeadImg;
            }
            );

        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            MainWindow.getInstance().Switch("my");
        }
    }
}
