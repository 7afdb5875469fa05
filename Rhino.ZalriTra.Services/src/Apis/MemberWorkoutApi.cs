/*
 * Syncs member workouts with async calls to MemberWorkout endpoints. AsyncAll reads data as an
 * untyped object and round-trips it through JSON into the typed list. The Add, BatchAdd and Cancel
 * calls return only the envelope's result flag.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    internal class MemberWorkoutApi : ApiBase
    {
        public async Task<List<MemberWorkout>> AsyncAll()
        {
            var result = await GetAsync<JsonResult<object>>("MemberWorkout/AsyncAll");
            return JsonConvert.DeserializeObject<List<MemberWorkout>>(JsonConvert.SerializeObject(result.data));
        }
        public async Task<bool> BatchAdd(IEnumerable<int> workoutIds)
        {
            // An empty sequence returns true without any request. A lazy sequence is enumerated
            // again when it is serialized.
            if (!workoutIds.Any())
            {
                return await Task.FromResult(true);
            }
            var jsonResult = await PostAsync<JsonResult>("MemberWorkout/BatchAdd", new { workoutIds = workoutIds });
            if (jsonResult.result)
            {
                return true;
            }
            return false;
        }
        public async Task<bool> Add(int workoutId, DateTime createTime)
        {
            // createTime is written with PostAsync<T>'s default date settings, not converted to
            // UTC.
            var jsonResult = await PostAsync<JsonResult>("MemberWorkout/Add", new
            {
                workoutId = workoutId,
                createTime = createTime
            });
            if (jsonResult.result)
            {
                return true;
            }
            return false;
        }
        public async Task<bool> Cancel(int workoutId)
        {
            var jsonResult = await PostAsync<JsonResult>("MemberWorkout/Cancel", new { workoutId = workoutId });
            return jsonResult.result;
        }
    }
}
