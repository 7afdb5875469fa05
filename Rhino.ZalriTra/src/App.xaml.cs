/*
 * Boots the Prism application and holds process-wide setup. OnStartup keeps a copy of the merged
 * resource dictionaries, records the assembly version, starts App Center and initializes CefSharp
 * before the base startup creates the shell. ChangeLang later reorders those saved dictionaries to
 * switch the UI language. RegisterTypes makes the shared services container singletons, and the
 * view-model factory forwards each view's Loaded and Unloaded events to BaseViewModel hooks.
 * UI-thread exceptions are logged and shown to the user instead of ending the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Unity;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using CefSharp;
using CefSharp.WinForms;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Rhino.ZalriTra
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : PrismApplication
    {
        public App() : base()
        {
            // Subscribing in the constructor, before OnStartup runs, means exceptions thrown on
            // the dispatcher during startup are caught too.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;       
        }

        #region AppVersion

        /// <summary>
        /// Null until OnStartup runs; after that it also feeds ConfigHelper.AppVersion.
        /// </summary>
        public static string Version { get; private set; }

        /// <summary>
        /// 捕获UI线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(Object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            StringBuilder error = new StringBuilder("");
            Exception ex = e.Exception;
            // Walks the InnerException chain outermost first, one message per pass, so a wrapped
            // error logs both the wrapper's message and its cause's.
            while (ex != null)
            {
                error.AppendLine(ex.Message);
                error.AppendLine(" ");
                ex = ex.InnerException;
            }
            error.AppendLine(" => ");
            // Only the outermost exception's stack trace is logged; inner stack traces are not.
            error.AppendLine(e.Exception.StackTrace);
            Log.ErrorLog(error.ToString());
            MyMessageBox.Show(FindResource("Common.Error").ToString(), FindResource("Common.Error").ToString(), FindResource("Common.SubmitBtn").ToString());
            // Marking it handled keeps the application running after the message box closes.
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// ChangeLang can only pick among dictionaries present when OnStartup ran.
        /// </summary>
        private readonly List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
        protected override void OnStartup(StartupEventArgs e)
        {
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }

            #region AppVersion
            var app = typeof(App);
            Version assemblyVersion = Assembly.GetAssembly(app).GetName().Version;
            Version = assemblyVersion.ToString();
            ConfigHelper.AppVersion = Version;
            #endregion
            
            // Guards against a second Start call if App Center is already configured in this
            // process.
            if (!AppCenter.Configured)//在CEF版本更新到新的70或者更新到84的时候添加不过去
            {
                AppCenter.Start("<appcenter-app-secret>", typeof(Analytics), typeof(Crashes));
            }
            
            // Before any browser exists: the shell's views host them.
            CefSharpSettingsFunc();

            // Prism creates the shell inside base.OnStartup, so Cef.Initialize has to run before
            // this call.
            base.OnStartup(e);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }
        /// <summary>
        /// 对CefSharp的使用初始化
        /// </summary>
        private void CefSharpSettingsFunc()
        {
            // The global CefSharpSettings must be set before Cef.Initialize to take effect; the
            // first makes the CEF subprocesses exit when this process ends.
            CefSharpSettings.SubprocessExitIfParentProcessClosed = true;
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            var settings = new CefSettings
            {
                //By default CefSharp will use an in-memory cache, you need to specify a Cache Folder to persist data
                CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CefSharp\\Cache"),
                RemoteDebuggingPort = 8860,
                LogSeverity = LogSeverity.Disable
            };    
            // Extra Chromium switches passed to every browser process; media streams and
            // geolocation are enabled.
            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            settings.CefCommandLineArgs.Add("geolocation", "1"); //关联定位功能必须。否则没有启动来定位的位置的提示
            // Cef.Initialize may run only once per process; the true argument turns on CefSharp's
            // dependency check.
            Cef.Initialize(settings, true, (IBrowserProcessHandler)null);
        }
        #region “设置”语言切换的功能
        /// <summary>
        /// 更改语言
        /// </summary>
        /// <param name="lang"></param>
        public void ChangeLang(string lang)
        {
            // Any value other than zh-CN, in any letter case, becomes "en"; "fr-FR" asks for
            // Resources/LangResource.en.xaml.
            if (!lang.Equals("zh-CN", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "en";
            }

            string requestedCulture = $"Resources/LangResource.{lang}.xaml";

            // Equals is an exact, case-sensitive match, so the Source string must match this path
            // character for character.
            var resourceDictionary =
                dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (resourceDictionary == null)
            {
                // If the language file is not among the saved dictionaries, the neutral
                // LangResource.xaml is used instead.
                requestedCulture = @"Resources/LangResource.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }

            if (resourceDictionary != null)
            {
                // Removing and re-adding moves the dictionary to the end of MergedDictionaries,
                // where WPF gives its keys priority over earlier ones.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }

            // Stores the normalized code, so it holds "en" even when a different code was passed;
            // MapWorkout puts this value into its page URL.
            PubCommData.Language = lang;
        }
        #endregion

        #region prism 相关配置

        /// <summary>
        /// 显示主视图为Shell
        /// </summary>
        /// <returns></returns>
        protected override Window CreateShell()
        {
            Console.WriteLine(Path.GetTempPath());
            // Resolving through the container lets MainWindow receive its constructor
            // dependencies.
            return this.Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// 注入类型注册
        /// </summary>
        /// <param name="containerRegistry"></param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each service has one instance per container, so views that resolve the same service
            // share its state.
            containerRegistry.RegisterSingleton<GlobalSettingService>();
            containerRegistry.RegisterSingleton<UserService>();
            containerRegistry.RegisterSingleton<WorkoutService>();
            containerRegistry.RegisterSingleton<WorkoutTypeService>();
            containerRegistry.RegisterSingleton<MapRouteGlobalCyclingService>();
            containerRegistry.RegisterSingleton<CloudService>();
        }

        protected override void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, viewModelType) =>
            {
                // The view model is built by the container, so its constructor dependencies are
                // injected.
                var viewModel = this.Container.Resolve(viewModelType);
                if (view is FrameworkElement viewFrameworkElement && viewModel is ViewModels.BaseViewModel viewModelBase)
                {
                    // Loaded can fire again whenever the view re-enters the visual tree, so
                    // OnLoaded may run more than once.
                    viewFrameworkElement.Loaded += (sender, e) =>
                    {
                        viewModelBase.OnLoaded(sender);
                    };
                    viewFrameworkElement.Unloaded += (sender, e) => viewModelBase.OnUnloaded(sender);
                }
                // View models that are not BaseViewModel are returned without the lifecycle hooks.
                return viewModel;
            });
        }
        #endregion
    }
}
