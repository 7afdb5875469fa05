// Stand-in for CefSharp's browser, frame and JavaScript-binding types as the app calls them. No
// page is rendered and no script runs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp.Event;

namespace CefSharp
{
    public interface IWebBrowser
    {
        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }

        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
        bool IsValid { get; }

        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
    }

    public static class WebBrowserExtensions
    {
        public static IFrame GetMainFrame(this IWebBrowser browser) => browser.GetBrowser().MainFrame;

        /// <summary>There are no developer tools to show.</summary>
        public static void ShowDevTools(this IWebBrowser browser) { }

        public static void ShowDevTools(this IBrowser browser) { }

        public static void CloseDevTools(this IBrowser browser) { }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public interface IJavascriptObjectRepository
    {
        /// <summary>Raised when the page asks for an object by name that is not bound yet.</summary>
        event EventHandler<JavascriptBindingEventArgs> ResolveObject;

        void Register(string name, object objectToBind, bool isAsync, BindingOptions options);
    }

    /// <summary>
    /// Keeps what the app binds, so a test can play the page: Resolve raises ResolveObject for a
    /// name and returns the object the app bound to it.
    /// </summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        public event EventHandler<JavascriptBindingEventArgs> ResolveObject;

        public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
            Objects[name] = objectToBind;
        }

        public object Resolve(string name)
        {
            if (!Objects.ContainsKey(name))
            {
                ResolveObject?.Invoke(this, new JavascriptBindingEventArgs(this, name));
            }
            return Objects.TryGetValue(name, out var bound) ? bound : null;
        }
    }

    public class FrameLoadStartEventArgs : EventArgs { }

    public class FrameLoadEndEventArgs : EventArgs { }

    public class AddressChangedEventArgs : EventArgs { }

    public class LoadingStateChangedEventArgs : EventArgs { }
}

namespace CefSharp.Event
{
    public class JavascriptBindingEventArgs : EventArgs
    {
        public JavascriptBindingEventArgs(IJavascriptObjectRepository objectRepository, string name)
        {
            ObjectRepository = objectRepository;
            ObjectName = name;
        }

        public IJavascriptObjectRepository ObjectRepository { get; }

        public string ObjectName { get; }
    }
}

namespace CefSharp.DevTools.Debugger
{
    /// <summary>Placeholder: the app imports this namespace and uses nothing from it.</summary>
    public static class DevToolsDebuggerNamespace { }
}

namespace CefSharp.DevTools.Network
{
    /// <summary>Placeholder: the app imports this namespace and uses nothing from it.</summary>
    public static class DevToolsNetworkNamespace { }
}
