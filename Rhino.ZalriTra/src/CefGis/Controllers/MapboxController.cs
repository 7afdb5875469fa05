/*
 * Serves the main map page. Constructing it with a browser registers that page's main frame as the
 * main window and starts location lookup. Its methods return the rider's position, delete records,
 * download routes, list online riders, open the cycling window and fetch saved rides with their
 * speed ranges. Ending a ride from outside goes through the static CyclingModelDispose, which
 * raises the shared exit flag and makes the main page current again.
 */
using CefSharp;
using CefSharp.WinForms;
using Rhino.ZalriTra.CefGis.Model.CyclingModels;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Helper.Extensions;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.XPath;
using Rhino.ZalriTra.CefGis.Model;
using GeoJSON.Net;

namespace Rhino.ZalriTra.CefGis.Controllers
{
    //关于加载地图 和 路线的 相关方法
    class MapboxController : BaseController
    {
        public static object locker = new object();
        /// <summary>
        /// Runs only the base setup, with no frame registration and no location lookup.
        /// </summary>
        public MapboxController()
        {
        }
        public MapboxController(ChromiumWebBrowser webBrowser)
        {
            CefSharp.IFrame frame = webBrowser.GetBrowser().MainFrame;
            CefBrowserPool.SetFrame(BrowserWindow.Main, frame);
            CefBrowserPool.currentBrowser = BrowserWindow.Main;
            LocationHelp.InitLocation();
        }

        //加载用户位置
        public object GetLocation()
        {

            if (PubCommData.location != null)
            {
                // The stored location is read as a two-element array, latitude first.
                return new { Lat = PubCommData.location[0], Lon = PubCommData.location[1], Address = PubCommData.Address, User = PubCommData.CurrentUser };
            }
            // When no location is known, fixed coordinates are returned and the Address field is
            // left out.
            return new { Lat = 31.3285654, Lon = 120.5042163, User = PubCommData.CurrentUser };
        }
        //删除用户数据
        public bool DeleteRecordData(string id)
        {
            // Guid.Parse throws FormatException for an id that is not in GUID form.
            return service.DeleteServerRecordCyclingData(Guid.Parse(id));
        }

        public void DownloadRoute(string url)
        {
            service.DownloadRoute(url, "");
        }

        public List<OnlineUser> GetOnlineUserData(List<int> ShowRouteId)
        {
            // A null or empty route list gives null without querying the socket service.
            if (ShowRouteId != null && ShowRouteId.Any())
            {
                return CefGis.SocketService.MapUDPService.GetOnlineUsers(ShowRouteId.ToArray());
            }
            return null;
        }

        public override void Dispose()
        {
            base.Dispose();
            //释放相关资源
            var frame = CefBrowserPool.GetFrame(BrowserWindow.Main);
            // Runs after the base cleanup and calls the main page's backgroundDispose script.
            frame.EvaluateScriptAsync(string.Format("backgroundDispose()"));
        }

        public static void CyclingModelDispose()
        {
            // Raising the shared flag makes a running cycling timer dispose its controller on its
            // next tick. Errors from reaching the main frame are ignored.
            baseExit = true;
            CefBrowserPool.currentBrowser = BrowserWindow.Main;
            try
            {
                var frame = CefBrowserPool.GetFrame(BrowserWindow.Main);
                frame.EvaluateScriptAsync(string.Format("backgroundDispose()"));
            }
            catch { }
        }

        public Route GetRoute(int id)
        {
            return RouteFactory.GetNewInstance(id);
        }

        public void SetCyclingModel(string mode, SelectParamModel param)
        {
            //不允许重复打开骑行窗口
            if (UIHelper.ExistCyclingWindow())
            {
                return;
            }

            CyclingModel md = mode.ParseEnum<CyclingModel>();

            // The same rider check as CyclingController.Init, made here so no window is opened for
            // an empty review.
            if (md == CyclingModel.Review && param.RankingsId.Count == 0)
            {

                UIHelper.ShowError(View.GetLang("MapboxController.PSelectARider"));
                return;
            }

            UIHelper.OpenCyclingWindow(md, param);
        }

        public string GetRecordById(int rankingId)
        {

            var response = service
                .GetResponseFromServer(string.Format("/MapRecord/v1/GetById?rankingId={0}", rankingId), null, "get");
            // The server response must be a JSON object; any other text makes JObject.Parse throw
            // to the caller.
            var data = JObject.Parse

              (response);

            // A missing or null SpeedRange is computed from RecordData and TotalDistance and
            // written back. Any failure during that step returns the record without it.
            if (data.Value<string>("SpeedRange") == null)
            {
                try
                {
                    double distance = data.Value<double>("TotalDistance");
                    var records = JsonConvert.DeserializeObject<List<TargetData>>(data["RecordData"].ToString());
                    MapSpeedRange mp = new MapSpeedRange();
                    List<Bucket> buckets = mp.GetSpeedRange(records, distance);
                    data["SpeedRange"] = JArray.FromObject(buckets);
                }
                catch
                {

                }
            }

            return data.ToString();
        }
    }
}
