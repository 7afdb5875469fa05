/*
 * Runs the application's single main window: it shows a login panel first, then a main area whose
 * content is chosen from a radio-button menu, plus a right-side panel that stacks views and slides
 * in and out. On load it reads the server time, runs the application updater, moves and migrates
 * the SQLite database only when no update is pending, sets the thread culture and then shows the
 * login view. LoginSuccess and Logout swap the login grid and the main grid, and Switch places a
 * view into Grid_Races or Grid_Config depending on the menu name. OpenRight and CloseRight share
 * the isOpen flag and the fadeIn/fadeOut storyboards, which exist only after Loaded has run. Other
 * code reaches the window through the static getInstance.
 */
using CefSharp;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Properties;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// window.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set in the constructor, so getInstance returns the most recently constructed window and
        /// null before any is built.
        /// </summary>
        private static MainWindow instance;
        public static bool cefInit;
        public Storyboard fadeIn;
        public Storyboard fadeOut;
        /// <summary>
        /// True while the right-side panel is shown; set by OpenRight and cleared as soon as the
        /// fade-out storyboard starts, not when it finishes.
        /// </summary>
        public bool isOpen;
        public IContainerExtension Container;
        private readonly IRegionManager _regionManager;
        public IEventAggregator _ea;
        public static MapWorkOutWindow MapWorkOutWindow;
        /// <summary>
        /// Kept between menu switches so the map workout view keeps its state; Logout sets it to
        /// null so the next login builds a new one.
        /// </summary>
        public MapWorkout mapWorkoutView;
        /// <summary>
        /// Reused by Switch on every "rbxlkc" selection and reset by Logout in the same way as
        /// mapWorkoutView.
        /// </summary>
        private WorkoutMainView workoutMainView;
        private readonly GlobalSettingService _globalSettingService;
        public CustomDateTime ServerTime { get; set; }

        public MainWindow(
            IContainerExtension container,
              IRegionManager regionManager, IEventAggregator ea)
        {
            InitializeComponent();
            _globalSettingService = container.Resolve<GlobalSettingService>();
            instance = this;
            // Binds the system caption commands to local handlers; the CanExecute handlers disable
            // maximize, restore and minimize according to ResizeMode.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            Container = container;
            _regionManager = regionManager;
            _ea = ea;
            Log.ErrorLog("init main");
            this.Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
            // The window opens maximized; rbMax and OnMaximizeWindow toggle between Maximized and
            // Normal from here.
            WindowState = System.Windows.WindowState.Maximized;
        }

        #region 登录成功进入主页面
        /// <summary>
        /// 登录成功进入主页面
        /// </summary>
        public void LoginSuccess()
        {
            // Checking rbxlkc raises its Checked event, which reaches Switch("rbxlkc") through
            // rbxlkc_Checked and places the workout view in the main area.
            gdlogin.Children.Clear();
            gdlogin.Visibility = Visibility.Collapsed;
            gdmain.Visibility = Visibility.Visible;
            rbxlkc.IsChecked = true;
            _ea.GetEvent<UpdateUserInfoEvent>().Publish();
            // Called only for its effect; the returned value is not kept.
            AntConnector.Instance();
            root.Style = FindResource("MainBg") as Style;
        }
        #endregion
        #region 退出
        public void Logout()
        {
            workoutMainView = null;
            mapWorkoutView = null;
            // Unchecked so that LoginSuccess checking it again raises Checked and shows a fresh view.
            rbxlkc.IsChecked = false;
            MapUDPService.Dispose();
            var loginView = new LoginView();
            gdlogin.Children.Add(loginView);
            gdlogin.Visibility = Visibility.Visible;
            root.Style = FindResource("LoginBg") as Style;
            gdmain.Visibility = Visibility.Collapsed;
            // fadeOut is null until MainWindow_Loaded assigns it, so a logout before then skips
            // the animation and leaves isOpen unchanged.
            if (fadeOut != null)
            {
                fadeOut.Begin();
                isOpen = false;
            }
        }
        #endregion
        #region 主窗体关闭事件
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            MapUDPService.Dispose();
            // Runs after the UDP service is disposed; every other open application window is then
            // closed so none outlives the main window.
            Cef.Shutdown();
            foreach (Window item in Application.Current.Windows)
            {
                if (item != this)
                    item.Close();
            }
        }
        #endregion
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {

            txtVersion.Text = "V" + App.Version + " Beta";
            gdmain.Visibility = Visibility.Collapsed;
            var userService = Container.Resolve<UserService>();
            var now = userService.GetNow();
            ServerTime = new CustomDateTime(now);

            // The progress callback is wrapped in Dispatcher.Invoke so the progress bar is set on
            // the UI thread, whichever thread reports progress.
            await AppUpdateHelper.UpdateApp(progress =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    updateProgress.Value = progress;
                }));
            });

            Rhino.ZalriTra.Helper.Log.ErrorLog(string.Format("HasUpdate:{0} ,IsFirstRun:{1}", AppUpdateHelper.HasUpdate, AppUpdateHelper.IsFirstRun));
            // Moving and migrating the database happens only when the updater reports no pending
            // update; otherwise both steps are skipped for this run.
            if (!AppUpdateHelper.HasUpdate)
            {
                Log.ErrorLog("move data base");
                MoveDatabase();
                UpdateDb();
            }
            // Called before any view is created, so every view built afterwards formats dates and
            // times with the culture set here.
            InitLanguage();

            loadingWrap.Visibility = Visibility.Collapsed;
            gdmain.Visibility = Visibility.Visible;


            fadeIn = this.FindResource("fadeIn") as Storyboard;
            fadeOut = this.FindResource("fadeOut") as Storyboard;
            // The handler clears the right panel's children only after the fade-out animation has
            // finished, so views stay visible while they fade.
            fadeOut.Completed += FadeOut_Completed;
            // gdmain ends collapsed here, even though it was made visible just above; it is shown
            // again only by LoginSuccess.
            gdmain.Visibility = Visibility.Collapsed;


            LoginView loginView = new LoginView();
            gdlogin.Children.Add(loginView);
            gdlogin.Visibility = Visibility.Visible;
            root.Style = FindResource("LoginBg") as Style;

            // The handler runs on the UI thread, so the half-second sleep blocks the UI before the
            // confirmation box appears.
            _ea.GetEvent<SettingFtp>().Subscribe((ftp) =>
            {
                Thread.Sleep(500);
                var res = MyMessageBox.Show(View.GetLang("Common.Tips"), string.Format(View.GetLang("MainWindow.UpdateFtpMsg"), ftp), View.GetLang("Common.SubmitBtn"), false, "");
                if (res == true)
                {
                    // Math.Round uses round-half-to-even, so an ftp of 250.5 is stored as 250 and
                    // 251.5 as 252.
                    PubCommData.CurrentUser.FTP = Convert.ToInt32(Math.Round(ftp));
                    Container.Resolve<UserService>().UpdateAndSync(PubCommData.CurrentUser, "");
                }
            }, ThreadOption.UIThread);
        }

        public static MainWindow getInstance()
        {
            return instance;
        }
        #region 页面事件
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The sender's control name doubles as the menu key passed to Switch, so it must match one
        /// of the case labels there.
        /// </summary>
        private void rbxlkc_Checked(object sender, RoutedEventArgs e)
        {
            string menuname = (sender as RadioButton).Name;
            Switch(menuname);
        }

        /// <summary>
        /// Each call empties Grid_Races and restores its default visibility first, so any previous
        /// content is dropped even when the name matches no case.
        /// </summary>
        public void Switch(string menuName)
        {
            Grid_Races.Child = null;
            Grid_Races.Visibility = Visibility.Visible;
            Grid_Config.Visibility = Visibility.Hidden;
            if (isOpen)
            {
                // Without closeAll this pops only the topmost right-panel view when more than one
                // is stacked, and fades the panel out only when a single view is left.
                CloseRight();
            }
            switch (menuName)
            {
                case "rbxlkc":
                    if (workoutMainView == null)
                        workoutMainView = new WorkoutMainView();
                    Grid_Races.Child = workoutMainView;
                    break;
                case "rbxljh":
                    // Plan, support, my and edit-info views are created anew on every switch,
                    // unlike the cached workout and map views.
                    var planMainView = new PlanMainView();
                    Grid_Races.Child = planMainView;
                    break;
                case "rbljsb":
                    // This keeps the device radio button in step with the device page when Switch
                    // is called from code with this name.
                    if (!rbljsb.IsChecked.GetValueOrDefault())
                        rbljsb.IsChecked = true;
                    Grid_Races.Visibility = Visibility.Hidden;
                    Grid_Config.Visibility = Visibility.Visible;
                    // DevicesView is created once and then kept in Grid_Config; it is never
                    // removed.
                    if (Grid_Config.Children.Count == 0)
                    {
                        var devicesView = new DevicesView();
                        Grid_Config.Children.Add(devicesView);
                    }
                    break;
                case "rbSupport":
                    SupportMainView supportMainView = new SupportMainView();
                    Grid_Races.Child = supportMainView;
                    break;
                case "mapWorkout":
                    if (mapWorkoutView == null)
                        mapWorkoutView = new MapWorkout();
                    Grid_Races.Child = mapWorkoutView;
                    break;
                case "my":
                    // MyView is not a menu entry, so every menu button is unchecked and none stays
                    // highlighted.
                    rbxlkc.IsChecked = false;
                    rbxljh.IsChecked = false;
                    rbljsb.IsChecked = false;
                    rbSupport.IsChecked = false;
                    mapWorkout.IsChecked = false;
                    Grid_Races.Child = new MyView();
                    break;
                case "editInfo":
                    Grid_Races.Child = new EditInfoView();
                    break;
            }
        }
        #endregion

        #region 右边菜单
        /// <summary>
        /// Views are stacked in gdright; the margin defaults to 60 at the top and 40 at the bottom,
        /// and fadeIn runs only when the panel was closed.
        /// </summary>
        public void OpenRight(UserControl view, Thickness? margin = null)
        {
            getInstance().gdright.Children.Add(view);
            if (margin == null)
                popupContainer.Margin = new Thickness(0, 60, 0, 40);
            else
                popupContainer.Margin = margin.GetValueOrDefault();

            if (!isOpen)
            {
                fadeIn.Begin();
            }
            isOpen = true;
        }
        private void CloseRight(object sender, RoutedEventArgs e)
        {
            CloseRight();
        }
        /// <summary>
        /// With three stacked views, CloseRight() leaves two. With one view left, or with closeAll
        /// set, the fade-out starts and FadeOut_Completed later removes every child.
        /// </summary>
        public void CloseRight(bool closeAll = false)
        {
            var main = getInstance();
            if (!main.isOpen)
                return;

            var g = main.gdright;
            if ((!closeAll) && (g.Children.Count > 1))
            {
                g.Children.RemoveAt(g.Children.Count-1);
            }
            else
            {
                var sb = main.fadeOut;
                if (sb != null)
                {
                    sb.Begin();
                    isOpen = false;
                }
            }

        }

        private void FadeOut_Completed(object sender, EventArgs e)
        {
            gdright.Children.Clear();
        }
        #endregion

        private void rbMin_Checked(object sender, RoutedEventArgs e)
        {
            var menu = (sender as RadioButton).Name;
            switch (menu)
            {
                // The window is closed first, then the whole application is shut down, so other
                // open windows end as well.
                case "rbClose":
                    Close();
                    Application.Current.Shutdown();
                    break;
                case "rbMax":
                    WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                    break;
                case "rbMin":
                    WindowState = WindowState.Minimized;
                    break;
                default:
                    break;
            }
        }

        #region 窗口事件
        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // 是否可以最小化和禁用最小化按钮
            e.CanExecute = ResizeMode != System.Windows.ResizeMode.NoResize;
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ResizeMode == System.Windows.ResizeMode.CanResize || this.ResizeMode == System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // While UIHelper reports a cycling window, the close command does nothing.
            if (UIHelper.ExistCyclingWindow())
                return;
            SystemCommands.CloseWindow(this);
        }
        private void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
                SystemCommands.RestoreWindow(this);
            else
                SystemCommands.MaximizeWindow(this);
        }
        private void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }
        private void OnRestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
        #endregion

        #region 历史记录/文件夹选项
        private void searchKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stored globally and published on every keystroke, so subscribers receive each
            // partial keyword.
            PubCommData.SearchKeyword = searchKeyword.Text;
            _ea.GetEvent<SearchEvent>().Publish(searchKeyword.Text);
        }
        #endregion
        /// <summary>
        /// When a container.sqlite exists in the working directory, it replaces the one in the data
        /// directory. The target's -shm and -wal companions are deleted too, because SQLite would
        /// otherwise pair a stale write-ahead log with the new file.
        /// </summary>
        private void MoveDatabase()
        {
            string DataDire = FileHelper.GetDataDire();
            string containerpath = Path.Combine(Environment.CurrentDirectory, "container.sqlite");
            Log.ErrorLog("原始路径：" + containerpath);
            ///从当前目录移动数据文件到用户文档目录
            if (File.Exists(containerpath))
            {
                Log.LogInfo("覆盖数据库");
                //确认目标数据库是否存在,存在则删除
                if (File.Exists(Path.Combine(DataDire, "container.sqlite")))
                {
                    File.Delete(Path.Combine(DataDire, "container.sqlite"));
                    Log.ErrorLog("从" + Path.Combine(DataDire, "container.sqlite") + "删除数据库");
                }

                //确认目标共享文件是否存在,存在则删除
                if (File.Exists(Path.Combine(DataDire, "container.sqlite-shm")))
                {
                    File.Delete(Path.Combine(DataDire, "container.sqlite-shm"));
                }

                //确认目标日志文件是否存在,存在则删除
                if (File.Exists(Path.Combine(DataDire, "container.sqlite-wal")))
                {
                    File.Delete(Path.Combine(DataDire, "container.sqlite-wal"));
                }


                //移动当前目录的数据库文件到目标目录
                var targetPath = Path.Combine(DataDire, "container.sqlite");
                Log.ErrorLog("从" + containerpath + "拷贝数据库到" + targetPath);
                File.Move(containerpath, targetPath);
            }
        }
        private void UpdateDb()
        {
            UpdateToNextVersion();
        }

        /// <summary>
        /// Reads db.update-version and looks for an embedded script for the next version. It runs
        /// that script, then calls itself again and stops at the first version with no script. For
        /// example, version 5 with scripts 6 and 7 runs 6, then 7, and stops when 8 is missing.
        /// </summary>
        private void UpdateToNextVersion()
        {
            var globalSettingService = new GlobalSettingService();
            var currentDbVersion = CommonHelper.ConvertToInt(globalSettingService.GetValue("db.update-version"));
            var stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream($"Rhino.ZalriTra.Resources.update.{currentDbVersion + 1}.sql");
            if (stream != null)
            {
                #region 需要重置设备
                // Going from version 38 to 39, the Workout and Plan tables are dropped and
                // recreated empty, losing their rows, before script 39 runs.
                if (currentDbVersion == 38)
                {
                    var conn = globalSettingService.GetConn();
                    conn.DropTable<Workout>();
                    conn.CreateTable<Workout>();

                    conn.DropTable<Plan>();
                    conn.CreateTable<Plan>();
                }
                #endregion

                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                stream.Close();
                string sql = Encoding.UTF8.GetString(buffer);
                // The version bump is appended to the script's SQL, so it is executed by the same
                // UpdateDb call as the script itself.
                sql += $@"
UPDATE GlobalSetting SET Value={currentDbVersion + 1} WHERE Id = 'db.update-version';";
                globalSettingService.UpdateDb(sql);
                UpdateToNextVersion();
            }



        }

        /// <summary>
        /// "en" maps to en-US and "zh-CN" to zh-CN; any other value keeps a clone of the current
        /// culture. The date and time patterns below then override that culture's defaults, giving
        /// a four-digit year first with slashes and 24-hour times.
        /// </summary>
        private void InitLanguage()
        {
            var currentCultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            var lang = this._globalSettingService.GetValue("Language");
            switch (lang)
            {
                case "en":
                    currentCultureInfo = new CultureInfo("en-US");
                    break;
                case "zh-CN":
                    currentCultureInfo = new CultureInfo("zh-CN");
                    break;
            }
            currentCultureInfo.DateTimeFormat.ShortDatePattern = "yyyy/MM/dd";
            currentCultureInfo.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            currentCultureInfo.DateTimeFormat.DateSeparator = "/";


            // Only CurrentCulture is replaced; App.ChangeLang receives the culture name, such as
            // "en-US", to switch the interface language.
            Thread.CurrentThread.CurrentCulture = currentCultureInfo;
            (Application.Current as App).ChangeLang(currentCultureInfo.Name);
        }
        private void RunRouteBtn_Click(object sender, RoutedEventArgs e)
        {
            // The click is passed to View.RunRouteVersion.
            View.RunRouteVersion();
        }
    }
}
