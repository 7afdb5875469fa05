/*
 * Wraps the server's Plan endpoints as async calls built on ApiBase's GetAsync and PostAsync.
 * GetAll unpacks the untyped payload into Plan objects. The other methods return the JsonResult,
 * so callers check result themselves.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services.Apis
{
    class PlanApi : ApiBase
    {
        /// <summary>
        /// 获取手机端的所有训练计划
        /// </summary>
        /// <returns></returns>
        public async Task<List<Plan>> GetAll()
        {
            var json = await GetAsync<JsonResult<dynamic>>("Plan/GetAll");
            if (json.result)
            {
                // data is dynamic, so it is rendered back to JSON text and deserialized again into
                // concrete Plan objects.
                var list = JsonConvert.DeserializeObject<List<Plan>>(json.data.ToString());
                return list;
            }
            // A false result gives an empty list rather than null, so callers can iterate without
            // a check.
            return new List<Plan>();
        }

        /// <summary>
        /// 拿到完整的训练计划
        /// </summary>
        /// <param name="ids">id</param>
        /// <returns></returns>
        public async Task<JsonResult<object>> GetPlans(int[] ids)
        {
            // ids is the whole body, so it goes out as a bare JSON array.
            return await PostAsync<JsonResult<object>>("Plan/GetPlans", ids);
        }

        /// <summary>
        /// 更新和插入计划
        /// </summary>
        /// <param name="model"></param>
        /// <param name="weeks"></param>
        /// <param name="planWorkouts"></param>
        /// <returns></returns>
        public async Task<JsonResult<UpdatePlanModel>> Sync(Plan model, List<PlanWeek> weeks, List<PlanWorkout> planWorkouts)
        {
            // The body's property names match UpdatePlanModel, which is the type the reply is read
            // into.
            return await PostAsync<JsonResult<UpdatePlanModel>>("Plan/Sync", new
            {
                Plan = model,
                Weeks = weeks,
                PlanWorkouts = planWorkouts
            });
        }

        /// <summary>
        /// 删除训练计划
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public async Task<JsonResult> Delete(int planId)
        {
            return await PostAsync<JsonResult>("Plan/Del", new
            {
                Id = planId
            });
        }

        public async Task<JsonResult> Public(int id, DateTime updateTime)
        {
            return await PostAsync<JsonResult>("Plan/Public", new
            {
                Id = id,
                UpdateTime = updateTime
            });
        }

        /// <summary>
        /// Reply shape of Sync, carrying back the same three parts that the request posts.
        /// </summary>
        internal class UpdatePlanModel
        {
            public Plan Plan { get; set; }

            public List<PlanWeek> Weeks { get; set; }

            public List<PlanWorkout> PlanWorkouts { get; set; }
        }
        
    }
}
