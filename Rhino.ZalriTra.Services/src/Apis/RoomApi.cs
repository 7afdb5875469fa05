/*
 * Wraps the Room endpoints: one sync call, paged list queries, a detail query, a room's paged
 * workout records and an image upload. List and detail calls build the query string by hand and
 * deserialize straight into typed JsonResult payloads. RoomDetailModel and RoomShowImgItemModel
 * are the shapes the detail reply is read into.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class RoomApi : ApiBase
    {
        /// <summary>
        /// 同步数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<JsonResult<Model.Room>> Sync(Model.Room model)
        {
            // The room is nested under a Data property rather than being the body itself, and the
            // reply carries a Room back.
            return await PostAsync<JsonResult<Model.Room>>("Room/Sync", new
            {
                Data = model
            });
        }

        /// <summary>
        /// 获取房间列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="searchWord"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<Model.Room>>> GetList(int pageIndex, string searchWord)
        {
            // searchWord is escaped so that spaces or & stay inside the value: "a b&c" is sent as
            // "a%20b%26c". A null word becomes "" first, because EscapeDataString rejects null.
            return await GetAsync<JsonResult<List<Model.Room>>>($"Room/GetAll?pageIndex={pageIndex}&searchWord={Uri.EscapeDataString(searchWord ?? "")}");
        }

        /// <summary>
        /// 获取加入的房间列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="searchWord"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<Model.Room>>> GetMyJoin(int pageIndex, string searchWord)
        {
            // Same paging and search escaping as GetList, against the joined-rooms endpoint.
            return await GetAsync<JsonResult<List<Model.Room>>>($"Room/GetMyJoin?pageIndex={pageIndex}&searchWord={Uri.EscapeDataString(searchWord ?? "")}");
        }

        /// <summary>
        /// 获取创建的房间列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<Model.Room>>> GetMyList(int pageIndex)
        {
            // Unlike the other list calls, this one takes no search word.
            return await GetAsync<JsonResult<List<Model.Room>>>($"Room/GetMyList?pageIndex={pageIndex}");
        }

        /// <summary>
        /// 获取详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<JsonResult<RoomDetailModel>> GetDetail(int id)
        {
            // Room, members, notices, workout records and images all come back in one reply, read
            // as RoomDetailModel.
            return await GetAsync<JsonResult<RoomDetailModel>>($"Room/GetDetail?id={id}");
        }

        /// <summary>
        /// 获取房间的训练记录
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<WorkoutRecord>>> GetRemoteWorkoutRecords(int id, int pageIndex)
        {
            // The id parameter is sent under the query name roomId.
            return await GetAsync<JsonResult<List<WorkoutRecord>>>($"Room/GetWorkoutRecords?roomId={id}&pageIndex={pageIndex}");
        }

        public async Task<JsonResult> SaveShowImg(int roomId, int index, byte[] bytes)
        {
            // The image bytes are posted with their room and position; Index is the same name
            // RoomShowImgItemModel uses for an image's position.
            return await PostAsync<JsonResult>($"Room/SaveShowImg", new
            {
                RoomId = roomId,
                Index = index,
                Bytes = bytes
            });
        }
    }

    /// <summary>
    /// 房间详情数据模型
    /// </summary>
    public class RoomDetailModel
    {
        /// <summary>
        /// 房间
        /// </summary>
        public Model.Room Room { get; set; }

        /// <summary>
        /// 房间成员列表
        /// </summary>
        public List<RoomMember> Users { get; set; }

        /// <summary>
        /// 房间广告
        /// </summary>
        public List<RoomNotice> Notices { get; set; }

        /// <summary>
        /// 房间运动记录
        /// </summary>
        public List<WorkoutRecord> WorkoutRecords { get; set; }

        /// <summary>
        /// 图片数据
        /// </summary>
        public List<RoomShowImgItemModel> Imgs { get; set; }
    }

    /// <summary>
    /// 展示图片模型
    /// </summary>
    public class RoomShowImgItemModel
    {
        /// <summary>
        /// 位置
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 图片的路径
        /// </summary>
        public string Url { get; set; }
    }
}
