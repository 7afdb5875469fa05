/*
 * Wraps the server's Workout endpoints using the GetAsync and PostAsync helpers inherited from
 * ApiBase. The three list methods read a dynamic data payload and turn it into workouts, giving an
 * empty list when the result flag is false. Add and Sync pass the server's response back
 * unchanged. Sync also loads the workout's local text and PNG files, named by its Id, and sends
 * their bytes along with the workout.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Rhino.ZalriTra.Services.Helper;

namespace Rhino.ZalriTra.Services.Apis
{
    internal class WorkoutApi : ApiBase
    {
        public WorkoutApi()
        {
        }

        public async Task<List<Workout>> GetAll()
        {
            var response = await GetAsync<JsonResult<dynamic>>("Workout/GetAll");
            // The dynamic data is turned back into JSON text with ToString and then deserialized
            // into workouts. On failure, callers get an empty list rather than null.
            return response.result ? JsonConvert.DeserializeObject<List<Workout>>(response.data.ToString()) : new List<Workout>();
        }

        public async Task<List<Workout>> GetWorkouts(int[] ids)
        {
            // The id array is posted as the request body.
            var response = await PostAsync<JsonResult<dynamic>>("Workout/GetWorkouts", ids);
            return response.result ? JsonConvert.DeserializeObject<List<Workout>>(response.data.ToString()) : new List<Workout>();
        }

        public async Task<List<Workout>> Async()
        {
            var response = await GetAsync<JsonResult<dynamic>>("Workout/AsyncAll");
            return response.result ? JsonConvert.DeserializeObject<List<Workout>>(response.data.ToString()) : new List<Workout>();
        }

        public async Task<JsonResult<Workout>> Add(Workout workout)
        {
            var result = await PostAsync<JsonResult<Workout>>("Workout/Add", workout);
            // Both branches return the same response, so callers must check its result flag.
            if(result.result)
                return result;
            else
            {
                return result;
            }
        }

        public async Task<JsonResult<Workout>> Sync(Workout workout)
        {
            // read file
            var localCSVFile = Path.Combine(FileHelper.GetDataDire("DataFile"), $"{workout.Id}.txt");
            var localPngFile = Path.Combine(FileHelper.GetDataDire("DataFile"), $"{workout.Id}.png");
            // If a file is absent, its array stays null, and the workout is sent with only the
            // files that exist.
            byte[] csvBytes = null;
            if (File.Exists(localCSVFile)) { csvBytes = File.ReadAllBytes(localCSVFile); }
            byte[] pngBytes = null;
            if (File.Exists(localPngFile)) { pngBytes = File.ReadAllBytes(localPngFile); }
            var param = new { Workout = workout, CSVBytes = csvBytes, PNGBytes = pngBytes };
            var result = await PostAsync<JsonResult<Workout>>("Workout/Sync", param);
            if(result.result)
                return result;
            else
            {
                return result;
            }
        }
    }
}
