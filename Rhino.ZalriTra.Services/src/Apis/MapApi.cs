/*
 * Groups map-related calls on ApiBase's synchronous helpers. Some methods return JsonResult.data,
 * others return the whole envelope or a flag from it. AddRecordData and UploadFile go through the
 * multipart Upload. WebProxyServer turns a method string into a Get, a Post or a raw byte fetch.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rhino.ZalriTra.Services.Apis
{
    public class MapApi : ApiBase
    {
        public string GetMapToken(string name)
        {
            return Get("Map/GetMapToken?name="+ name);
        }

        public List<MapRecordRanking> GetRecordFileFromServer(List<string> ids)
        {
            var result = Post<JsonResult<List<MapRecordRanking>>>("Map/GetCyclingRecordsById",ids);
            return result.data;
        }

        public Dictionary<string, string> GetServiceKeyFromServer()
        {
            var result =  Get<JsonResult<Dictionary<string, string>>>("Map/GetServiceKey");
            return result.data;
        }

        public bool GetRouteFromServer(string url,string filename)
        {
            try
            {
                // Hands the URL to the OS shell for its default handler. Any exception thrown
                // while starting it maps to false.
                System.Diagnostics.Process.Start(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public JsonResult<AddMapRecordResultModel> AddRecordData(MapInterruptRecord interruptRecord, List<string> fileNames)
        {
            // The interruptRecord fields go out as form fields beside the files, so its JSON must
            // be flat key/value pairs. The response text is then parsed into the typed envelope.
            var result = JsonConvert.DeserializeObject<JsonResult<AddMapRecordResultModel>>(Upload("MapRecord/AddMapInterruptRecord", interruptRecord, fileNames));
            return result;
        }
        public bool DeleteRecordData(Guid id)
        {
            // The Guid is serialized as a bare JSON string body, not wrapped in an object.
            var result = Post<JsonResult>("MapRecord/DeleteMapInterruptRecord",id);
            return result.result;
        }

        /// <summary>
        ///  获取百度地图
        /// </summary>
        /// <returns></returns>
        public BaiduMapApiResult GetBaiduMapApiResult(BMapQuery bMapQuery)
        {
            return Post<BaiduMapApiResult>("Map/GetBMapQueryResult", bMapQuery);
        }
        /// <summary>
        /// Web端代理服务器
        /// </summary>
        public string WebProxyServer(string url, object data, string method)
        {
            var result = string.Empty;
            // The method name is matched case-insensitively: "GET" and "get" both reach Get. Any
            // other value returns an empty string.
            switch (method.ToLower())
            {
                case "get":
                    result = Get(url);
                    break;
                case "post":
                    result = Post(url, data);
                    break;
                case "file":
                    // Applies the same rule as Get: a url containing "http" is taken as absolute,
                    // and any other url gets the host prefixed.
                    if (url.IndexOf("http") == -1)
                    {
                        url = ConfigHelper.Host + url;
                    }
                    // The fetched bytes are decoded as UTF-8 text.
                    result = Encoding.UTF8.GetString(GetBytes(url));
                    break;
            }
            return result;
        }

        public string UploadFile(string url, Object data, Dictionary<string, System.IO.Stream> files)
        {
            var result = Upload(url, data, files);
            return result;
        }

        public JsonResult<MapRoute> GetMapRouteById(int id)
        {
            var result = Get<JsonResult<MapRoute>>(string.Format("Map/GetMapRouteById?id={0}", id));
            return result;
        }

        public JsonResult<bool> GetSpecialCompetitionIsCompleted(int competitionId)
        {
            var result = Get<JsonResult<bool>>(string.Format("Map/GetIsCompeletedSpecialCompetition?competitionId={0}",competitionId));
            return result;
        }
        #region 虚拟骑行相关
        /// <summary>
        /// 获取多人模式下用户信
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public JsonResult<List<OnlineUser>> GetOnlineUserInfo(IEnumerable<int> ids)
        {
            var json = Post($"Map/GetUserInfoByIds", ids);
            var result = JsonConvert.DeserializeObject<JsonResult<List<OnlineUser>>>(json);
            // A false result returns null, so callers never see the envelope's errMsg.
            if (result.result)
            {
                return result;
            }
            return null;
        }
        public List<VirtualUser> GetVirtualUserList(int[] ids)
        {
            // The ids are joined with commas: [3, 7] gives "ids=3,7", and an empty array gives
            // "ids=".
            var jsonResult = Get<JsonResult<List<VirtualUser>>>("Map/GetVirtualUserList?ids=" + string.Join(",",ids));
            return jsonResult.data;
        }
        #endregion
    }
}
