/*
 * Adds a Cookie header, built from the first cookie held in ApiBase.cookies, to each resource
 * request the CefSharp browser makes, and then lets the request continue.
 */
using CefSharp;
using CefSharp.Handler;
using Rhino.ZalriTra.Services.Apis;
using System.Net;

namespace Rhino.ZalriTra.Helper
{
    public class CustomResourceRequestHandler : ResourceRequestHandler
    {
        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            if (ApiBase.cookies.Count > 0)
            {
                var cookie = ApiBase.cookies[0].Name + "=" + ApiBase.cookies[0].Value;
                // Only the first stored cookie is sent; the last argument overwrites any existing
                // Cookie header.
                request.SetHeaderByName("Cookie", cookie, true);
            }

            return CefReturnValue.Continue;
        }
    }
}
