/*
 * Extension methods for configuring a binding event fluently: each wraps the event in a config,
 * runs Init with the browser, and returns the same event.
 */
using CefSharp;
using CefSharp.Event;
using CefSharp.WinForms;

namespace Rhino.ZalriTra.CefGis.Config
{
    /// <summary>
    /// JavaScript 交互注册
    /// </summary>
    internal static class JavaScriptRegisterCefConfig
    {
        public static JavascriptBindingEventArgs RegisterMapbox(
            this JavascriptBindingEventArgs bindingEvent, 
            ChromiumWebBrowser webBrowser)
        {
            // The config object is dropped after Init; only the registration it made on the
            // event's repository remains.
            new MapboxCefConfig(bindingEvent).Init(webBrowser);
            return bindingEvent;
        }
        public static JavascriptBindingEventArgs RegisterCycling(
            this JavascriptBindingEventArgs bindingEvent, 
            ChromiumWebBrowser webBrowser)
        {
            new CyclingCefConfig(bindingEvent).Init(webBrowser);
            return bindingEvent;
        }
    }
}
