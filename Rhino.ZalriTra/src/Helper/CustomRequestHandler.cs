using CefSharp;
using CefSharp.Handler;

namespace Rhino.ZalriTra.Helper
{
    /// <summary>
    /// Hands every request of the map pages to CustomResourceRequestHandler, which puts the
    /// session cookie on it.
    /// </summary>
    public class CustomRequestHandler : RequestHandler
    {
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return new CustomResourceRequestHandler();
        }
    }
}
