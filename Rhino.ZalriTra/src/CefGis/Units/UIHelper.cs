/*
 * Runs window work on the main window's UI thread through one Dispatcher captured when the class
 * is first used. It opens the ride map window by pointing it at the map page with the ride type
 * and parameters in the hash route. Closing sends one UDP message for the current user and then
 * drops the window reference. ExistCyclingWindow checks that same reference and shows an error
 * when a ride is still open.
 */
using Rhino.ZalriTra.CefGis.Model;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Windows;

namespace Rhino.ZalriTra.CefGis.Units
{
    public class UIHelper
    {
        private static readonly Views.MainWindow mainWindow;
        static UIHelper()
        {
            // Captured once when the class is first used; every later call reuses this window's
            // Dispatcher.
            mainWindow = Views.MainWindow.getInstance();
        }
        public static void UIInvoke(Action action)
        {
            // Dispatcher.Invoke runs action on the UI thread and blocks the caller until it
            // finishes, so WPF objects can be used from any thread.
            mainWindow.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// 关闭骑行窗口
        /// </summary>
        public static void CloseMapWindow()
        {
            UIInvoke(() =>
            {
                if (Views.MainWindow.MapWorkOutWindow != null)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        // Sends one message for the current user with position [0, 0] before the
                        // window closes.
                        MapUDPService.Send(0, PubCommData.CurrentUser.Id, new double[] { 0, 0 }, true, false, 0, true, 0, 0, false, 0, 0, 0, false);
                    }

                    Views.MainWindow.MapWorkOutWindow.Close();
                    // ExistCyclingWindow tests this reference, so clearing it marks that no ride
                    // is open.
                    Views.MainWindow.MapWorkOutWindow = null;

                }
            });
        }

        /// <summary>
        /// 是否存在骑行窗口
        /// </summary>
        public static bool ExistCyclingWindow()
        {
            if (Views.MainWindow.MapWorkOutWindow != null)
            {
                // Shows the localized message before returning true, so callers only need to stop.
                ShowError(Views.View.GetLang("Common.PFinishCurrentRide"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 打开骑行窗口
        /// </summary>
        public static void OpenCyclingWindow(CyclingModel model, int routeId, string param = "")
        {
            UIInvoke(() =>
            {
                Views.MainWindow.MapWorkOutWindow = new MapWorkOutWindow();
                // url is a static member set after the window is constructed but before Show.
                // param is appended as given, so it must carry its own leading & and any encoding.
                MapWorkOutWindow.url = ConfigHelper.MapHtmlPath + $"#/map?type={model}&routeId={routeId}{param}&lang=" + PubCommData.Language;
                Views.MainWindow.MapWorkOutWindow.Show();
            });
        }
        public static void OpenCyclingWindow(CyclingModel model, SelectParamModel param)
        {
            UIInvoke(() =>
            {
                Views.MainWindow.MapWorkOutWindow = new MapWorkOutWindow();
                // The parameters are serialized to JSON and URL-encoded so they travel as one
                // query value.
                MapWorkOutWindow.url = ConfigHelper.MapHtmlPath + $"#/map?type={model}&param={System.Net.WebUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(param))}&lang=" + PubCommData.Language;
                Views.MainWindow.MapWorkOutWindow.Show();
            });
        }

        public static void ShowError(string error)
        {
            UIInvoke(() =>
            {
                MyMessageBox.Show(error);
            });
        }
    }
}
