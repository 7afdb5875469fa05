/*
 * Stores the per-workout results of a member's plan records and syncs them with the server. A
 * record stays at SyncState 0 until an upload succeeds, when Sync marks it Uploaded. Async pulls
 * server records, then retries each of the member's records still at 0. UpdateAndSync saves a
 * local change before uploading it, so the edit survives a failed upload and a later Async picks
 * it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;

namespace Rhino.ZalriTra.Services
{
    public class PlanWorkoutRecordService : ServiceBase<PlanWorkoutRecord>
    {
        private readonly PlanWorkoutRecordApi _planWorkoutRecordApi;

        public PlanWorkoutRecordService()
        {
            this._planWorkoutRecordApi = new PlanWorkoutRecordApi();
        }

        /// <summary>
        /// 根据id获取对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlanWorkoutRecord GetById(string id)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                return conn.Query<PlanWorkoutRecord>("select * from PlanWorkoutRecord where id = ?", id).SingleOrDefault();
            }
        }

        public override void Add(PlanWorkoutRecord info)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                conn.Insert(info);
            }
        }

        /// <summary>
        /// Callers cannot await this method, so the upload may still be running when it returns.
        /// </summary>
        public async void UpdateAndSync(PlanWorkoutRecord info)
        {
            base.Update(info);
            await this.Sync(info);
        }

        public async Task Sync(PlanWorkoutRecord info)
        {
            // On a false result the record keeps its SyncState and waits for the next Async.
            if (await this._planWorkoutRecordApi.Sync(info))
            {
                info.SyncState = SyncState.Uploaded;
                base.Update(info);
            }
        }

        public List<PlanWorkoutRecord> GetList(string planRecordId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                return conn.Query<PlanWorkoutRecord>("select * from PlanWorkoutRecord where PlanRecordId = ?",planRecordId).ToList();
            }
        }

        /// <summary>
        /// Finds the record for one workout on a given week and day of a plan record, returning the
        /// first match or null.
        /// </summary>
        public PlanWorkoutRecord Get(string planRecordId, int workoutId,int week, int dayOfWeek)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                return conn.Query<PlanWorkoutRecord>("select * from PlanWorkoutRecord where PlanRecordId = ? and WorkoutId = ? and Week = ? and DayOfWeek = ?", planRecordId,workoutId,week ,dayOfWeek).FirstOrDefault();
            }
        }

        private List<PlanWorkoutRecord> GetUnsync(int userId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Limited to records whose plan record belongs to the member; the inner join skips
                // records without a matching PlanRecord.
                return conn.Query<PlanWorkoutRecord>("select w.* from PlanWorkoutRecord w inner join PlanRecord r on w.PlanRecordId = r.Id where r.MemberId = ? and w.SyncState = 0",userId);
            }
        }

        public async Task Async(int userId)
        {
            // Pull, then push. New server records are inserted as synced. Existing synced ones are
            // overwritten on any difference in Updated, with no one-second tolerance; unsynced
            // local ones (SyncState 0) are kept and uploaded below.
            var records = await this._planWorkoutRecordApi.Async();
            foreach (var item in records)
            {
                var localWorkoutRecord = this.GetById(item.Id);
                if (localWorkoutRecord == null)
                {
                    item.SyncState = SyncState.Uploaded;
                    this.Add(item);
                }
                else if(localWorkoutRecord.SyncState == SyncState.Uploaded && localWorkoutRecord.Updated != item.Updated)
                {
                    base.Update(item);
                }
            }

            // This runs after the pull, so records just pulled in, already marked Uploaded, are
            // not sent back.
            var unSyncList = this.GetUnsync(userId);
            foreach (var info in unSyncList)
            {
                await this.Sync(info);
            }
        }

        public PlanWorkoutRecord GetByWorkoutRecordId(string workoutRecordId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Returns null when no record points at this workout record.
                return conn.Query<PlanWorkoutRecord>("select * from PlanWorkoutRecord where WorkoutRecordId = ?", workoutRecordId).SingleOrDefault();
            }
        }
    }
}
