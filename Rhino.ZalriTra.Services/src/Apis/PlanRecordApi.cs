/*
 * Wraps the PlanRecord endpoints. Add posts a record with its week and workout records in one
 * body. Sync posts a single record and reduces the reply to its result flag. GetAll fetches every
 * record untyped.
 */
using Rhino.ZalriTra.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class PlanRecordApi : ApiBase
    {
        /// <summary>
        /// 添加训练记录
        /// </summary>
        /// <param name="info"></param>
        /// <param name="planWeekRecords"></param>
        /// <param name="planWorkoutRecords"></param>
        /// <returns></returns>
        public async Task<JsonResult> Add(PlanRecord info, List<PlanWeekRecord> planWeekRecords, List<PlanWorkoutRecord> planWorkoutRecords)
        {
            return await PostAsync<JsonResult>("PlanRecord/Add", new
            {
                PlanRecord = info,
                Weeks = planWeekRecords,
                PlanWorkouts = planWorkoutRecords
            });
        }

        /// <summary>
        /// 同步每周的训练记录
        /// </summary>
        /// <param name="planRecord"></param>
        public async Task<bool> Sync(PlanRecord planRecord)
        {
            var result = await PostAsync<JsonResult>("PlanRecord/Sync", planRecord);
            // Only the flag is kept; any message or data in the reply is dropped.
            return result.result;
        }

        public async Task<JsonResult<object>> GetAll()
        {
            // The path is AsyncAll, and data stays object for the caller to deserialize.
            return await GetAsync<JsonResult<object>>("PlanRecord/AsyncAll");
        }
    }
}
