/*
 * Edits the current user's profile. On Loaded it reloads the user by id and fills in nickname,
 * sex, unit, body and bike numbers, avatar and a country list read from an embedded JSON resource.
 * The save handler writes the fields back into that same loaded t_user and checks the numbers. It
 * then calls UpdateAndSync and, only on success, replaces PubCommData.CurrentUser, publishes
 * UpdateUserInfoEvent and runs the close callback. Because currUser is set in the Loaded handler,
 * saving depends on Loaded having run.
 */
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// ProfileView.xaml 的交互逻辑
    /// </summary>
    public partial class ProfileView : View
    {
        t_user currUser;
        readonly UserService _userService;
        readonly GlobalSettingService _globalSettingService;
        /// <summary>
        /// Supplied by the caller; it is invoked after a successful save, by the second option
        /// button, and before switching account.
        /// </summary>
        Action _closeAction;

        public ProfileView(Action close)
        {
            this.InitializeComponent();
            this._userService = this.Container.Resolve<UserService>();
            _globalSettingService = new GlobalSettingService();
            this._closeAction = close;
            this.Loaded += UcAccount_Loaded;
        }



        private void UcAccount_Loaded(object sender, RoutedEventArgs e)
        {
            currUser = _userService.GetById(PubCommData.CurrentUser.Id);


            this.txtuser.Text = txtNickName.Text = currUser.Nickname;
            // A Sex of 0 is treated as unset and shown as 1; the change lives only in memory until
            // a save.
            if (currUser.Sex == 0)
            {
                currUser.Sex = 1;
            }
            this.cboSex.SelectedValue = currUser.Sex.ToString();
            // Unit is used directly as the combo index; the save handler stores 0 for the metric
            // item and 1 for any other.
            this.cboUnit.SelectedIndex = currUser.Unit;

            this.txtWeight.Text = currUser.Weight.ToString();
            this.txtFTP.Text = currUser.FTP.ToString();
            this.txtMaxHeartRate.Text = currUser.MaxHeartRate.ToString();
            this.txtLJ.Text = currUser.WheelDiameter.ToString();
            this.txtBicycleWeight.Text = currUser.BicycleWeight.ToString();
            // The avatar comes from PubCommData.CurrentUser rather than the reloaded currUser; an
            // empty or whitespace value uses the bundled default image.
            if (string.IsNullOrWhiteSpace(PubCommData.CurrentUser.WxHeadImg))
            {
                this.imgHead.DataContext = "/Images/内页默认头像.png";
            }
            else
            {
                this.imgHead.DataContext = PubCommData.CurrentUser.WxHeadImg;
            }

            this.cboCountrys.ItemsSource = GetCountrys();
            this.cboCountrys.SelectedValue = currUser.Country;
        }

        List<string> GetCountrys()
        {
            //加载json文件
            List<string> countrys = new List<string>();
            // A missing resource gives a null stream and therefore an empty country list.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "Rhino.ZalriTra.Resources.country-by-abbreviation.json");
            if (stream != null)
            {
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                stream.Close();
                // 加载国家和地区列表
                JArray regionArray = JArray.Parse(Encoding.UTF8.GetString(buffer));
                foreach (JToken jToken in regionArray)
                {
                    // Only each entry's "country" string is kept, so the combo's values are plain
                    // names compared with currUser.Country.
                    countrys.Add(jToken.Value<string>("country"));
                }
            }
            return countrys;
        }

        private void bdQH_MouseLeftButtonDown(object sender, EventArgs e)
        {
            // Switching account is refused while a cycling window is open.
            if (UIHelper.ExistCyclingWindow())
            {
                return;
            }
            // Saved login info is cleared and remember-password and auto-login are turned off
            // before the close callback and the "switchAccount" navigation run.
            _globalSettingService.Update("LoginInfo", "");
            _globalSettingService.Update("RememberPwd", "False");
            _globalSettingService.Update("AutoLogin", "False");

            _closeAction();
            LoginNavigation("switchAccount");
        }

        private async void rbSub_Checked(object sender, RoutedEventArgs e)
        {
            if (cboSex.SelectedItem != null)
            {
                // Sex is decided from the selected item's display text in either language: "女" or
                // "Woman" gives 2, any other item or no selection gives 1.
                if (((ComboBoxItem)cboSex.SelectedItem).Content.ToString() == "女" || ((ComboBoxItem)cboSex.SelectedItem).Content.ToString() == "Woman")
                {
                    currUser.Sex = 2;
                }
                else
                {
                    currUser.Sex = 1;
                }
            }
            else
            {
                currUser.Sex = 1;
            }
            if (cboUnit.SelectedItem != null)
            {
                // The metric label in either language gives 0, any other item gives 1, and no
                // selection gives 0.
                if (((ComboBoxItem)cboUnit.SelectedItem).Content.ToString() == "度量(kg,km)" || ((ComboBoxItem)cboUnit.SelectedItem).Content.ToString() == "Metrics(kg,km)")
                {
                    currUser.Unit = 0;
                }
                else
                {
                    currUser.Unit = 1;
                }
            }
            else
            {
                currUser.Unit = 0;
            }
            currUser.Nickname = this.txtNickName.Text;

            // Non-numeric weight, max heart rate or bicycle weight stops the save with a message,
            // while FTP and wheel diameter fall back to 0.
            double weight, bicycleWeight; int maxHeartRate;
            if (!double.TryParse(this.txtWeight.Text, out weight) || !int.TryParse(this.txtMaxHeartRate.Text, out maxHeartRate) || !double.TryParse(this.txtBicycleWeight.Text, out bicycleWeight))
            {
                this.ShowErrMsg(GetLang("Common.PFillInAllFields"));
                return;
            }
            currUser.Weight = weight;


            int ftpint = 0; int.TryParse(this.txtFTP.Text, out ftpint);
            currUser.FTP = ftpint;
            currUser.MaxHeartRate = maxHeartRate;
            int lj = 0; int.TryParse(this.txtLJ.Text, out lj);
            currUser.WheelDiameter = lj;
            currUser.BicycleWeight = bicycleWeight;

            // With nothing selected the stored country is kept unchanged.
            if (cboCountrys.SelectedValue != null)
            {
                currUser.Country = cboCountrys.SelectedValue.ToString();
            }

            // PubCommData.CurrentUser is replaced only when UpdateAndSync reports success; on
            // failure the error text is shown and the view stays open.
            var jret = await _userService.UpdateAndSync(currUser);
            if (!jret.result)
            {
                this.ShowErrMsg(jret.errMsg);
                return;
            }
            PubCommData.CurrentUser = currUser;
            EventAggregator.GetEvent<UpdateUserInfoEvent>().Publish();
            _closeAction();
        }

        /// <summary>
        /// Closes without saving any edits.
        /// </summary>
        private void rbSub1_Checked(object sender, RoutedEventArgs e)
        {
            _closeAction();
        }


    }
}
