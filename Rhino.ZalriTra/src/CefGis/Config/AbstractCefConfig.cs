/*
 * Base for configs that keep a JavaScript binding event from construction and, in Init, use it to
 * register objects with a browser.
 */
using CefSharp;
using CefSharp.Event;
using CefSharp.WinForms;

namespace Rhino.ZalriTra.CefGis.Config
{
    internal abstract class AbstractCefConfig
    {
        #region 字段
        protected JavascriptBindingEventArgs JavaScriptEvent;
        #endregion

        /// <summary>
        /// Subclasses read JavaScriptEvent here, which the constructor has already set.
        /// </summary>
        internal abstract void Init(ChromiumWebBrowser webBrowser);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="e"></param>
        public AbstractCefConfig(JavascriptBindingEventArgs e)
        {
            JavaScriptEvent = e;
        }
    }
}
