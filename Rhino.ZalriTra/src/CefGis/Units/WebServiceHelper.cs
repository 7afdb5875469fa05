/*
 * Makes outside web requests: it reads the public IP from an echo service, resolves an IP to a
 * location through the Baidu location API and forwards address queries to MapWorkoutService. The
 * location calls first fetch a key dictionary from the server and read its BMapKey entry. The
 * shared HttpClient then waits synchronously for the reply and, for typed calls, deserializes the
 * JSON with Json.NET. Any failure in the location calls becomes a null result.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rhino.ZalriTra.Model;
using System.Net.Http;
using Newtonsoft.Json;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.CefGis.Model;

namespace Rhino.ZalriTra.CefGis.Units
{
    /// <summary>
    /// 外部服务请求帮助类
    /// </summary>
    public class WebServiceHelper
    {
        public static string GetOutIp()
        {
            var result = GetResult("http://pv.sohu.com/cityjson?ie=utf-8");
            // Takes the first dotted IPv4 address in the reply, with each part limited to 0–255;
            // an empty string is returned when none appears.
            var match = Regex.Match(result, @"\b(([01]?\d?\d|2[0-4]\d|25[0-5])\.){3}([01]?\d?\d|2[0-4]\d|25[0-5])\b");
            if (match.Success)
            {
                return match.Groups[0].Value;
            }
            return string.Empty;
        }

        public static BaiduIpToLocation GetBaiduIpToLocation(string ip)
        {
            try
            {
                var results = service.GetServiceKeyFromServer();
                if (results != null)
                {
                    string bAk;
                    results.TryGetValue("BMapKey", out bAk);
                    var result = GetResult<BaiduIpToLocation>("http://api.map.baidu.com/location/ip?ak=" + bAk + "&ip=" + ip + "&coor=gcj02");
                    // Only status 0 is accepted. Any other status, a null key dictionary or any
                    // exception along the way gives null.
                    if (result.status == 0)
                    {
                        return result;
                    }
                }
                return null;
            }
            catch (Exception)
            {

                return null;
            }

        }

        public static BaiduIpToLocation GetBaiduIpToLocation()
        {
            try
            {
                var results = service.GetServiceKeyFromServer();

                if (results != null)
                {
                    string bAk;
                    results.TryGetValue("BMapKey", out bAk);
                    // Same flow as the overload above, but the request names no ip.
                    var result = GetResult<BaiduIpToLocation>("http://api.map.baidu.com/location/ip?ak=" + bAk + "&coor=gcj02");
                    if (result.status == 0)
                    {
                        return result;
                    }
                }
                return null;
            }
            catch (Exception)
            {

                return null;
            }

        }
        /// <summary>
        /// 获取百度地址信息
        /// </summary>
        /// <param name="bMapQuery"></param>
        /// <returns></returns>
        public static BaiduMapApiResult GetLocationByText(BMapQuery bMapQuery)
        {
            // Passes the query to MapWorkoutService; no request is made from this class.
            return service.GetBaiduMapApiResult(bMapQuery);
        }

        /// <summary>
        /// One HttpClient and one MapWorkoutService are shared by every call.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();
        private static MapWorkoutService service = new MapWorkoutService();
        private static string GetResult(string url)
        {
            // Waits synchronously for the response and then for its body text, and returns the
            // text without checking the status code.
            return httpClient.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult().Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }
        private static T GetResult<T>(string url)
        {
            // Same synchronous fetch, then Json.NET deserializes the body into T.
            return JsonConvert.DeserializeObject<T>(httpClient.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult().Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
        }
    }
}
