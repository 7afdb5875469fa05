/*
 * Login screen code-behind: it moves focus between the phone and password fields, routes clicks to
 * the login-area navigation targets, and reacts to a login success event by optionally adding a
 * virtual power device before navigating on. The view model is taken from the DataContext that
 * InitializeComponent sets up from markup, and the Return key in the password box depends on it.
 * The success handler is subscribed once in the constructor and runs on the UI thread.
 */
using Prism.Regions;
using Rhino.ZalriTra.CustomControls;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : View
    {
        private LoginViewModel ViewModel;

        public LoginView()
        {
            InitializeComponent();
            // The cast yields null unless the markup assigns a LoginViewModel as DataContext, so
            // it must run after InitializeComponent.
            ViewModel = this.DataContext as LoginViewModel;
            this.Loaded += LoginView_Loaded;

            // ThreadOption.UIThread marshals the handler onto the dispatcher, so navigation and
            // the shared device list are touched from the UI thread.
            EventAggregator.GetEvent<LoginSuccessEvent>().Subscribe(() =>
            {
                //不准备连接实际设备的话，就添加一个虚拟功率设备
                if (!ConfigHelper.IsNeedContectedToDevice)
                {
                    var virtualPower = new VirtualPowerDevice();
                    // The check by DeviceNumber means repeated login successes add the virtual
                    // device to the shared discovered list only once.
                    var deviceExists = AntConnector.Instance().discoveredDevices.Exists(d =>
                         d.DeviceNumber == virtualPower.DeviceNumber);
                    if (!deviceExists)
                    {
                        AntConnector.Instance().discoveredDevices.Add(virtualPower);
                    }
                }
               
                // Navigation runs after the device setup, so the next screen already sees the
                // virtual device.
                LoginNavigation("loginSucess");
            }, Prism.Events.ThreadOption.UIThread);
           
        }

        private void LoginView_Loaded(object sender, RoutedEventArgs e)
        {
            // The phone control wraps an inner TextBox, which is the element that receives
            // keyboard focus.
            this.txtPhone.TextBox.Focus();
            this.txtPhone.TextBox.TextChanged += TextBox_TextChanged;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ForgotPwd_Click(object sender, MouseButtonEventArgs e)
        {
            LoginNavigation("resetPwd");
        }

        private void Regist_Click(object sender, MouseButtonEventArgs e)
        {
            LoginNavigation("regist");
        }

        private void restartApp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppUpdateHelper.RestartApp();
        }

        private void txtPwd_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab jumps back to the phone field, and Return runs LoginCommand with no parameter.
            if (e.Key == Key.Tab)
                txtPhone.Select();
            if (e.Key == Key.Return)
                ViewModel.LoginCommand.Execute(null);
        }

        private void autoLogin_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void TxtPhone_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                txtPwd.Select();
        }

        private void TxtPhone_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Delete or Backspace in the phone field empties the password box, so the
            // password is cleared whenever the account text is edited this way.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                this.txtPwd.Text = "";
                return;
            }
        }

        private void RunRouteBtn_Click(object sender, RoutedEventArgs e)
        {
            View.RunRouteVersion();
        }
    }
}
