/*
 * Shared base for view models: it resolves the event aggregator, region manager and workout
 * service from a Prism container, and offers helpers for navigation, starting a training plan,
 * loading images, localized strings and message boxes. The parameterless constructor takes the
 * container from the main window singleton, so that window must exist before any such view model
 * is built. StartTrain looks in the ANT connector for a connected trainer or power sensor. When
 * one is found it places a StartPlan view in the main window's plan grid; otherwise it offers to
 * open the devices page.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System.Windows.Media;

namespace Rhino.ZalriTra.ViewModels
{
    public class BaseViewModel : BindableBase
    {
        /// <summary>
        /// Used only by StartTrain to load plan details; subclasses resolve their own service
        /// instances.
        /// </summary>
        private readonly WorkoutService _workoutService;
        protected IRegionManager RegionManager;

        /// <summary>
        /// Chains to the container constructor using the container of the window returned by
        /// MainWindow.getInstance().
        /// </summary>
        public BaseViewModel() : this(MainWindow.getInstance().Container) { } 

        public BaseViewModel(IContainerExtension container)
        {
            this.Container = container;
            this.EventAggregator = container.Resolve<IEventAggregator>();
            this.RegionManager = container.Resolve<IRegionManager>();
            this._workoutService = Container.Resolve<WorkoutService>();
        }

        protected IEventAggregator EventAggregator { get; }

        protected IContainerExtension Container { get; }

        /// <summary>
        /// Empty by default, so a subclass overrides only the hook it needs.
        /// </summary>
        public virtual void OnLoaded(object view) { }
        public virtual void OnUnloaded(object view) { }

        public void GoToDevices()
        {
            // Passing true closes every right-hand panel, so none stays open over the devices
            // page.
            this.CloseRight(true);
            MainWindow.getInstance().Switch("rbljsb");
        }

        public void StartTrain(int workoutId)
        {
            // The plan is loaded before the device check, so it is fetched even when training then
            // does not start.
            var plan = _workoutService.GetTrainingPlanDataDetail(workoutId);
            // Training starts only when a discovered device is connected and reports power.
            // Otherwise the user is asked to pair, and confirming opens the devices page.
            if (!AntConnector.Instance().discoveredDevices.Any(d => d.State == DeviceState.Connected &&
                                                                    (d.Sensor == SensorType.Trainer ||
                                                                     d.Sensor == SensorType.Power)))
            {
                // With hideCancelBtn false the box shows a cancel button. Only an explicit true
                // navigates, so cancel or a closed box (false or null) just returns.
                if (this.ShowMsg(GetLang("Common.ConnectDeviceMsg"), GetLang("Common.GoPaired"), false) == true)
                {
                    this.GoToDevices();
                }
                return;
            }
            var grid = MainWindow.getInstance().gdplan;
            // Clearing first keeps a single StartPlan view in the grid.
            grid.Children.Clear();
            var showGrid = new StartPlan(plan);
            grid.Children.Add(showGrid);
        }

        public ImageSource BitmapFromLocalUri(Uri source)
        {
            // A missing file yields null instead of an exception, so callers must handle a null
            // image.
            if (!File.Exists(source.LocalPath))
            {
                return null;
            }

            var bytes = File.ReadAllBytes(source.LocalPath);
            if (bytes == null || !bytes.Any())
            {
                return null;
            }

            // The image decodes from an in-memory copy of the bytes, so the file is not kept open
            // after loading.
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();

            return image;
        }

        public ImageSource BitmapFromRemoteUrl(string url)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // IgnoreImageCache with OnLoad makes each call fetch the URL again and decode it
            // fully, instead of reusing a cached image.
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(url);
            image.EndInit();
            return image;
        }

        public string GetDataDire(string dirName)
        {
            return FileHelper.GetDataDire(dirName);
        }

        protected void CloseRight(bool closeAll = false)
        {
            MainWindow.getInstance().CloseRight(closeAll);
        }

        /// <summary>
        /// An empty or whitespace btnText falls back to the localized submit label; the error box
        /// always hides its cancel button.
        /// </summary>
        public void ShowErrMsg(string msg, string btnText= "")
        {
            if (string.IsNullOrWhiteSpace(btnText))
            {
                btnText = GetLang("Common.SubmitBtn");   
            }
            MyMessageBox.Show(GetLang("Common.ErrorMsgTitle"), msg, btnText, true, "");
        }

        /// <summary>
        /// Returns the message box result; with hideCancelBtn left at true only the confirm button
        /// is shown.
        /// </summary>
        public bool? ShowMsg(string msg, string btnText="", bool hideCancelBtn = true)
        {
            if (string.IsNullOrWhiteSpace(btnText))
            {
                btnText = GetLang("Common.SubmitBtn");   
            }
            return MyMessageBox.Show(GetLang("Common.Tips"), msg, btnText, hideCancelBtn, ""); 
        }

        public string GetLang(string key)
        {
            // FindResource throws when the key is absent from the application resources, so every
            // key used must exist in the loaded language dictionary.
            return Application.Current.FindResource(key).ToString();
        }
    }
}
