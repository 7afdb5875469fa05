using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// Keeps each member's favourite workouts locally and mirrors them to the server; SyncState 0
    /// means not yet accepted by the server, 1 means accepted.
    /// </summary>
    public class MemberWorkoutService : ServiceBase<MemberWorkout>
    {
        private MemberWorkoutApi _memberWorkoutApi;
        public MemberWorkoutService()
        {
            _memberWorkoutApi = new MemberWorkoutApi();
        }

        public List<MemberWorkout> GetList(int memberId)
        {
            using (var c = GetSQLiteConnection())
            {
                return c.Query<MemberWorkout>($"select * from MemberWorkout where MemberId = ? and IsFavorite = 1", memberId);
            }
        }
        public MemberWorkout Get(int memberId, int workoutId)
        {
            using (var c = GetSQLiteConnection())
            {
                return c.Query<MemberWorkout>($"select * from MemberWorkout where MemberId = ? and WorkoutId = ?", memberId, workoutId).SingleOrDefault();
            }
        }
        /// <summary>
        /// async void: callers cannot await completion or observe a failed server call; the local
        /// row is already written before the server is asked.
        /// </summary>
        public async void AddAttention(int memberId, int workoutId)
        {
            if (memberId <= 0 || workoutId <= 0)
            {
                return;
            }
            var date = DateTime.Now;
            var info = Get(memberId, workoutId);
            if (info != null)
            {
                info.IsFavorite = true;
                Update(info);
            }
            else
            {
                var newModel = new MemberWorkout
                {
                    IsFavorite = true,
                    MemberId = memberId,
                    WorkoutId = workoutId,
                    VideoPath = null,
                    CreateTime = date
                };
                Add(newModel);
            }
            // Re-reads the row because a newly added model has no other handle here; only a server
            // success flips SyncState to 1, otherwise it stays 0 for Async to push later. The row is
            // gone if the favourite was cancelled while the request was pending.
            if (await _memberWorkoutApi.Add(workoutId, date))
            {
                var model = Get(memberId, workoutId);
                if (model != null)
                {
                    model.SyncState = SyncState.Uploaded;
                    Update(model);
                }
            }
        }
        public async void CancelAttention(int memberId, int workoutId)
        {
            if (memberId <= 0 || workoutId <= 0)
            {
                return;
            }
            var info = Get(memberId, workoutId);
            if (info != null)
            {
                Delete(info);
                // The local row is removed before the server call, so if the cancel fails the
                // favourite is gone locally but may return from the server on the next Async.
                await _memberWorkoutApi.Cancel(workoutId);
            }
        }
        void Delete(MemberWorkout info)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Delete(info);
            }
        }

        /// <summary>
        /// Order matters: unsynced local favourites are pushed first, so the server list fetched
        /// afterwards already contains them. Only synced favourites (SyncState 1) are deleted as
        /// server-missing, so ones whose push failed stay for the next call.
        /// </summary>
        public async Task Async(int memberId)
        {
            // Deferred query: enumerated again at each Any, Select and foreach, re-reading the
            // database each time.
            var unsyncedFavorites = GetList(memberId).Where(m => m.IsFavorite && m.SyncState == SyncState.WaitUpload);
            if (unsyncedFavorites.Any())
            {
                var result = await _memberWorkoutApi.BatchAdd(unsyncedFavorites.Select(m => m.WorkoutId));
                if (result)
                {
                    foreach (var unsyncedFavorite in unsyncedFavorites)
                    {
                        unsyncedFavorite.SyncState = SyncState.Uploaded;
                        Update(unsyncedFavorite);
                    }
                }
            }
            var serverFavorites = await _memberWorkoutApi.AsyncAll();//从服务器拿到所有
            // Re-read after the push so the delete pass sees current rows; an empty server list
            // deletes every synced local favourite.
            var localFavorites = GetList(memberId);

            //删除：如果在网络上没有本地有，则删除
            if (localFavorites.Any())
            {
                foreach (var item in localFavorites)
                {
                    if (item.SyncState == SyncState.Uploaded && serverFavorites.All(l => l.WorkoutId != item.WorkoutId))

                        Delete(item);
                }
            }
            //添加 如果在网络上有，本地没有，则添加
            var remainingFavorites = GetList(memberId);
            // Rows the server returns that are absent locally are stored as already synced.
            foreach (var item in serverFavorites)
            {
                if (remainingFavorites.All(l => l.WorkoutId != item.WorkoutId))
                {
                    item.SyncState = SyncState.Uploaded;
                    Add(item);
                }
            }
        }
    }
}
