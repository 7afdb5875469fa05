/*
 * Registration screen: it checks the phone, captcha and password, sends them to
 * UserService.Register, and goes back to login after the success message. A successful captcha
 * request disables the captcha button and starts a one-second timer. The timer's Elapsed handler
 * counts timeCnt down and updates the button label through the Dispatcher. When the count runs
 * out, the handler turns itself off. timeCnt is shared between the click handler, which resets it,
 * and the timer thread, which decrements it.
 */
using Prism.Events;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// RegistView.xaml 的交互逻辑
    /// </summary>
    public partial class RegistView : View
    {
        /// <summary>
        /// Seconds left in the captcha countdown, reset to 60 before each run.
        /// </summary>
        private int timeCnt = 60;
        /// <summary>
        /// System.Timers.Timer raises Elapsed every 1000 ms on a thread-pool thread, not the UI
        /// thread.
        /// </summary>
        private Timer timer = new Timer(1000);
        private readonly UserService _userService;

        public RegistView() 
        {
            InitializeComponent();
            _userService = new UserService();

            timer.AutoReset = true;
            timer.Elapsed += Timer_Elapsed;
            // The timer starts stopped, and only a successful captcha request enables it.
            timer.Enabled = false;
        }

        private async void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtPhone.Text))
            {
                ShowErrMsg(GetLang("Login.PInputMobileOrEmail"));
                return;
            }
            if (string.IsNullOrWhiteSpace(this.txtCaptcha.Text))
            {
                ShowErrMsg(GetLang("Register.PInputCaptcha"));
                return;
            }

            // The trimmed values are written back to the text boxes, so the model and the visible
            // fields match. The password is not trimmed.
            txtPhone.Text = txtPhone.Text.Trim();
            txtCaptcha.Text = txtCaptcha.Text.Trim();

            // Area is fixed and the other profile fields are sent empty; only the mobile, captcha
            // and password come from the form.
            var model = new
            {
                NickName = "",
                Mobile = txtPhone.Text,
                Captcha = txtCaptcha.Text,
                Pwd = txtPwd.Password,
                Area = "中国",
                Province = "",
                City = "",
                Email = "",
                Avatar = ""
            };
            // This is the only password rule: 5 characters are rejected and 6 pass, and an empty
            // password fails at length 0.
            if (model.Pwd.Length < 6)
            {
                ShowErrMsg(GetLang("Register.PInputPwd"));
                return;
            }

            var result = await _userService.Register(model);
            if (result.result)
            {
                // GetValueOrDefault(true) counts a null dialog result as confirmation, so only an
                // explicit false keeps the user here.
                if (ShowMsg(GetLang("Register.SuccessMsg")).GetValueOrDefault(true))
                    LoginNavigation("login");
            }
            else
            {
                ShowErrMsg(result.errMsg);
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private async void getCaptcha_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Unlike the registration path, the account text is sent untrimmed.
            var accountId = txtPhone.Text;

            if (string.IsNullOrWhiteSpace(accountId))
            {
                ShowMsg(GetLang("Login.PInputMobileOrEmail"));
                return;
            }

            var ret = await _userService.GetCaptcha(accountId);
            if (ret.result)
            {
                // The button stays disabled until the timer restores it.
                this.btnGetCaptcha.IsEnabled = false;
                timeCnt = 60;
                timer.Enabled = true;
            }
            else
            {
                ShowErrMsg(ret.errMsg);
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Starting at 60, the first tick shows "(59s)". The tick that finds timeCnt at 1
            // restores the button, so the label changes 59 times and the button re-enables on the
            // 60th tick.
            if (timeCnt > 1)
            {
                timeCnt--;
                // Dispatcher.Invoke is needed because WPF controls may only be touched on their
                // own thread, and Elapsed runs elsewhere.
                this.Dispatcher.Invoke(() => {
                    this.btnGetCaptcha.Content = GetLang("Register.Send") + " (" + timeCnt.ToString() + "s)";
                });
            }
            else
            {
                this.Dispatcher.Invoke(() => {
                    this.btnGetCaptcha.IsEnabled = true;
                    this.btnGetCaptcha.Content = GetLang("Register.GetCaptcha");
                });
                // This stops further ticks, and the next successful captcha request starts a new
                // countdown.
                timer.Enabled = false;
            }
        }

        private void Login_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoginNavigation("login");
        }

        private void ForgotPwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoginNavigation("resetPwd");
        }

        private void area_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
