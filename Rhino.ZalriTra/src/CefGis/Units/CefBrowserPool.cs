/*
 * Static registry that maps each BrowserWindow to the IFrame stored for it, with a public
 * currentBrowser field alongside it. The entries are shared by the whole process until removed or
 * cleared.
 */
using Rhino.ZalriTra.CefGis.Model;
using System.Collections.Generic;
using CefSharp;
using System.Net.Http;
using System.Net.NetworkInformation;
namespace Rhino.ZalriTra.CefGis.Units
{
    public class CefBrowserPool
    {
        private static Dictionary<BrowserWindow, IFrame> browsers = new Dictionary<BrowserWindow, IFrame>();
        public static BrowserWindow currentBrowser;


        /// <summary>
        /// Returns null when no frame is registered for the window.
        /// </summary>
        public static IFrame GetFrame(BrowserWindow browser)
        {
            if (browsers == null)
                return null;
            browsers.TryGetValue(browser, out IFrame frame);
            return frame;
        }
        public static void SetFrame(BrowserWindow browser, IFrame frame)
        {

            // Adds the window, or replaces its frame if it is already present.
            browsers[browser] = frame;

        }
        public static bool Exist(BrowserWindow browser)
        {
            return browsers.TryGetValue(browser, out IFrame frame);
        }
        public static void RemoveFrame(BrowserWindow browser)
        {
            browsers.Remove(browser);
        }

        public static void Clear()
        {
            browsers.Clear();
            
        }
    }

}
