/*
 * Shows a browser window on Strava's OAuth authorize page so the current user can link their
 * account. The browser is created only once the window has loaded, and it is placed in a WinForms
 * host. TokenRequestHandler watches its navigations for the redirect back to the exchange_token
 * address. It passes the returned code to CloudService and then calls HandlerResult. On success,
 * HandlerResult marks the current user as connected and ends the dialog with a true result.
 */
using CefSharp;
using CefSharp.WinForms;
using Microsoft.AppCenter.Analytics;
using Prism.Ioc;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System.Windows;
using System.Windows.Forms.Integration;
using Views = Rhino.ZalriTra.Views;

namespace Rhino.ZalriTra {
    public partial class ConnectWithStravaWin : Window {
        private ChromiumWebBrowser MapContainer;
        private readonly CloudService _cloudService;

        public ConnectWithStravaWin() {
            // The service comes from the main window's container, so the main window instance must
            // exist before this dialog is constructed.
            _cloudService = Views.MainWindow.getInstance().Container.Resolve<CloudService>();
            InitializeComponent();
            Loaded += new RoutedEventHandler(ConnectWithStravaWin_Loaded);
        }

        private void ConnectWithStravaWin_Loaded(object sender, RoutedEventArgs e) {
            var chrome = InitCefSharp();
            winformHost.Child = chrome;
        }

        private ChromiumWebBrowser InitCefSharp() {
            var clientId = "YOUR_STRAVA_CLIENT_ID";
            var redUrl = "http://training-app.example/exchange_token";
            // The redirect_uri must start with the same address that TokenRequestHandler matches;
            // otherwise the code is never caught and the dialog never completes.
            var url = $"https://www.strava.com/oauth/authorize?client_id={clientId}&response_type=code&redirect_uri={redUrl}&approval_prompt=force&scope=activity:write;";

            MapContainer = new ChromiumWebBrowser(url);
            MapContainer.JavascriptObjectRepository.ResolveObject += JavascriptObjectRepository_ResolveObject;
            MapContainer.FrameLoadEnd += WebBrowser_FrameLoadEnd;
            MapContainer.AddressChanged += MapContainer_AddressChanged;
            MapContainer.FrameLoadStart += MapContainer_FrameLoadStart;
            MapContainer.LoadingStateChanged += MapContainer_LoadingStateChanged;
            // Without this handler the OAuth redirect would just load as a page, and nothing would
            // save the code or close the dialog.
            MapContainer.RequestHandler = new TokenRequestHandler(this, _cloudService);
            return MapContainer;
        }

        private void MapContainer_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e) {

        }

        private void MapContainer_FrameLoadStart(object sender, FrameLoadStartEventArgs e) {

        }

        private void MapContainer_AddressChanged(object sender, AddressChangedEventArgs e) {

        }

        void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e) {

        }

        void JavascriptObjectRepository_ResolveObject(object sender, CefSharp.Event.JavascriptBindingEventArgs e) {

        }


        /// <summary>
        /// Called by TokenRequestHandler from inside the browser's navigation callback. On failure
        /// it shows the error and leaves the dialog open. On success, DialogResult is set through
        /// the Dispatcher because the caller may not be on the window's thread; setting it closes a
        /// window that was opened with ShowDialog.
        /// </summary>
        public void HandlerResult(JsonResult result) {
            if (!result.result) {
                MessageBox.Show(result.errMsg);
                return;
            }
            PubCommData.CurrentUser.ConnectedToStrava = true;
            Dispatcher.Invoke(() => {
                DialogResult = true;
            });
        }
    }
}
