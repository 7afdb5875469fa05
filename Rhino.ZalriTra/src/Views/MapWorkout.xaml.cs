/*
 * Hosts the indoor-cycling map, a Chromium page inside a WinForms host, and drives it from the
 * radio buttons. The browser is created on the first Loaded event and kept afterwards. Later
 * Loaded events only resume MapUDPService, and Unloaded pauses it and closes DevTools. JavaScript
 * objects are bound lazily through ResolveObject. Each button switches the page's route by calling
 * its routePush script. Dispose closes and releases the browser.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.WinForms;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.CefGis.Config;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Prism.Ioc;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.CefGis.Units;
using System.Windows.Forms;
using UserControl = System.Windows.Controls.UserControl;
using RadioButton = System.Windows.Controls.RadioButton;
using Color = System.Drawing.Color;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// MapWorkout.xaml 的交互逻辑
    /// </summary>
    public partial class MapWorkout : View
    {
        /// <summary>
        /// 室内骑行地图的html指定容器
        /// </summary>
        private ChromiumWebBrowser MapContainer;
        /// <summary>
        /// Resolved from MainWindow's container, so it is the singleton registered in App.
        /// </summary>
        private readonly MapRouteGlobalCyclingService _mapRouteGlobalCyclingService;

        public MapWorkout()
        {
            InitializeComponent();
            _mapRouteGlobalCyclingService = MainWindow.getInstance().Container.Resolve<MapRouteGlobalCyclingService>();
            this.Loaded += MapWorkout_Loaded;
            this.Unloaded += MapWorkout_Unloaded;
        }

        private void MapWorkout_Unloaded(object sender, RoutedEventArgs e)
        {
            if (MapContainer != null)
            {
                // DevTools is only opened when this flag is set, so it is only closed under the
                // same flag.
                if (ConfigHelper.ShowDevTools)
                {
                    MapContainer.GetBrowser().CloseDevTools();
                }                
            }

            // The browser is not disposed here; pausing the UDP service stops data work while the
            // view is off screen.
            MapUDPService.Pause = true;
        }

        public override void Dispose()
        {
            try
            {
                // The host is hidden before the browser is closed. CloseBrowser(false) lets the
                // page's unload handlers run rather than forcing the close.
                this.winformHost.Visibility = Visibility.Hidden;
                MapContainer.GetBrowser().CloseBrowser(false);
                MapContainer.Dispose();
            }
            catch (Exception)
            {
            }
            
        }

        private void MapWorkout_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-null browser means this is a repeat load, so only the UDP service is resumed.
            if (MapContainer != null)
            {
                MapUDPService.Pause = false;
                return;
            }
            // Setting IsChecked does not raise Click, so the first route comes from the URL hash
            // rather than from map_Click.
            map.IsChecked = true;
            // With Language "en" this becomes MapHtmlPath + "#/route/index?lang=en".
            var htmlUrlAddress = ConfigHelper.MapHtmlPath + $"#/route/index?lang={PubCommData.Language}";
            ChromiumWebBrowser mapContainer = this.InitCefSharp(htmlUrlAddress);
            winformHost.Child = mapContainer;
            //开启本地数据接收博客线程
            MapUDPService.Init();
            TurfHelper.Test();
        }

        /// <summary>
        /// 初始化webBrowser
        /// </summary>
        /// <param name="url"></param>
        ChromiumWebBrowser InitCefSharp(string url)
        {
            MapContainer = new ChromiumWebBrowser(url);
            // ResolveObject fires when the page asks for a bound object that is not yet
            // registered; JavaScriptRegisterCefConfig.RegisterMapbox supplies it.
            MapContainer.JavascriptObjectRepository.ResolveObject += this.JavascriptObjectRepository_ResolveObject;
            MapContainer.FrameLoadEnd += this.WebBrowser_FrameLoadEnd;
            MapContainer.RequestHandler = new CustomRequestHandler();
            // File-URL access settings let a page loaded from a file reach other local files.
            MapContainer.BrowserSettings = new BrowserSettings()
            {
                BackgroundColor = ColorToUInt(ColorTranslator.FromHtml("#2a2f4f")),
                FileAccessFromFileUrls = CefState.Enabled,
                UniversalAccessFromFileUrls = CefState.Enabled
            };
            return MapContainer;
        }
        public uint ColorToUInt(Color color)
        {
            // Packs the color as 0xAARRGGBB. For "#2a2f4f", with alpha 255, the shift gives a
            // negative int, and the uint cast keeps its bits as 0xFF2A2F4F.
            return (uint)((color.A << 24) | (color.R << 16) |
              (color.G << 8) | (color.B << 0));
        }
        /// <summary>
        /// 主线程javascript无响应(当IsBrowserInitializedChanged在主线程运行)
        /// </summary>
        void WebBrowser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var s = MapContainer.IsBrowserInitialized;
        }
        private void JavascriptObjectRepository_ResolveObject(object sender, CefSharp.Event.JavascriptBindingEventArgs e)
        {
            JavaScriptRegisterCefConfig.RegisterMapbox(e, MapContainer);
        }
        private void WebBrowser_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            // FrameLoadEnd fires for every frame load, so ShowDevTools may be called several
            // times.
            if (ConfigHelper.ShowDevTools)
            {
                MapContainer.GetBrowser().ShowDevTools();
            }
        }
        /// <summary>
        /// 对CefSharp的使用初始化
        /// </summary>
        private void CefSharpSettingsFunc()
        {
            CefSharpSettings.SubprocessExitIfParentProcessClosed = true;
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            var settings = new CefSettings
            {
                //By default CefSharp will use an in-memory cache, you need to specify a Cache Folder to persist data
                CachePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CefSharp\\Cache"),
            };
            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            Cef.Initialize(settings, true, (IBrowserProcessHandler)null);
        }

        private void map_Click(object sender, RoutedEventArgs e)
        {
            // Maps each radio button's Name to a route in the page. Unknown names do nothing, and
            // MapContainer must already exist.
            switch ((sender as RadioButton).Name)
            {
                case "map":
                    // The returned task is not awaited, so script errors are not seen here; the
                    // page must define routePush.
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/')");
                    break;
                case "maps":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/route/list')");
                    break;
                case "review":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/review')");
                    break;
                case "custom":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/areacollection/add')");
                    break;
                case "mycustom":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/myroute')");
                    break;
                case "competition":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/competition')");
                    break;
                case "mycompetition":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/competition/mycompetition')");
                    break;
                case "area":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/areacollection')");
                    break;
                case "globalcycling":
                    MapContainer.GetMainFrame().EvaluateScriptAsync("routePush('/theglobalcycling')");
                    break;
                default:
                    break;
            }

        }
    }
}
