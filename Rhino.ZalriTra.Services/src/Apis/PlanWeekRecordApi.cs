/*
 * Fetches all weekly training records from the server and pushes records back one at a time, with
 * GetAsync and PostAsync as in the other record APIs.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class PlanWeekRecordApi : ApiBase
    {
        /// <summary>
        /// 从云端获取所有的训练记录
        /// </summary>
        /// <returns></returns>
        public async Task<List<PlanWeekRecord>> GetAll()
        {
            var json = await GetAsync<JsonResult<dynamic>>("PlanWeekRecord/AsyncAll");

            if (json.result)
            {
                // The dynamic data is converted to text and parsed again to get typed
                // PlanWeekRecord items; a false result falls through to an empty list.
                var list = JsonConvert.DeserializeObject<List<PlanWeekRecord>>(json.data.ToString());
                return list;
            }
            return new List<PlanWeekRecord>();
        }

        /// <summary>
        /// 同步每周的训练记录
        /// </summary>
        /// <param name="planRecord"></param>
        public async Task<bool> Sync(PlanWeekRecord planRecord)
        {
            var result = await PostAsync<JsonResult>("PlanWeekRecord/Sync", planRecord);
            return result.result;
        }
    }
}
