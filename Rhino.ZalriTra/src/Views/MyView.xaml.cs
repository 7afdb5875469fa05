/*
 * Account panel whose exit button logs the user out, unless UIHelper reports an open cycling
 * window. Saved login data, remember-password and auto-login are reset before it navigates to the
 * login view with "switchAccount".
 */
using CefSharp;
using Prism.Events;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// MyView.xaml 的交互逻辑
    /// </summary>
    public partial class MyView : View
    {        
        private readonly GlobalSettingService _globalSettingService;
        /// <summary>
        /// 构造函数
        /// </summary>
        public MyView()
        {
            InitializeComponent();
            _globalSettingService = new GlobalSettingService();
            this.Loaded += MyView_Loaded;
        }

        private void MyView_Loaded(object sender, RoutedEventArgs e)
        {
        }


        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // With a cycling window open, the click is ignored and no settings change.
            if (UIHelper.ExistCyclingWindow())
            {
                return;
            }
            // The stored values are cleared before LoginNavigation runs.
            _globalSettingService.Update("LoginInfo", "");
            _globalSettingService.Update("RememberPwd", "False");
            _globalSettingService.Update("AutoLogin", "False");
            this.LoginNavigation("switchAccount");
        }
    }    
}
