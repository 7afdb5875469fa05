/*
 * Serves rooms from two places: the local Room table, read per member with paging, and the server,
 * reached through a RoomApi created in the constructor. Add and update first sync the room to the
 * server and then write it locally, returning the server's error message on failure. The other
 * remote methods pass their arguments straight to the matching RoomApi call and return its result
 * without touching local data.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services
{
    public class RoomService : ServiceBase<Room>
    {
        #region Local Methods

        public RoomService()
        {
            _roomApi = new RoomApi();
        }

        /// <summary>
        /// Skip and Take use a zero-based page index, so pageIndex 1 with the default size 10
        /// returns the member's 11th to 20th rooms; no ordering is applied before paging.
        /// </summary>
        public List<Room> GetList(int memberId, int pageIndex, int pageSize = 10)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Table<Room>().Where(r => r.MemberId == memberId).Skip(pageIndex * pageSize).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// sqlite-net's Get throws when no row has this key instead of returning null.
        /// </summary>
        public Room GetById(int id)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Get<Room>(id);
            }
        }

        #endregion

        #region Remote

        private readonly RoomApi _roomApi;

        public async Task<JsonResult> AddAndSync(Room info)
        {
            var res = await _roomApi.Sync(info);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }
            // The server's Id overwrites the caller's so that the local row matches the server
            // record.
            info.Id = res.data.Id;
            // An edited room comes here with its Id too, so its row is replaced.
            using (var conn = GetSQLiteConnection())
            {
                conn.InsertOrReplace(info);
            }
            return new JsonResult() { result = true };
        }

        /// <summary>
        /// Unlike AddAndSync, this does not copy the server's returned Id; the local update finds
        /// its row by the Id already on info.
        /// </summary>
        public async Task<JsonResult> UpdateAndSync(Room info)
        {
            var res = await _roomApi.Sync(info);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }
            base.Update(info);
            return new JsonResult() { result = true };
        }
        /// <summary>
        /// 获取所有房间列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="searchWord"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<Room>>> GetRemoteList(int pageIndex,string searchWord)
        {
            return await _roomApi.GetList(pageIndex, searchWord);
        }

        /// <summary>
        /// 我加入的房间列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="searchWord"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<Room>>> GetRemoteMyJoin(int pageIndex, string searchWord)
        {
            return await _roomApi.GetMyJoin(pageIndex, searchWord);
        }

        /// <summary>
        /// 获取我创建的房间列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public async Task<JsonResult<List<Room>>> GetRemoteMyList(int pageIndex)
        {
            return await _roomApi.GetMyList(pageIndex);
        }

        /// <summary>
        /// 房间明细
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<JsonResult<RoomDetailModel>> GetRemoteDetail(int id)
        {
            return await _roomApi.GetDetail(id);
        }

        public async Task<JsonResult<List<WorkoutRecord>>> GetRemoteWorkoutRecords(int id, int pageIndex)
        {
            return await _roomApi.GetRemoteWorkoutRecords(id, pageIndex);
        }

        /// <summary>
        /// bytes defaults to null and is passed to the API unchanged.
        /// </summary>
        public async Task<JsonResult> SaveShowImg(int roomId, int index, byte[] bytes = null)
        {
            return await _roomApi.SaveShowImg(roomId, index, bytes);
        }
        #endregion

    }
}
