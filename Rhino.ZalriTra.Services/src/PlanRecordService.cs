/*
 * Keeps a member's plan records in the local SQLite store and mirrors them to the server through
 * PlanRecordApi, with SyncState 0 while pending and 1 once accepted. Starting a plan deactivates
 * the member's other plans, and stopping one stamps its end time and tries an immediate upload.
 * Async pulls server records missing locally, then pushes pending rows; Add uploads a plan with
 * its week and workout records and marks all of them uploaded on success.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services
{
    public class PlanRecordService : ServiceBase<PlanRecord>
    {
        private readonly PlanWeekRecordService _planWeekRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly PlanRecordApi _planRecordApi;
        public PlanRecordService()
        {
            _planWeekRecordService = new PlanWeekRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _planRecordApi = new PlanRecordApi();
        }
        /// <summary>
        /// 根据ID获取计划记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlanRecord GetById(string id)
        {
            using (var c = GetSQLiteConnection())
            {
                // SingleOrDefault returns null when no row has this id and throws if more than one
                // does; Async relies on the null to spot server records not yet stored.
                return c.Query<PlanRecord>("select * from PlanRecord where id = ?", id).SingleOrDefault();
            }
        }
        /// <summary>
        /// 停止计划
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task<bool> StopPlan(PlanRecord info)
        {
            var date = DateTime.Now;
            using (var c = GetSQLiteConnection())
            {
                info.Updated = date;
                info.Completed = date;
                info.IsActive = 0;
                info.SyncState = SyncState.WaitUpload;
                Update(info);
                // The plan is stopped locally whatever the server answers, so the method returns
                // true; the record stays unsynced (SyncState 0) for Async to push unless the server
                // accepts it now.
                if (await _planRecordApi.Sync(info))
                {
                    info.SyncState = SyncState.Uploaded;
                    Update(info);
                }

                return true;
            }
        }
        /// <summary>
        /// Only clears IsActive: SyncState, Updated and Completed keep their values, so the change
        /// is not queued for Async unless the row was already unsynced.
        /// </summary>
        public bool StopPlanNotSync(PlanRecord info)
        {
            using (var c = GetSQLiteConnection())
            {
                info.IsActive = 0;
                Update(info);
                return true;
            }
        }
        /// <summary>
        /// 根据会员ID获取当前生效的计划记录
        /// </summary>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public PlanRecord GetActiveByMemberId(int memberId)
        {
            using (var c = GetSQLiteConnection())
            {
                var sql = "select * from PlanRecord where MemberId=? and IsActive=1 and IsDeleted=0";
                // If several rows qualify, whichever one the query yields first is returned.
                return c.Query<PlanRecord>(sql, memberId).FirstOrDefault();
            }
        }
        /// <summary>
        /// 开始新计划
        /// </summary>
        /// <returns></returns>
        public bool AddPlan(PlanRecord info)
        {
            using (var c = GetSQLiteConnection())
            {
                var sql = new StringBuilder();
                // Deactivates every plan of the member and flags each as unsynced so Async later
                // pushes the change; info is inserted afterwards as given, so its own IsActive
                // decides whether it becomes the active plan.
                sql.Append("update PlanRecord set IsActive=0, SyncState=0 where MemberId=?;");
                c.Execute(sql.ToString(), info.MemberId);
                c.Insert(info);
                return true;
            }
        }

        private List<PlanRecord> GetUnsync(int userId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanRecord>("select * from PlanRecord where MemberId = ? and SyncState = 0", userId);
            }
        }

        public async Task Async(int userId)
        {
            var jsonResult = await _planRecordApi.GetAll();
            // When the fetch fails, pulling is skipped but pending local rows are still pushed
            // below.
            if (jsonResult.result)
            {
                var models = JsonConvert.DeserializeObject<List<PlanRecord>>(jsonResult.data.ToString());
                foreach (var model in models)
                {
                    // Only ids absent locally are inserted; a local row with the same id is left
                    // unchanged even if the server copy differs.
                    if (GetById(model.Id) == null)
                    {
                        model.SyncState = SyncState.Uploaded;
                        Add(model);
                    }
                }
            }
            // Read after the pull, but pulled rows are already 1, so only local changes are sent,
            // one request each; a failed row stays 0 for the next call.
            var localModels = GetUnsync(userId);
            foreach (var info in localModels)
            {
                if (await _planRecordApi.Sync(info))
                {
                    info.SyncState = SyncState.Uploaded;
                    Update(info);
                }
            }
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; on a rejected upload the plan, week and
        /// workout rows keep their current SyncState.
        /// </summary>
        public async void Add(PlanRecord info, List<PlanWeekRecord> planWeekRecords, List<PlanWorkoutRecord> planWorkoutRecords)
        {
            var jsonResult = await _planRecordApi.Add(info, planWeekRecords, planWorkoutRecords);
            if (jsonResult.result)
            {
                info.SyncState = SyncState.Uploaded;
                Update(info);
                foreach (var week in planWeekRecords)
                {
                    week.SyncState = SyncState.Uploaded;
                    _planWeekRecordService.Update(week);
                }
                foreach (var workout in planWorkoutRecords)
                {
                    workout.SyncState = SyncState.Uploaded;
                    _planWorkoutRecordService.Update(workout);
                }
            }
        }
    }
}
