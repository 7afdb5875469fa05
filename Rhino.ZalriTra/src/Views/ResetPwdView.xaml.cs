/*
 * Password reset screen: it requests an update-password captcha for an account, then submits the
 * account, captcha and new password through UserService and returns to login. It uses the same
 * timer pattern as registration: a successful captcha request disables the button and enables a
 * one-second timer. Elapsed counts timeCnt down on a worker thread, updates the label via the
 * Dispatcher, and re-enables the button at the end. Here the countdown starts from 10 rather than
 * 60.
 */
using Prism.Events;
using Prism.Ioc;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Services;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// ResetPwdView.xaml 的交互逻辑
    /// </summary>
    public partial class ResetPwdView : View
    {
        private int timeCnt = 60;
        private Timer timer = new Timer(1000);
        private readonly UserService _userService;
        public ResetPwdView() 
        {
            InitializeComponent();
            timer.AutoReset = true;
            timer.Elapsed += Timer_Elapsed;
            timer.Enabled = false;
            // UserService comes from the container here, whereas the registration view constructs
            // its own instance.
            _userService = Container.Resolve<UserService>();

            this.Loaded += ResetPwdView_Loaded;
        }

        private void ResetPwdView_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the inner TextBox of the phone control once the view is loaded.
            txtPhone.TextBox.Focus();
        }

        private void Login_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoginNavigation("login");
        }

        private void Regist_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoginNavigation("regist");
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // With timeCnt at 10, the ticks show 9s down to 1s, and the tenth tick restores the
            // button and stops the timer.
            if (timeCnt > 1)
            {
                timeCnt--;
                this.Dispatcher.Invoke(()=> {
                    this.getCaptcha.Content = GetLang("Register.Send") + " (" + timeCnt.ToString() + "s)";
                });
            }

            else
            {
                this.Dispatcher.Invoke(() => {
                    this.getCaptcha.IsEnabled = true;
                    this.getCaptcha.Content = GetLang("Register.GetCaptcha");
                });
                timer.Enabled = false;
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // All three fields are required, and whitespace-only input counts as empty. There is
            // no password length rule on this path.
            if(string.IsNullOrWhiteSpace(this.txtPhone.Text) || string.IsNullOrWhiteSpace(this.txtCaptcha.Text) || string.IsNullOrWhiteSpace(this.txtpass.Password))
            {
                ShowErrMsg(GetLang("Common.PFillInAllFields"));
                return;
            }
            // The call's result and errMsg are read directly, without await.
            var ret = _userService.ResetPwd(txtPhone.Text, this.txtCaptcha.Text, txtpass.Password);
            if (!ret.result)
            {
                ShowErrMsg(ret.errMsg);
                return;
            }
            // .Value takes the dialog's result as given, and navigation happens only when it is
            // true.
            if (ShowMsg(GetLang("Common.SaveSuccessMsg")).Value)
            {
                LoginNavigation("login");
            }
        }

        private async void getCaptcha_Click(object sender, RoutedEventArgs e)
        {
            var phone = this.txtPhone.Text;

            if (string.IsNullOrWhiteSpace(phone))
            {
                ShowMsg(GetLang("Login.PInputMobileOrEmail"));
                return;
            }
            var ret = await _userService.SendUpdatePwdCaptcha(phone);
            if (ret.result)
            {
                this.getCaptcha.IsEnabled = false;
                // This countdown lasts ten ticks, about 10 seconds, before the button can be
                // clicked again.
                timeCnt = 10;
                timer.Enabled =true;
            }
            else
            {
                ShowErrMsg(ret.errMsg);
            }
            
            
        }
    }
}
