/*
 * Wraps a MapApi for map-based rides: server keys, elevation and route downloads, ride record
 * upload and deletion, Baidu map queries, file uploads and user lookups, most of them passed
 * straight through. A few calls unwrap the data payload of the API's result and return only that.
 * The service key dictionary is cached in a static field after the first fetch and shared across
 * instances. One method reads manufacturer rows from the local SQLite database through the base
 * class connection.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.ZalriTra.Services
{
    public class MapWorkoutService : ServiceBase<MapInterruptRecord>
    {
        private readonly MapApi api;
        /// <summary>
        /// Static, so keys fetched by one instance serve every later instance; it stays null until
        /// GetServiceKeyFromServer first runs.
        /// </summary>
        private static Dictionary<string, string> ServiceKey;

        public MapWorkoutService()
        {
            api = new MapApi();
        }

        /// <summary>
        /// 获取服务端的key
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetServiceKeyFromServer()
        {
            // Only the first call, or a call after a null reply, reaches the server; later calls
            // return the cached dictionary.
            if (ServiceKey == null)
                ServiceKey = api.GetServiceKeyFromServer();

            return ServiceKey;
        }

        /// <summary>
        /// 获取Token
        /// </summary>
        /// <returns></returns>
        [System.Obsolete]
        public string GetToken(string name)
        {
            return api.GetMapToken(name);
        }

        /// <summary>
        /// 获取海拔
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetElevation(string url)
        {
            // The url is passed as given, and the returned string is not parsed here.
            return api.Get(url);
        }

        /// <summary>
        /// 下载路线坐标文件
        /// </summary>
        /// <returns></returns>
        public bool DownloadRoute(string url, string filename)
        {
            return api.GetRouteFromServer(url, filename);
        }

        /// <summary>
        /// 添加ERG演练视频记录
        /// </summary>
        /// <param name="interruptRecord"></param>
        /// <param name="fileNames"></param>
        /// <returns></returns>
        public JsonResult<AddMapRecordResultModel> AddServerRecordCyclingData(MapInterruptRecord interruptRecord, List<string> fileNames)
        {
            return api.AddRecordData(interruptRecord, fileNames);
        }

        /// <summary>
        /// 删除Erg演练视频
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteServerRecordCyclingData(System.Guid id)
        {
            return api.DeleteRecordData(id);
        }

        /// <summary>
        /// 获取百度地图Api结果
        /// </summary>
        /// <returns></returns>
        public BaiduMapApiResult GetBaiduMapApiResult(BMapQuery bMapQuery)
        {
            return api.GetBaiduMapApiResult(bMapQuery);
        }

        /// <summary>
        /// 分享记录接口
        /// </summary>
        /// <param name="url"></param>
        /// <param name="request"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public string GetResponseFromServer(string url, object request, string method)
        {
            // The url, request object and method string go to the API unchanged.
            return api.WebProxyServer(url, request, method);
        }


        /// <summary>
        /// 视频、图片文件等上传
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public string Upload(string url, object data, Dictionary<string, System.IO.Stream> files)
        {
            return api.UploadFile(url, data, files);
        }

        /// <summary>
        /// 从远程服务器上下载 录制记录(频、图片文件等 文件)
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<MapRecordRanking> GetMapRecordRankingsFromServer(List<string> ids)
        {
            return api.GetRecordFileFromServer(ids);
        }

        /// <summary>
        /// 获取地图路线详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MapRoute GetMapRouteById(int id)
        {
            // Returns only the data part of the API result and drops the rest of the wrapper.
            return api.GetMapRouteById(id).data;
        }

        /// <summary>
        /// 获取制造商名
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public AntManufacturer GetAntManufacturer(int id)
        {
            // The using block disposes the connection once the row is read; FirstOrDefault returns
            // the first matching row, or null when none matches.
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<AntManufacturer>("SELECT * from AntManufacturer where Id = ?", id).FirstOrDefault();
            }
        }

        /// <summary>
        /// 获取虚拟用户的头像和名称
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<OnlineUser> GetVirtualOnlineUserInfo(List<int> ids)
        {
            // The ids are converted to an array because the API takes them in that form.
            var users = api.GetVirtualUserList(ids.ToArray());
            List<OnlineUser> ls = new List<OnlineUser>();
            // Each virtual user becomes an OnlineUser with its Id copied, icon used as HeadImage
            // and nickname as Name, so the result keeps the API's order and count.
            foreach (VirtualUser item in users)
            {
                OnlineUser onlineUser = new OnlineUser();
                onlineUser.Id = item.Id;
                onlineUser.HeadImage = item.icon;
                onlineUser.Name = item.nickname;
                ls.Add(onlineUser);
            }
            return ls;
        }

        /// <summary>
        /// 获取网络地图实时信息
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<OnlineUser> GetOnlineUserInfo(IEnumerable<int> ids)
        {
            // Like GetMapRouteById, this returns only the data list from the API result.
            return api.GetOnlineUserInfo(ids).data;
        }

        /// <summary>
        /// 特殊赛事是否已完成
        /// </summary>
        /// <param name="competitionId"></param>
        /// <returns></returns>
        public bool GetSpecialCompetitionIsCompleted(int competitionId)
        {
            // True when the server reports the competition as completed, read from the result's
            // data field.
            return api.GetSpecialCompetitionIsCompleted(competitionId).data;
        }
    }
}
