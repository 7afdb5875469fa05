/*
 * Pushes single workout records to the server and pulls the full set back. Async returns an empty
 * list when the reply's result is false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Rhino.ZalriTra.Model;
using Newtonsoft.Json;

namespace Rhino.ZalriTra.Services.Apis
{
    class PlanWorkoutRecordApi : ApiBase
    {
        public async Task<bool> Sync(PlanWorkoutRecord info)
        {
            var result = await PostAsync<JsonResult>("PlanWorkoutRecord/Sync", info);
            return result.result;
        }

        public async Task<List<PlanWorkoutRecord>> Async()
        {
            var json = await GetAsync<JsonResult<dynamic>>("PlanWorkoutRecord/AsyncAll");

            if (json.result)
            {
                // Parsed twice: the dynamic data becomes a string, then typed records.
                var list = JsonConvert.DeserializeObject<List<PlanWorkoutRecord>>(json.data.ToString());
                return list;
            }
            return new List<PlanWorkoutRecord>();
        }
    }
}
