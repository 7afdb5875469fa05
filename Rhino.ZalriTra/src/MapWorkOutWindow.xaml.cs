/*
 * Shows a page in an embedded Chromium browser, in a maximized window with its own title-bar
 * commands. The static url must be set before the window loads, because the browser is built from
 * it in the Loaded handler. On Unloaded the browser is disposed and MainWindow's static reference
 * to this window is cleared. When page script requests a bound object,
 * JavaScriptRegisterCefConfig.RegisterCycling registers it. The close command first asks the page
 * to close through script, and closes the window directly only when that is not possible.
 */
using CefSharp;
using CefSharp.WinForms;
using Microsoft.AppCenter.Analytics;
using Rhino.ZalriTra.CefGis.Config;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinFormInt = System.Windows.Forms.Integration;

namespace Rhino.ZalriTra
{
    public partial class MapWorkOutWindow : Window
    {
        /// <summary>
        /// Static and shared by every instance; it is read only when a window's Loaded handler
        /// creates the browser.
        /// </summary>
        public static string url;

        ChromiumWebBrowser MapContainer;
        public MapWorkOutWindow()
        {
            InitializeComponent();
            this.WindowState = WindowState.Maximized;
            // These bindings give the routed system commands their handlers, so buttons bound to
            // those commands work; the CanExecute handlers enable or disable them according to
            // ResizeMode.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow,
                OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow,
                OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow,
                OnCanResizeWindow));
            this.Loaded += new RoutedEventHandler(MapWorkout_Loaded);
            this.Unloaded += new RoutedEventHandler(MapWorkout_Unloaded);
        }

        private void MapWorkout_Unloaded(object sender, RoutedEventArgs e)
        {
            // The check skips cleanup when the window unloads before a browser was ever created.
            if (MapContainer != null)
            {
                Release();
                MainWindow.MapWorkOutWindow = null;
            }
        }

        private void Release()
        {
            MapContainer.Dispose();
        }

        private void MapWorkout_Loaded(object sender, RoutedEventArgs e)
        {
            var chrome = InitCefSharp();
            winformHost.Child = chrome;
        }
        private ChromiumWebBrowser InitCefSharp()
        {
            MapContainer = new ChromiumWebBrowser(url);
            // ResolveObject fires when page script asks for a bound object that is not yet
            // registered; RegisterCycling registers it on this browser.
            MapContainer.JavascriptObjectRepository.ResolveObject += new EventHandler<CefSharp.Event.JavascriptBindingEventArgs>(JavascriptObjectRepository_ResolveObject);
            MapContainer.FrameLoadEnd += WebBrowser_FrameLoadEnd;

          

            // Only users whose Id appears in this fixed list get the keyboard handler that opens
            // developer tools.
            if (new int[] { 6, 19, 10688, 9901 }.Contains(  PubCommData.CurrentUser.Id))
            {
                MapContainer.KeyboardHandler = new CustomKeyboardHandler();
            }

            return MapContainer;
        }

        public class CustomKeyboardHandler : IKeyboardHandler
        {
            /// <summary>
            /// Returning false leaves the key unhandled, so the page still receives F12 after the
            /// tools open.
            /// </summary>
            public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
            {
                if (windowsKeyCode == 123)//F12:123
                {
                    chromiumWebBrowser.ShowDevTools();
                }
                return false;
            }

            public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
            {
                // Never intercepts a key before the page sees it.
                return false;
            }
        }
        private void JavascriptObjectRepository_ResolveObject(object sender, CefSharp.Event.JavascriptBindingEventArgs e)
        {
            JavaScriptRegisterCefConfig.RegisterCycling(e, MapContainer);
        }

        void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // FrameLoadEnd fires for each frame that finishes loading, subframes included, so with
            // the setting on, developer tools may be requested more than once.
            if (ConfigHelper.ShowDevTools) { MapContainer.GetBrowser().ShowDevTools(); }
        }


        #region WindowEvent
        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize is allowed in every ResizeMode except NoResize.
            e.CanExecute = this.ResizeMode != ResizeMode.NoResize;
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Maximize and restore need a mode that allows resizing.
            e.CanExecute = this.ResizeMode == ResizeMode.CanResize
                || this.ResizeMode == ResizeMode.CanResizeWithGrip;
        }
        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing goes through page script rather than closing the window directly. With no
            // browser, or when the script fails (page not loaded or without closeCycling), the
            // window is closed here.
            if (MapContainer == null || !MapContainer.IsBrowserInitialized)
            {
                CefGis.Units.UIHelper.CloseMapWindow();
                return;
            }
            // The script runs asynchronously. The continuation checks IsFaulted and IsCanceled
            // before it reads Result, because reading Result on a faulted or canceled task would
            // throw.
            MapContainer.GetBrowser().MainFrame.EvaluateScriptAsync("window.closeCycling();", "about:blank")
                .ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled || !t.Result.Success) CefGis.Units.UIHelper.CloseMapWindow();
                });
        }

        private void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // The maximize command toggles: when the window is already maximized, it restores
            // instead.
            if (this.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(this);
                return;
            }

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
    }
}
