/*
 * Stores room notices locally and mirrors adds and deletes to the server through a RoomNoticeApi
 * built in the constructor. Local writes happen only after a successful server call, so a failed
 * sync leaves SQLite untouched and returns the server's error message.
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
    public class RoomNoticeService : ServiceBase<RoomNotice>
    {
        #region Local Methods

        public RoomNoticeService()
        {
            _roomNoticeApi = new RoomNoticeApi();
        }

        /// <summary>
        /// Pages newest first by descending Id with a zero-based page index: pageIndex 2 and
        /// pageSize 10 skip 20 rows and return the next 10.
        /// </summary>
        public List<RoomNotice> GetList(int pageIndex, int pageSize)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Table<RoomNotice>().OrderByDescending(d => d.Id).Skip(pageIndex * pageSize).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// Returns the room's notice with the highest Id, or null when the room has none.
        /// </summary>
        public RoomNotice GetLast(int roomId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Table<RoomNotice>().OrderByDescending(i => i.Id).FirstOrDefault(r => r.RoomId == roomId);
            }
        }
        #endregion
        #region

        private readonly RoomNoticeApi _roomNoticeApi;

        public async Task<JsonResult> AddAndSync(RoomNotice info)
        {
            var res = await _roomNoticeApi.Sync(info);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }

            info.Id = res.data.Id;
            base.Add(info);
            return new JsonResult { result = true };
        }

        public async Task<JsonResult> DeleteAndSync(int id)
        {
            var res = await _roomNoticeApi.Delete(id);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }

            Delete(id);
            return new JsonResult { result = true };
        }
        /// <summary>
        /// Private delete by primary key, called here only after the server delete has succeeded.
        /// </summary>
        void Delete(int id)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Delete<RoomNotice>(id);
            }
        }

        #endregion
    }
}
