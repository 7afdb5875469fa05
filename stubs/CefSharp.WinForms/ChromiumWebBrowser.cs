// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a Windows Forms control that loads and
// renders nothing. It keeps the address it was given and every script the app ran in its frame,
// so a test can see what the app sent to the page.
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

        public string Address { get; }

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
