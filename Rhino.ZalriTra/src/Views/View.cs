/*
 * Base class for the app's views, giving them shared access to the MainWindow singleton: its event
 * aggregator, DI container, named grids and right-hand panel. Navigation helpers work by clearing
 * one of those grids and adding a new control, or by delegating to MainWindow methods. It also
 * resolves course thumbnails from the data folder, shows message boxes through MyMessageBox, looks
 * up localized strings from application resources, and can hand off to a separately installed
 * executable. Every helper depends on MainWindow.getInstance() already returning a window whose
 * fields are set.
 */
using Prism.Events;
using Prism.Ioc;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rhino.ZalriTra.Views
{
    public class View : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers; the name passed must match the
        /// bound property exactly, or the bindings will not refresh.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected IEventAggregator EventAggregator
        {
            get
            {
                return MainWindow.getInstance()._ea;
            }
        }

        protected IContainerExtension Container
        {
            get
            {
                return MainWindow.getInstance().Container;
            }
        }

        /// <summary>
        /// The login grid is cleared before the switch. For "loginSucess", "switchAccount" or any
        /// unknown action, it is left empty and, for the first two, MainWindow takes over. Callers
        /// must pass these exact strings.
        /// </summary>
        protected void LoginNavigation(string action)
        {
            var main = MainWindow.getInstance();
            Grid grid = main.gdlogin;
            grid.Children.Clear();

            switch (action)
            {
                case "login"://登录
                    LoginView login = new LoginView();
                    grid.Children.Add(login);
                    break;
                case "regist"://注册
                    RegistView registView = new RegistView();
                    grid.Children.Add(registView);
                    break;
                case "resetPwd"://重设密码
                    ResetPwdView resetPwd = new ResetPwdView();
                    grid.Children.Add(resetPwd);
                    break;
                case "loginSucess":
                    main.LoginSuccess();
                    break;
                case "switchAccount":
                    main.Logout();
                    break;
            }
        }

        /// <summary>
        /// Training starts only if at least one discovered device is connected and is a heart-rate
        /// or cadence sensor. Otherwise the user is offered pairing and, on confirmation, sent to
        /// the devices page. In both of those cases the method returns without starting.
        /// </summary>
        protected void StartTrain(TrainingPlanData data)
        {
            if (!AntConnector.Instance().discoveredDevices.Any(d => d.State == DeviceState.Connected && (d.Sensor == SensorType.HeartRate || d.Sensor == SensorType.Cadence)))
            {
                if (ShowConfirmMsg(GetLang("Common.ConnectDeviceMsg"), GetLang("Common.GoPaired")))
                    GoToDevices();
                return;
            }

            // Whatever is already in gdplan is replaced by a fresh StartPlan for this data. All
            // right-hand panels are then closed so the plan view is not covered.
            Grid grid = MainWindow.getInstance().gdplan;
            grid.Children.Clear();

            var startPlan = new StartPlan(data);
            grid.Children.Add(startPlan);
            CloseRight(true);
        }
        protected void CloseRight(bool closeAll = false)
        {
            MainWindow.getInstance().CloseRight(closeAll);
        }
        protected void OpenRight(UserControl view, Thickness? margin = null)
        {
            MainWindow.getInstance().OpenRight(view, margin);
        }
        public static void OpenUrl(string url)
        {
            Process.Start(url);
        }
        public void GoToDevices()
        {
            // Right-hand panels are closed first so the device page opens uncovered; the "rbljsb"
            // key is passed to MainWindow.Switch as it stands.
            CloseRight(true);
            var main = MainWindow.getInstance();
            main.Switch("rbljsb");
        }
        public void GoTrainCourse()
        {
            // Navigates only by setting the rbxlkc radio button as checked; no view is created
            // here.
            MainWindow.getInstance().rbxlkc.IsChecked = true;
        }

        protected void GoPlan()
        {
            CloseRight(true);
            // Closes all right panels, then publishes the route string through FirstNavEvent for
            // whichever subscriber handles first-level navigation.
            EventAggregator.GetEvent<FirstNavEvent>().Publish("/xljh/syjh");
        }

        protected string GetDataDire(string dirName)
        {
            return FileHelper.GetDataDire(dirName);
        }
        /// <summary>
        /// 把一个view添加到主体框架
        /// </summary>
        /// <param name="view"></param>
        protected void AddToMain(View view)
        {
            // Replaces the whole content of gdmain, so only one main view is hosted at a time.
            Grid gd = MainWindow.getInstance().gdmain;
            gd.Children.Clear();
            gd.Children.Add(view);
        }
        /// <summary>
        /// 获取课程缩略图
        /// </summary>
        /// <param name="workoutId"></param>
        /// <returns></returns>
        public ImageSource GetImage(int workoutId)
        {
            // ThumbnailLocal must contain at least one ':', and the part after the first colon is
            // taken as the file name. For example, "a:thumb.png" gives "<DataFile dir>/thumb.png".
            var workoutSvr = Container.Resolve<WorkoutService>();
            var workout = workoutSvr.GetById(workoutId);
            var fileNames = workout.ThumbnailLocal.Split(':');
            string imgpath = string.Format("{0}/{1}", GetDataDire("DataFile"), fileNames[1]);
            // A missing file is drawn on demand, unless the workout has no DataTxt, in which case
            // no thumbnail can be made and null is returned. If Draw still leaves no file,
            // BitmapFromUri returns null.
            if (!File.Exists(imgpath))
            {
                if (string.IsNullOrWhiteSpace(workout.DataTxt))
                    return null;
                workoutSvr.Draw(workoutId);
            }
            return BitmapFromUri(new Uri(imgpath, UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// 获取课程缩略图
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ImageSource BitmapFromUri(Uri source)
        {
            // Returns null for a missing file, an empty file, or bytes that fail to decode.
            // File.ReadAllBytes closes the file before decoding, so the bitmap is built from
            // memory and does not keep the image file open.
            if (!File.Exists(source.LocalPath))
            {
                return null;
            }
            var img = File.ReadAllBytes(source.LocalPath);
            if (img == null || !img.Any())
            {
                return null;
            }
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(img);
                bitmap.EndInit();

                return bitmap;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="msg"></param>
        protected void ShowErrMsg(string msg)
        {
            MyMessageBox.Show(GetLang("Common.ErrorMsgTitle"), msg, GetLang("Common.SubmitBtn"), true, "");
        }
        /// <summary>
        /// 普通提示消息
        /// </summary>
        /// <param name="msg"></param>
        protected bool? ShowMsg(string msg)
        {
            return MyMessageBox.Show(msg);
        }
        /// <summary>
        /// 带选择的提示消息
        /// </summary>
        /// <param name="msg"></param>
        protected bool ShowConfirmMsg(string msg, string btnText = "")
        {
            if (string.IsNullOrWhiteSpace(btnText))
                btnText = GetLang("Common.SubmitBtn");

            return MyMessageBox.Show(GetLang("Common.Tips"), msg, btnText, false, "").GetValueOrDefault();
        }
        /// <summary>
        /// Does nothing here; subclasses override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {

        }
        /// <summary>
        /// 获取语言资源
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetLang(string key)
        {
            // FindResource throws when the key is not found in the application's resources, so
            // every key used must exist in the loaded language dictionary.
            return Application.Current.FindResource(key).ToString();
        }
        /// <summary>
        /// 启动Route版本
        /// </summary>
        public static void RunRouteVersion()
        {
            // Removes " (x86)" from the 32-bit Program Files path to reach the 64-bit folder. For
            // example, "C:\Program Files (x86)" becomes "C:\Program Files\ZalriTra\ZalriTra.exe".
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86).Replace(" (x86)", "") + "\\ZalriTra\\ZalriTra.exe";
            if (!File.Exists(path))
            {
                // If the executable is not installed, the download page is opened instead, and the
                // user is not asked to confirm.
                OpenUrl("http://www.vendor-site.example/Download");
                return;
            }
            if (!ShowConfirmMsgStatic(GetLang("Common.RunZalriTra")))
                return;
            Process p = new Process();
            p.StartInfo.FileName = path;
            p.StartInfo.UseShellExecute = true;
            p.Start();

            // Once the other executable has started, this application shuts itself down, so the
            // two do not run side by side.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Static twin of ShowConfirmMsg, needed because RunRouteVersion is static and cannot call
        /// the instance method.
        /// </summary>
        private static bool ShowConfirmMsgStatic(string msg, string btnText = "")
        {
            if (string.IsNullOrWhiteSpace(btnText))
                btnText = GetLang("Common.SubmitBtn");

            return MyMessageBox.Show(GetLang("Common.Tips"), msg, btnText, false, "").GetValueOrDefault();
        }
    }
}
