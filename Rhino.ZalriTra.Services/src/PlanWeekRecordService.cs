/*
 * Keeps week records in step with the server in two passes. Async first pulls all server records
 * and inserts, marked Uploaded, any whose Id is not found locally. Records already present locally
 * are left unchanged. It then uploads the member's local records still at SyncState 0 and marks
 * each one Uploaded only when the server accepts it, so failed uploads are retried on the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;

namespace Rhino.ZalriTra.Services
{
    public class PlanWeekRecordService : ServiceBase<PlanWeekRecord>
    {
        private readonly PlanWeekRecordApi _planWeekRecordApi;

        public PlanWeekRecordService()
        {
            this._planWeekRecordApi = new PlanWeekRecordApi();
        }

        /// <summary>
        /// 根据id获取对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlanWeekRecord GetById(string id)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                return conn.Query<PlanWeekRecord>("select * from PlanWeekRecord where id = ?", id).SingleOrDefault();
            }
        }

        public override void Add(PlanWeekRecord info)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                conn.Insert(info);
            }
        }

        public PlanWeekRecord Get(int planWeekId,string planRecordId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Returns the first match, or null, for one week within one plan record.
                return conn.Query<PlanWeekRecord>("select * from PlanWeekRecord where PlanWeekId = ? and PlanRecordId = ?",planWeekId,planRecordId).FirstOrDefault();
            }
        }

        private List<PlanWeekRecord> GetUnsync(int userId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Only records whose plan record belongs to the member are pushed; the inner join
                // drops week records without a matching PlanRecord.
                return conn.Query<PlanWeekRecord>("select w.* from PlanWeekRecord w inner join PlanRecord r on w.PlanRecordId = r.Id where r.MemberId = ? and w.SyncState = 0",userId);
            }
        }

        public async Task Async(int userId)
        {
            var records = await this._planWeekRecordApi.GetAll();
            foreach (var item in records)
            {
                var localWeekRecord = this.GetById(item.Id);
                if (localWeekRecord == null)
                {
                    item.SyncState = SyncState.Uploaded;
                    this.Add(item);
                }
            }

            var unSyncList = this.GetUnsync(userId);
            foreach (var info in unSyncList)
            {
                if (await this._planWeekRecordApi.Sync(info))
                {
                    info.SyncState = SyncState.Uploaded;
                    base.Update(info);
                }
            }
        }
    }
}
