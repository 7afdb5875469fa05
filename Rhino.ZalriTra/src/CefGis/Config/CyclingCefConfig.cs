/*
 * When the page requests the object named MapboxScript, binds a CyclingController for the given
 * browser under that name; any other requested name is left unbound by this config.
 */
using Rhino.ZalriTra.CefGis.Controllers;
using CefSharp;
using CefSharp.Event;
using CefSharp.WinForms;

namespace Rhino.ZalriTra.CefGis.Config
{
    internal class CyclingCefConfig : AbstractCefConfig
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="e"></param>
        public CyclingCefConfig(JavascriptBindingEventArgs e) : base(e)
        {
        }
        #endregion
        internal override void Init(ChromiumWebBrowser webBrowser)
        {
            if (JavaScriptEvent.ObjectName == "MapboxScript")
            {
                // The true flag registers the object as async, so page calls to its methods return
                // promises.
                JavaScriptEvent.ObjectRepository.Register("MapboxScript",
                    new CyclingController(webBrowser), true, BindingOptions.DefaultBinder);
            }
        }
    }
}
