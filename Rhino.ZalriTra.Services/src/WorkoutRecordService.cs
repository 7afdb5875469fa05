/*
 * Keeps a local SQLite table of workout records in step with a remote API wrapped by
 * WorkoutRecordApi. New records are stored locally first and marked Uploaded once the API accepts
 * them. Async pulls a lightweight remote list of ids and Updated values, then fetches new or
 * changed records in batches. It then drops local Uploaded rows that the server no longer lists,
 * and finally pushes local rows still waiting to upload. Deletes go to the server first and only
 * then remove the row and its files, and each query opens its own connection through
 * GetSQLiteConnection.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Helper;
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services
{
    public class WorkoutRecordService : ServiceBase<WorkoutRecord>
    {
        private readonly WorkoutRecordApi _workoutRecordApi;
        /// <summary>
        /// Static, so the existence check and insert in Add run one at a time across every instance
        /// of this service.
        /// </summary>
        private static readonly object _lock = new object();

        public WorkoutRecordService()
        {
            _workoutRecordApi = new WorkoutRecordApi();
        }

        public override void Add(WorkoutRecord info)
        {
            lock (_lock)
            {
                // A record whose Id is already stored is silently skipped, not overwritten, so
                // repeated adds of the same record are harmless.
                if (GetById(info.Id) == null)
                {
                    base.Add(info);
                }
            }
        }

        public async void AddAndSync(WorkoutRecord info)
        {
            this.Add(info);

            await Sync(info);
        }

        public async Task<JsonResult> AddComment(WorkoutRecord info)
        {
            // A missing comment time falls back to the device's current local time.
            var response = await _workoutRecordApi.AddComment(info.Id, info.RoomComment, info.RoomCommentTime ?? System.DateTime.Now, info.RoomCommentHeadImg);
            // The local row is updated only when the server reports success, but the response is
            // returned either way.
            if (response.result)
            {
                this.Update(info);
            }
            return response;
        }

        public async Task Sync(WorkoutRecord info)
        {
            // If the API call returns false, the record keeps its current SyncState and nothing is
            // written locally.
            if (await _workoutRecordApi.Add(info))
            {
                info.SyncState = SyncState.Uploaded;
                this.Update(info);
            }
        }

        public List<WorkoutRecord> GetList(int userId, int pageIndex, int pageSize, string name = "")
        {
            using (var db = GetSQLiteConnection())
            {
                // Rows with WorkoutId of zero or less are never listed.
                TableQuery<WorkoutRecord> query = db.Table<WorkoutRecord>().Where(w => w.MemberId == userId && w.WorkoutId > 0);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // The search text and the workout name are both lower-cased, so the match
                    // ignores case; deleted workouts never match.
                    var keyword = name.ToLower();
                    var ids = db.Table<Workout>()
                        .Where(w => w.Name.ToLower().Contains(keyword) && w.IsDeleted == false)
                        .Select(w => w.Id).ToList();
                    // Matching workout ids are loaded into memory first; if no workout name
                    // matches, ids is empty and the page comes back empty.
                    query = query.Where(w => ids.Contains(w.WorkoutId));
                }
                query = query.OrderByDescending(w => w.DateTime);
                // pageIndex is zero-based: pageIndex 2 with pageSize 20 skips 40 rows and returns
                // rows 41 to 60, newest first.
                query = query.Skip(pageIndex * pageSize).Take(pageSize);
                var results = query.ToList();
                return results;
            }
        }

        public WorkoutRecord GetById(string id)
        {
            using (var db = GetSQLiteConnection())
            {
                var results = db.Query<WorkoutRecord>("select * from WorkoutRecord where id = ?", id);
                // Returns null when no row matches, and throws if more than one row shares the id.
                return results.SingleOrDefault();
            }
        }

        public int Count(int userId, int workoutId)
        {
            using (var db = GetSQLiteConnection())
            {
                string sqlstr = "select count(*) from WorkoutRecord where MemberId = ? and WorkoutId = ?";
                return db.ExecuteScalar<int>(sqlstr, userId, workoutId);
            }
        }

        List<WorkoutRecord> GetUnsync(int userId)
        {
            using (var db = GetSQLiteConnection())
            {
                string sqlstr = "select * from WorkoutRecord where MemberId = ? and SyncState = 0";
                // Picks the rows whose SyncState column is 0 for this member.
                return db.Query<WorkoutRecord>(sqlstr, userId);
            }
        }

        List<WorkoutRecord> GetAll()
        {
            using (var db = GetSQLiteConnection())
            {
                return db.Table<WorkoutRecord>().ToList();
            }
        }

        public async Task Async(int userId)
        {
            var list = await _workoutRecordApi.GetLightWeightAll();
            var ids = new List<string>();
            // First pass: collect the ids that are missing locally or whose Updated value differs
            // from the server's.
            foreach (var item in list)
            {
                var local = GetById(item.Id);
                if (local == null)
                {
                    ids.Add(item.Id);
                }
                else if (local.Updated != item.Updated)
                {
                    ids.Add(item.Id);
                }
            }

            var dblist = new List<WorkoutRecord>();
            //批量更新，一批50个
            for (int i = 0; i < System.Math.Ceiling(ids.Count / 50f); i++)
            {
                // Float division keeps the last partial batch: 120 ids gives Ceiling(2.4) = 3
                // batches of 50, 50 and 20, while integer division would give 2 and drop 20 ids.
                var batchids = ids.Skip(i * 50).Take(50);
                dblist.AddRange(await _workoutRecordApi.GetListByIds(batchids));
            }
            foreach (var item in dblist)
            {
                var local = GetById(item.Id);
                if (local == null)
                {
                    // Rows pulled from the server count as already uploaded, so GetUnsync will not
                    // pick them up to upload again.
                    item.SyncState = SyncState.Uploaded;
                    this.Add(item);
                }
                else if (local.Updated != item.Updated)
                {
                    // For existing rows only the comment fields and Updated are taken from the
                    // server; all other local fields are kept.
                    local.RoomComment = item.RoomComment;
                    local.RoomCommentTime = item.RoomCommentTime;
                    local.RoomCommentHeadImg = item.RoomCommentHeadImg;

                    local.Updated = item.Updated;
                    this.Update(local);
                }
            }

            var result = GetAll().Where(w => w.SyncState == SyncState.Uploaded).ToList();
            foreach (var item in result.ToList())
            {
                // Checked against the lightweight list fetched at the start, and SingleOrDefault
                // throws if that list repeats an id.
                if (list.SingleOrDefault(s => s.Id == item.Id) == null)
                {
                    result.Remove(item);
                    //远程不存在，却是已经上传状态，则认为是被删除
                    DeleteLocal(item);
                }
            }

            //上传尚未同步的记录
            var ws = GetUnsync(userId);
            // Uploads run one at a time, and each waits for the previous one to finish.
            foreach (var item in ws)
            {
                await this.Sync(item);
            }
        }

        public async Task<bool> SyncRecordDataFile(string fileName)
        {
            return await _workoutRecordApi.SyncRecordDataFile(fileName);
        }

        public async Task DeleteAndSync(WorkoutRecord info)
        {
            // The local row and files stay in place unless the server confirms the delete.
            if (await _workoutRecordApi.Delete(info.Id))
            {
                this.DeleteLocal(info);
            }
        }

        void DeleteLocal(WorkoutRecord info)
        {
            using (var db = GetSQLiteConnection())
            {
                db.Delete(info);

                // The data and image files are resolved by their stored local names under the
                // WorkoutRecords data directory, after the row itself is gone.
                FileHelper.Delete(Path.Combine(FileHelper.GetDataDire(FileHelper.DataDir.WorkoutRecords), info.DataLocal), false);
                FileHelper.Delete(Path.Combine(FileHelper.GetDataDire(FileHelper.DataDir.WorkoutRecords), info.ImageLocal), false);
            }
        }

        /// <summary>
        /// 上传到strava
        /// </summary>
        /// <param name="id">string</param>
        /// <returns></returns>
        public async Task<JsonResult> UploadToStrava(string id)
        {
            return await _workoutRecordApi.UploadToStrava(id);
        }
    }
}
