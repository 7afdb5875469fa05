/*
 * Drives the login screen. Load restores saved preferences and credentials, reads the update flag
 * and may fire the login command on its own. The command disables itself through IsEnabled while
 * Login runs. Login validates the input, calls the user service and, on success, stores settings
 * and protected credentials. It then runs two sync stages before publishing LoginSuccessEvent.
 * Status carries progress text, which the sync steps also set from background tasks.
 */
using Prism.Commands;
using Prism.Ioc;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Helper.Extensions;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Rhino.ZalriTra.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private bool _RememberPwd;
        private bool _AutoLogin;
        private bool _IsEnabled;
        private LanguageModel _Language;

        private readonly UserService _userService;
        private readonly WorkoutService _workoutService;
        private readonly GlobalSettingService _globalSettingService;
        private bool? _HasUpdate;

        public bool RememberPwd
        {
            get { return _RememberPwd; }
            set
            {
                SetProperty(ref _RememberPwd, value);
            }
        }
        public bool AutoLogin
        {
            get { return _AutoLogin; }
            set
            {
                // Turning AutoLogin on also turns RememberPwd on, because auto login depends on
                // restored credentials; turning it off leaves RememberPwd unchanged.
                SetProperty(ref _AutoLogin, value);
                if (value)
                {
                    RememberPwd = true;
                }
            }
        }
        public string UserName
        {
            get { return _UserName; }
            set { SetProperty(ref _UserName, value); }
        }
        public string Pwd
        {
            get { return _Pwd; }
            set { SetProperty(ref _Pwd, value); }
        }
        public string Status
        {
            get { return _Status; }
            set { SetProperty(ref _Status, value); }
        }
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                SetProperty(ref _IsEnabled, value);
            }
        }
        public ObservableCollection<LanguageModel> LanguageList
        {
            get { return _LanguageList; }
            set
            {
                SetProperty(ref _LanguageList, value);
            }

        }

        public LanguageModel Language
        {
            get { return _Language; }
            set
            {
                SetProperty(ref _Language, value);
                // The language is applied and saved only when it differs from the current one, so
                // restoring it in Load changes nothing; the value must not be null.
                if (value.Key != PubCommData.Language)
                {
                    (System.Windows.Application.Current as App).ChangeLang(value.Key);
                    _globalSettingService.Update("Language", value.Key);
                }

            }
        }

        public ICommand LoginCommand { get; private set; }

        private string _UserName = "";
        private string _Pwd = "";
        private string _Status = "";
        /// <summary>
        /// The list must contain the key held in PubCommData.Language, because Load picks it with
        /// Single, which throws otherwise.
        /// </summary>
        private ObservableCollection<LanguageModel> _LanguageList = new ObservableCollection<LanguageModel>()
            {
               new LanguageModel(){DisplayName="简体中文",Key="zh-CN"},
               new LanguageModel(){DisplayName="ENGLISH(US)",Key="en"}
            };

        private string _HeadImgSrc = "/Images/登录-头像.png";

        public string HeadImgSrc
        {
            get { return _HeadImgSrc; }
            set { SetProperty(ref _HeadImgSrc, value); }
        }

        public bool? HasUpdate
        {
            get { return _HasUpdate; }
            set { SetProperty(ref _HasUpdate, value); }
        }

        public LoginViewModel()
        {
            _userService = this.Container.Resolve<UserService>();
            _workoutService = this.Container.Resolve<WorkoutService>();
            _globalSettingService = this.Container.Resolve<GlobalSettingService>();
            // CanExecute follows IsEnabled, so the command stays disabled through login and sync.
            // IsEnabled returns to true after both success and a caught failure.
            LoginCommand = new DelegateCommand(async () =>
            {
                IsEnabled = false;
                try
                {
                    await Login();
                }
                catch (Exception ex)
                {
                    // A failed login or sync call is shown, not left to crash the app.
                    Log.ErrorLog(ex);
                    Status = "";
                    ShowErrMsg(ex.Message);
                }
                IsEnabled = true;
            }).ObservesCanExecute(() => IsEnabled);

            // Load runs in the constructor, so auto login can start while the view model is still
            // being created.
            Load();
        }

        private void Load()
        {
            // RememberPwd is read before AutoLogin because setting AutoLogin to true forces
            // RememberPwd to true.
            RememberPwd = _globalSettingService.GetValue<bool>("RememberPwd");
            AutoLogin = _globalSettingService.GetValue<bool>("AutoLogin");
            Language = this.LanguageList.Single(d => d.Key == PubCommData.Language);
            if (RememberPwd)
            {
                var loginInfo = UnprotectLoginInfo(_globalSettingService.GetValue<string>("LoginInfo"));
                if (!string.IsNullOrWhiteSpace(loginInfo))
                {
                    // Stored login info has the form "name,password"; the password may hold commas.
                    this.UserName = loginInfo.Split(new[] { ',' }, 2)[0];
                    this.Pwd = loginInfo.Split(new[] { ',' }, 2)[1];

                    // The avatar is looked up locally by user name, so the saved user's head image
                    // shows before logging in.
                    var user = this._userService.GetByPhone(UserName);
                    if (user != null && !string.IsNullOrWhiteSpace(user.WxHeadImg))
                    {
                        HeadImgSrc = user.WxHeadImg;
                    }
                }
            }
            // Input stays disabled while the update flag is read; if an update is pending it
            // remains disabled with this status text.
            IsEnabled = false;
            Status = GetLang("Login.CheckForUpdates");

            HasUpdate = AppUpdateHelper.HasUpdate;
            if (HasUpdate == true)
            {
                return;
            }

            Status = "";
            IsEnabled = true;

            // Auto login runs only with both fields filled, which happens only when credentials
            // were restored above.
            if (AutoLogin && !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Pwd))
            {
                LoginCommand.Execute(null);
            }
        }

        private static readonly object _lockLogin = new object();
        
        private async Task Login()
        {
            // A null update flag means no check result, so login is skipped without a message.
            if (HasUpdate == null)
            {
                return;
            }
            if (HasUpdate == true)
            {
                // A pending update blocks login: the user is told, and then the app restarts.
                ShowErrMsg(GetLang("Login.VersionUpdatedTips"), GetLang("Login.Reboot"));
                AppUpdateHelper.RestartApp();
                return;
            }
            if (string.IsNullOrWhiteSpace( UserName))
            {
                Status = "";
                ShowErrMsg(GetLang("Login.PInputMobileOrEmail"));
                return;
            }
            if (string.IsNullOrWhiteSpace(Pwd))
            {
                Status = "";
                ShowErrMsg(GetLang("PInputPwd"));
                return;
            }
            Status = GetLang("Login.Landing");
            var rst = await _userService.Login(UserName, Pwd, "86");

            if (rst.result)
            {
                PubCommData.CurrentUser = rst.data;
                if (!string.IsNullOrWhiteSpace(PubCommData.CurrentUser.WxHeadImg))
                {
                    this.HeadImgSrc = PubCommData.CurrentUser.WxHeadImg;
                }
                // Settings are stored as text through bool.ToString(), giving True or False.
                _globalSettingService.Update("RememberPwd", RememberPwd + "");
                _globalSettingService.Update("AutoLogin", AutoLogin + "");
                if (RememberPwd)
                {
                    // Saved as name,password before protection. Load splits on the first comma, so
                    // a user name must not contain a comma.
                    var loginInfo = ProtectLoginInfo(this.UserName + "," + this.Pwd);
                    _globalSettingService.Update("LoginInfo", loginInfo);
                }
                // Workouts sync first, then records and plans. Any exception stops the remaining
                // steps, reaches the command's catch and skips the success event.
                await SyncWorkout();
                await Sync();
                Status = GetLang("Login.CompleteSync");
                EventAggregator.GetEvent<LoginSuccessEvent>().Publish();
            }
            else
            {
                Status = "";
                this.ShowErrMsg(rst.errMsg);
            }
        }

        private void LoadQR()
        {
            // The check runs on a thread-pool thread, while the dialog is created through the
            // dispatcher because WPF windows must be made on the UI thread.
            Task.Run(() =>
            {
                var rst = _userService.HasBindWx();

                // The dialog opens only when the call succeeds and returns no data.
                if (rst.result && rst.data == null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var win = new WhiteBoard(800, 600, ResizeMode.NoResize)
                        {
                            WhiteBoardGrid = { Children = { new SupportMainView() } }
                        };
                        win.ShowDialog();
                    });
                }
            });
        }

        private async Task Sync()
        {
            // The whole sequence runs on a thread-pool thread, and each await finishes one service
            // before the next starts, in this order.
            await Task.Run(async () =>
             {
                 this.UpdateState(GetLang("Login.SyncWorkoutRecord"));
                 await new WorkoutRecordService().Async(PubCommData.CurrentUser.Id);

                 //排行榜数据同步
                 await new WorkoutRecordRankingService().Async(PubCommData.CurrentUser.Id); 

                 await new MemberWorkoutService().Async(PubCommData.CurrentUser.Id);

                 this.UpdateState(GetLang("Login.SyncPlan"));
                 await new PlanService().Async();
                 await new PlanRecordService().Async(PubCommData.CurrentUser.Id);
                 await new PlanWeekRecordService().Async(PubCommData.CurrentUser.Id);
                 await new PlanWorkoutRecordService().Async(PubCommData.CurrentUser.Id);
             });
        }

        private void UpdateState(string state)
        {
            Status = state;
        }

        /// <summary>
        /// DPAPI with CurrentUser scope means only the same Windows user can decrypt the value; the
        /// result is Base64 text for the settings store.
        /// </summary>
        private static string ProtectLoginInfo(string value)
        {
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }

        private static string UnprotectLoginInfo(string stored)
        {
            // If the text is not Base64 or this user cannot decrypt it, the exception is
            // swallowed. The value then goes to the FromBase64String extension below, as do empty
            // or whitespace values.
            if (!string.IsNullOrWhiteSpace(stored))
            {
                try
                {
                    var bytes = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(bytes);
                }
                catch (FormatException)
                {
                }
                catch (CryptographicException)
                {
                }
            }
            return stored.FromBase64String();
        }

        private async Task SyncWorkout()
        {
            UpdateState(GetLang("Login.SyncWorkouts"));
            await Task.Run(async () =>
            {
                // An empty list ends this step, leaving the status at the sync message.
                var needUpdateList = await this._workoutService.GetNeedSync(); 
                if (!needUpdateList.Any())
                    return;

                var index = 0;
                var pageSize= 200;
                // Requests go in pages of 200. For example, 450 items give Ceiling(450/200) = 3
                // pages of 200, 200 and 50.
                decimal pageCount = Math.Ceiling((decimal)needUpdateList.Count / pageSize);
                for (var i = 0; i < pageCount; i++)
                {
                    var workouts = await _workoutService.GetRemoteWorkouts(needUpdateList.Skip(i * pageSize).Take(pageSize).ToArray());
                    foreach (var item in workouts)
                    {
                        // index counts items across all pages, so with 450 items the first item of
                        // page two shows 201/450.
                        UpdateState(GetLang("Login.Updating") + (++index) + "/" + needUpdateList.Count);
                        // A failure on one workout is logged with its id, and the loop continues
                        // with the rest.
                        try
                        {
                            this._workoutService.AddOrUpdate(item);
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorLog("sync workout 出错，id=" + item.Id);
                            Log.ErrorLog(ex);
                        }
                    }
                }

            });
        }

        /// <summary>
        /// Pairs a language code with its display name for the picker; Key is passed to ChangeLang
        /// and saved as the Language setting.
        /// </summary>
        public class LanguageModel
        {
            public string Key { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
