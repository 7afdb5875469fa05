/*
 * Keeps room membership in step between the server, reached through a RoomMemberApi made in the
 * constructor, and the local RoomMember table. Local reads come straight from SQLite. The write
 * methods call the server first and change the local table only when the server reports success;
 * otherwise they return the server's error message. Join, Handle and Leave go to the server alone
 * and change no local rows.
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
    public class RoomMemberService : ServiceBase<RoomMember>
    {
        public RoomMemberService()
        {
            _roomMemberApi = new RoomMemberApi();
        }

        public List<RoomMember> GetList(int roomId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Table<RoomMember>().Where(r => r.RoomId == roomId).ToList();
            }
        }

        #region
        RoomMemberApi _roomMemberApi;
        public async Task<JsonResult> Join(int roomId)
        {
            return await _roomMemberApi.Join(roomId);
        }

        public async Task<JsonResult> Handle(int id, bool pass)
        {
            return await _roomMemberApi.Handle(id, pass);
        }

        /// <summary>
        /// The local row takes the Id the server assigned, so both sides share one key; the
        /// caller's object is changed in place.
        /// </summary>
        public async Task<JsonResult> AddAndSync(RoomMember info)
        {
            var res = await _roomMemberApi.Sync(info);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }

            info.Id = res.data.Id;
            base.Add(info);
            return new JsonResult { result = true };
        }

        public async Task<JsonResult> UpdateAndSync(RoomMember info)
        {
            var res = await _roomMemberApi.Sync(info);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }
            Update(info);
            return new JsonResult() { result = true };
        }
        /// <summary>
        /// The local row is deleted by primary key only after the server delete succeeds; a server
        /// failure leaves it in place.
        /// </summary>
        public async Task<JsonResult> DeleteAndSync(int id)
        {
            var res = await _roomMemberApi.Delete(id);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }
            using (var conn = GetSQLiteConnection())
            {
                conn.Delete<RoomMember>(id);
            }
            return new JsonResult { result = true };
        }

        public async Task<JsonResult> Leave(int roomId)
        {
            var res = await _roomMemberApi.Leave(roomId);
            if (!res.result)
            {
                return new JsonResult { result = false, errMsg = res.errMsg };
            }

            return new JsonResult { result = true };
        }
        #endregion
    }
}
