/*
 * Client calls for workout-record rankings. Sync posts one ranking and reports the reply's result
 * flag. GetList reads all rankings, turning the reply's data into a list, or gives an empty list
 * when result is false.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    internal class WorkoutRecordRankingApi : ApiBase
    {
        public async Task<bool> Sync(WorkoutRecordRanking info)
        {
            var response = await PostAsync<JsonResult>("WorkoutRecordRanking/Sync", info);
            return response.result;
        }

        public async Task<List<WorkoutRecordRanking>> GetList()
        {
            var response = await GetAsync<JsonResult<dynamic>>("WorkoutRecordRanking/GetList");
            if (response.result)
            {
                var list = JsonConvert.DeserializeObject<List<WorkoutRecordRanking>>(response.data.ToString());
                return list;
            }
            return new List<WorkoutRecordRanking>();
        }
    }
}
