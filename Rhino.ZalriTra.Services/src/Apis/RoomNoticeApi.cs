/*
 * Syncs a room notice, wrapped in a Data property, and deletes one by Id; both return the server's
 * JsonResult unchanged.
 */
using Rhino.ZalriTra.Model;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class RoomNoticeApi : ApiBase
    {
        /// <summary>
        /// 同步数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<JsonResult<RoomNotice>> Sync(RoomNotice model)
        {
            return await PostAsync<JsonResult<RoomNotice>>("RoomNotice/Sync", new
            {
                Data = model
            });
        }

        public async Task<JsonResult> Delete(int id)
        {
            // The trailing comma after Id is allowed in anonymous types and adds no field.
            return await PostAsync<JsonResult>("RoomNotice/Delete", new
            {
                Id = id,
            });
        }
    }
}
