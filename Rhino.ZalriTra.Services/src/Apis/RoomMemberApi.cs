/*
 * Sends room membership actions to the server: syncing a member record, joining and leaving a
 * room, handling a request and deleting a member. Each call posts a small anonymous body and
 * returns the server's JsonResult, and none keeps local state.
 */
using Rhino.ZalriTra.Model;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class RoomMemberApi : ApiBase
    {
        /// <summary>
        /// 同步数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<JsonResult<RoomMember>> Sync(RoomMember model)
        {
            // As in the other Sync calls, the member is wrapped in a Data property, and the reply
            // carries a RoomMember back.
            return await PostAsync<JsonResult<RoomMember>>("RoomMember/Sync", new
            {
                Data = model
            });
        }

        /// <summary>
        /// 用户申请加入房间
        /// </summary>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public async Task<JsonResult> Join(int roomId)
        {
            return await PostAsync<JsonResult>("RoomMember/Join", new
            {
                RoomId = roomId
            });
        }

        /// <summary>
        /// 处理
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        public async Task<JsonResult> Handle(int id, bool pass)
        {
            // Handle and Delete send an Id, while Join and Leave send a RoomId, so the two groups
            // address different records.
            return await PostAsync<JsonResult>("RoomMember/Handle", new
            {
                Id = id,
                Pass = pass
            });
        }

        public async Task<JsonResult> Delete(int id)
        {
            return await PostAsync<JsonResult>("RoomMember/Delete", new
            {
                Id = id
            });
        }

        /// <summary>
        /// 成员离开房间
        /// </summary>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public async Task<JsonResult> Leave(int roomId)
        {
            return await PostAsync<JsonResult>("RoomMember/Leave", new
            {
                RoomId = roomId
            });
        }
    }
}
