/*
 * Intercepts browser navigations to catch the OAuth redirect at the exchange_token address. From
 * that redirect's query it reads the code parameter and saves it through
 * CloudService.SaveStravaCode. It then hands the result to the owning ConnectWithStravaWin. Any
 * other navigation goes to the default handling.
 */
using CefSharp;
using CefSharp.Handler;
using Rhino.ZalriTra.Services;
using System;

namespace Rhino.ZalriTra
{
    public class TokenRequestHandler : RequestHandler {
        private ConnectWithStravaWin _connectWithStravaWin;
        private CloudService _cloudService;
        public TokenRequestHandler(ConnectWithStravaWin connectWithStravaWin, CloudService cloudService) {
            _connectWithStravaWin = connectWithStravaWin;
            _cloudService = cloudService;
        }

        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect) {
            // Matches only when the lowercased URL starts with the redirect address.
            if (request.Url.ToLower().IndexOf("http://training-app.example/exchange_token") == 0) {
                // Substring(1) drops the leading '?'. For example, "?state=&code=abc&scope=x"
                // splits into "state=", "code=abc" and "scope=x", and the loop picks out "abc".
                // Only the first code parameter is used.
                var param = new Uri(request.Url).Query.Substring(1);
                var kvs = param.Split('&');
                foreach (var kvStr in kvs) {
                    var kv = kvStr.Split('=');
                    if (kv[0].Equals("code", StringComparison.InvariantCultureIgnoreCase)) {
                        var result = _cloudService.SaveStravaCode(kv[1]);
                        _connectWithStravaWin.HandlerResult(result);
                        // Returning false lets this navigation go ahead; CefSharp cancels a
                        // navigation only when this returns true.
                        return false;
                    }
                }
            }
            return base.OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
        }

    }
}
