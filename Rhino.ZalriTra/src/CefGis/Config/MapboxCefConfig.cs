/*
 * When the page requests MapboxScript, binds a MapboxController built around the given browser;
 * CyclingCefConfig registers a different controller under this same name.
 */
using Rhino.ZalriTra.CefGis.Controllers;
using CefSharp;
using CefSharp.Event;
using CefSharp.WinForms;

namespace Rhino.ZalriTra.CefGis.Config
{
    internal class MapboxCefConfig : AbstractCefConfig
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="e"></param>
        public MapboxCefConfig(JavascriptBindingEventArgs e) : base(e)
        {

        }
        #endregion
        internal override void Init(ChromiumWebBrowser webBrowser)
        {
            if (JavaScriptEvent.ObjectName == "MapboxScript")
            {
                // The async flag makes each page call to a controller method return a promise.
                JavaScriptEvent.ObjectRepository.Register("MapboxScript",
                    new MapboxController(webBrowser), true, BindingOptions.DefaultBinder);
            }
        }
    }
}
