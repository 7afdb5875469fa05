/*
 * Keeps a local SQLite table of workout record rankings in step with a remote API. Async first
 * pulls the remote list and inserts any row missing locally, already marked as uploaded. It then
 * pushes each of the member's rows whose SyncState is 0, one at a time. The other members look up
 * or delete rows by id or by workout record id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.Services
{
    public class WorkoutRecordRankingService : ServiceBase<WorkoutRecordRanking>
    {
        readonly WorkoutRecordRankingApi _workoutRecordRankingApi;


        public WorkoutRecordRankingService()
        {
            _workoutRecordRankingApi = new WorkoutRecordRankingApi();
        }

        /// <summary>
        /// Returns null when no row has this id. SingleOrDefault throws if more than one row
        /// matches.
        /// </summary>
        public WorkoutRecordRanking GetById(string id)
        {
            using (var db = GetSQLiteConnection(true))
            {
                var sql = "select * from WorkoutRecordRanking where id = ?";
                var info = db.Query<WorkoutRecordRanking>(sql, id).SingleOrDefault();
                return info;
            }
        }

        /// <summary>
        /// Selects the member's rows whose SyncState column is 0. These are the rows Async tries to
        /// upload.
        /// </summary>
        List<WorkoutRecordRanking> GetUnsync(int userId)
        {
            using (var db = GetSQLiteConnection(true))
            {
                var sql = "select * from WorkoutRecordRanking where MemberId = ? and SyncState = 0";
                return db.Query<WorkoutRecordRanking>(sql, userId);
            }
        }

        public async Task Async(int userId)
        {
            //添加最近一次比赛记录
            var groupRankingListing = await _workoutRecordRankingApi.GetList();
            foreach (var item in groupRankingListing)
            {
                var localInfo = GetById(item.Id);
                if (localInfo == null)
                {
                    item.SyncState = SyncState.Uploaded;
                    // Rows pulled from the server are stored as Uploaded, so GetUnsync does not
                    // send them back.
                    Add(item);
                }
            }

            var workoutRankings  = GetUnsync(userId);
            foreach (var rankingInfo in workoutRankings)
            {
                // Uploads are awaited one by one, so they run in sequence rather than in parallel.
                await Sync(rankingInfo);
            }

        }

        /// <summary>
        /// Marks the row as Uploaded and saves it only when the API reports success. Otherwise the
        /// row keeps its state and is picked up again by the next Async call.
        /// </summary>
        public async Task Sync(WorkoutRecordRanking info)
        {
            var successed = await _workoutRecordRankingApi.Sync(info);
            if (successed)
            {
                info.SyncState = SyncState.Uploaded;
                this.Update(info);
            }
        }

        /// <summary>
        /// 通过骑行记录查找对于记录
        /// </summary>
        /// <param name="workoutRecordId"></param>
        /// <returns></returns>
        public WorkoutRecordRanking GetByWorkoutRecordId(string workoutRecordId)
        {
            using (var db = GetSQLiteConnection(true))
            {
                var sql = "select * from WorkoutRecordRanking where WorkoutRecordId = ?";
                // Assumes at most one ranking per workout record. SingleOrDefault throws when
                // several rows share the id.
                var workoutRecordRanking = db.Query<WorkoutRecordRanking>(sql, workoutRecordId).SingleOrDefault();
                return workoutRecordRanking;
            }
        }

        public void Delete(string workoutRecordId)
        {
            using (var db = GetSQLiteConnection(true))
            {
                // Removes every ranking row linked to the workout record. Nothing is sent to the
                // API.
                var sql = "DELETE FROM WorkoutRecordRanking where WorkoutRecordId = ?";
                db.Execute(sql, workoutRecordId);
            }
        }
    }

}
