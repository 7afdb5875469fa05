// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a Windows Forms control that loads and
// renders nothing. It keeps the address it was given and every script the app ran in its frame,
// so a test can see what the app sent to the page. Load hands a navigation to the request
// handler first, as a browser does, so a try can play a page's redirect to the app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        readonly Browser _browser;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            _browser = new Browser(this);
        }

        public string Address { get; private set; }

        /// <summary>The scripts run in the main frame, oldest first.</summary>
        public List<string> Scripts { get; } = new List<string>();

        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IRequestHandler RequestHandler { get; set; }

        public IKeyboardHandler KeyboardHandler { get; set; }

        public BrowserSettings BrowserSettings { get; set; }

        public bool IsBrowserInitialized => true;

#pragma warning disable CS0067 // nothing loads, so no load events are raised
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
#pragma warning restore CS0067

        public IBrowser GetBrowser() => _browser;

        /// <summary>
        /// Navigates the main frame: the request handler sees the request first and may cancel it,
        /// otherwise the url becomes the address. Nothing is fetched.
        /// </summary>
        public void Load(string url)
        {
            if (RequestHandler?.OnBeforeBrowse(this, _browser, _browser.MainFrame, new Request(url), false, false) != true)
            {
                Address = url;
            }
        }

        class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; }

            public void SetHeaderByName(string name, string value, bool overwrite) => throw new NotSupportedException("Nothing is fetched, so no header is sent.");
        }

        class Browser : IBrowser
        {
            public Browser(ChromiumWebBrowser owner)
            {
                MainFrame = new Frame(owner);
            }

            public IFrame MainFrame { get; }

            public void CloseBrowser(bool forceClose) { }
        }

        class Frame : IFrame
        {
            readonly ChromiumWebBrowser _owner;

            public Frame(ChromiumWebBrowser owner)
            {
                _owner = owner;
            }

            public bool IsValid => !_owner.IsDisposed;

            public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null)
            {
                lock (_owner.Scripts)
                {
                    _owner.Scripts.Add(script);
                }
                return Task.FromResult(new JavascriptResponse { Success = true });
            }
        }
    }
}
