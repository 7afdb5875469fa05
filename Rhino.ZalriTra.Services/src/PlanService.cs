/*
 * Manages training plans kept in a local SQLite table and mirrored on a server through PlanApi.
 * The catalogue and member list reads page and filter plans straight from the local database.
 * AddOrUpdate and DeleteAndSync go to the server first and change local rows only after it reports
 * success. Async reconciles the whole local table with the server's list. Every change that
 * replaces or removes a plan passes that plan's id to PlanWeekService and PlanWorkoutService, so
 * the plan's weeks and workouts follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using Newtonsoft.Json;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 训练计划 Service
    /// </summary>
    public class PlanService : ServiceBase<Plan>
    {
        /// <summary>
        /// Remote calls for plans; the two services below keep each plan's week and workout rows in
        /// step with it.
        /// </summary>
        private readonly PlanApi _planApi;

        private readonly PlanWeekService _planWeekService;

        private readonly PlanWorkoutService _planWorkoutService;

        /// <summary>
        /// default constructor
        /// </summary>
        public PlanService()
        {
            this._planApi = new PlanApi();
            this._planWeekService = new PlanWeekService();
            this._planWorkoutService = new PlanWorkoutService();
        }

        /// <summary>
        /// 获取全部
        /// </summary>
        /// <returns></returns>
        public List<Plan> GetAll()
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Returns every row, including soft-deleted and unpublished plans; Async compares
                // the server list against this full set.
                var result = conn.Query<Plan>("select * from Plan");
                return result.ToList();
            }
        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="name"></param>
        /// <param name="types"></param>
        /// <param name="sort"></param>
        /// <param name="sortRule"></param>
        /// <param name="isRecommend"></param>
        /// <returns></returns>
        public PagedList<Plan> GetList(int pageIndex, int pageSize, string name = "", string[] types = null, string sort = "", string sortRule = "", bool? isRecommend = null)
        {
            // Lists the public catalogue: only published, completed, non-deleted plans. One
            // parameterized SQL text serves both the page and the total count, and pageIndex is
            // zero-based.
            using (var conn = base.GetSQLiteConnection())
            {
                var parameters = new List<object>();
                var q = conn.Table<Plan>().Where(d => d.IsPublic && d.State == PlanState.Complete && d.IsDeleted == false);
                var sql = "select * from Plan where IsPublic = 1 and State = 3 and IsDeleted = 0 ";
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // Dropping every "p" lets a search such as "p12" also match plan Ids
                    // containing 12, while the name pattern keeps the text as typed.
                    var idText = name.Replace("p", "");
                    q = q.Where(d => d.Name.ToLower().Contains(name.ToLower()));
                    sql += " and (Name like ? Or Id like ?)";
                    parameters.Add("%" + name + "%");
                    parameters.Add("%" + idText + "%");
                    parameters.Add(name);
                }
                // A selection containing the "不限" entry (Id 0 in GetTypes) means no category
                // filter. Each other name is mapped to its Id, and Single throws if a name is not
                // in GetTypes. The Ids are ints, so the joined SQL text holds only digits and
                // commas: ["FTP提升","赛前强化"] gives "CategoryId in (2,3)".
                if (types != null && types.Any() && !types.Contains("不限"))
                {
                    var typeIds = types.Select(t => GetTypes().Single(t1 => t1.Name == t).Id).ToList();
                    q = q.Where(d => typeIds.Contains(d.CategoryId));
                    sql += " and CategoryId in (" + string.Join(",", typeIds) + ")";
                }
                // Both null and false leave recommended and other plans together.
                if (isRecommend != null && isRecommend.Value)
                {
                    q = q.Where(d => d.IsRecommend == true);
                    sql += " and IsRecommend = 1";
                }
                // Recommended plans always come first; the chosen sort key only orders plans
                // within each group.
                sql += " order by IsRecommend desc";
                // sortRule must be exactly "asc" for ascending; any other value, including empty,
                // sorts descending. An unrecognised sort falls through to newest Updated first.
                if (sort == "热门")
                {
                    q = (sortRule == "asc") ? q.ThenBy(d => d.TrainNumber) : q.ThenByDescending(d => d.TrainNumber);
                    sql += ", TrainNumber " + ((sortRule == "asc") ? " asc" : " desc");
                }
                else if (sort == "周时长")
                {
                    q = (sortRule == "asc") ? q.ThenBy(d => d.WeekTime) : q.ThenByDescending(d => d.WeekTime);
                    sql += ", WeekTime" + ((sortRule == "asc") ? " asc" : " desc");
                }
                else if (sort == "周TSS")
                {
                    q = (sortRule == "asc") ? q.ThenBy(d => d.WeekAverageTss) : q.ThenByDescending(d => d.WeekAverageTss);
                    sql += ", WeekAverageTss" + ((sortRule == "asc") ? " asc" : " desc");
                }
                else
                {
                    // 按照时间排序
                    q = q.ThenByDescending(d => d.Updated);
                    sql += ", Updated desc";
                }

                // LIMIT takes offset then count: pageIndex 2 with pageSize 10 gives LIMIT 20,10,
                // rows 21 to 30.
                var result = conn.Query<Plan>(sql + string.Format(" LIMIT {0},{1}", pageIndex * pageSize, pageSize), parameters.ToArray());
                var pagedList = new PagedList<Plan>();
                pagedList.AddRange(result);
                // The count reuses the same filters and parameters by swapping the select list, so
                // TotalCount covers all matching rows, not just this page.
                pagedList.TotalCount = conn.ExecuteScalar<int>(sql.Replace("select * from", "select count(*) from"), parameters.ToArray());
                return pagedList;
            }
        }

        /// <summary>
        /// 获取本地列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="name"></param>
        /// <param name="isRoom"></param>
        /// <returns></returns>
        public List<Plan> GetList(int memberId, int pageIndex, int pageSize, string name = "", bool isRoom = false)
        {
            // Lists a member's own non-deleted plans, keeping room and non-room plans apart by
            // isRoom, newest Updated first, paged by Skip/Take with a zero-based pageIndex.
            using (var conn = base.GetSQLiteConnection())
            {
                var q = conn.Table<Plan>().Where(d => d.MemberId == memberId && d.IsDeleted == false); ;

                if (!string.IsNullOrWhiteSpace(name))
                {
                    // The search text is compared as given against the upper-cased Name.
                    q = q.Where(d => d.Name.ToUpper().Contains(name));
                }
                q = q.Where(d => d.IsRoom == isRoom);
                return q.OrderByDescending(d => d.Updated).Skip(pageIndex * pageSize).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// Completed, non-deleted room plans of one member, unpaged.
        /// </summary>
        public List<Plan> GetIsRoomList(int memberId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                return conn.Table<Plan>().Where(d => d.IsDeleted == false && d.IsRoom && d.State == PlanState.Complete && d.MemberId == memberId).ToList();
            }
        }

        public List<Plan> GetListByWorkoutId(int workoutId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // The where on w.WorkoutId keeps only plans that contain the workout; a plan
                // appears once per PlanWorkout row linking it to that workout.
                var sql = "select p.* from [Plan] p left join PlanWorkout w on p.id = w.PlanId where w.WorkoutId = ?";
                return conn.Query<Plan>(sql, workoutId);
            }
        }



        /// <summary>
        /// 根据id获取对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Plan GetById(int id)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Returns null when no local row has this id.
                var entity = conn.Query<Plan>("select * from Plan where Id = ? order by SortOrder", id).SingleOrDefault();
                return entity;
            }
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <param name="id"></param>
        /// <param name="updateTime"></param>
        /// <returns></returns>
        public async Task<bool> PublicAsync(int id, DateTime updateTime)
        {
            // Only the server flag is returned; the local row is not changed here.
            var result = await this._planApi.Public(id, updateTime);
            return result.result;
        }

        /// <summary>
        /// 添加或修改plan
        /// </summary>
        /// <param name="model"></param>
        /// <param name="weeks"></param>
        /// <param name="planWorkouts"></param>
        /// <returns></returns>
        public async Task<JsonResult<int>> AddOrUpdate(Plan model, List<PlanWeek> weeks, List<PlanWorkout> planWorkouts)
        {
            // The server is written first; on failure nothing local is touched and the server's
            // errMsg is passed back. On success the server's copy is stored instead of model: its
            // weeks and workouts replace the local ones, then the plan is added or updated
            // depending on whether its id exists locally, and its id is returned.
            var result = await this._planApi.Sync(model, weeks, planWorkouts);
            if (result.result)
            {
                this._planWeekService.Async(result.data.Plan.Id, result.data.Weeks);
                this._planWorkoutService.Async(result.data.Plan.Id, result.data.PlanWorkouts);
                var localItem = this.GetById(result.data.Plan.Id);
                if (localItem == null)
                {
                    Add(result.data.Plan);
                }
                else
                {
                    Update(result.data.Plan);
                }
                return new JsonResult<int> { result = true, data = result.data.Plan.Id };
            }
            return new JsonResult<int> { result = false, errMsg = result.errMsg };
        }

        /// <summary>
        /// sync plan
        /// </summary>
        /// <returns></returns>
        public async Task Async()
        {
            // Reconciles in three steps: mark remote plans that are missing locally or whose
            // Updated differs, delete local plans the server no longer lists, and refresh the
            // rest.
            var plans = await _planApi.GetAll();
            
            var localPlans = this.GetAll();
            var needUpdateList = new List<int>();
            foreach (var item in plans)
            {
                var localItem = localPlans.SingleOrDefault(i => i.Id == item.Id);
                if (localItem == null)
                {
                    needUpdateList.Add(item.Id);
                }
                else if (Math.Abs((localItem.Updated - item.Updated).TotalMilliseconds) >= 1000)
                {
                    // Differences under one second are ignored: local 10:00:00.200 against remote
                    // 10:00:00.900 is 700 ms apart and is not refetched.
                    needUpdateList.Add(item.Id);
                }
            }
            foreach (var item in localPlans)
            {
                var remoteItem = plans.SingleOrDefault(s => s.Id == item.Id);
                if (remoteItem == null)
                {
                    // Child weeks and workouts are removed with the plan, so no rows are left
                    // pointing at a deleted plan.
                    this._planWorkoutService.Delete(item.Id);
                    this._planWeekService.Delete(item.Id);
                    Delete(item);
                }
                else
                {
                    // Plans kept locally still take the server's training count and recommend
                    // flag, even when their content is not refetched.
                    item.TrainNumber = remoteItem.TrainNumber;
                    item.IsRecommend = remoteItem.IsRecommend;
                    Update(item);
                }
            }

            if (needUpdateList.Any())
            {
                // All new or changed plans are fetched in one call. data is read back through its
                // string form into PlanAsyncInfo entries; a failed call or one without data leaves
                // them for the next sync.
                var result = await _planApi.GetPlans(needUpdateList.ToArray());
                if (!result.result || result.data == null)
                {
                    return;
                }
                var resultJsonStr = result.data.ToString();
                var data = JsonConvert.DeserializeObject<List<PlanAsyncInfo>>(resultJsonStr);
                // Plans already present locally were saved by the pass above and are now
                // overwritten with the fetched copy. Each id's weeks and workouts are replaced
                // before the plan row is written. Single throws if the response lacks an id that
                // was requested.
                foreach (var id in needUpdateList)
                {
                    var i = data.Single(i1 => i1.Plan.Id == id);
                    var localItem = localPlans.SingleOrDefault(i1 => i1.Id == id);
                    if (localItem == null)
                    {
                        this._planWeekService.Async(id, i.Weeks);
                        this._planWorkoutService.Async(id, i.Workouts);
                        base.Add(i.Plan);
                    }
                    else
                    {
                        this._planWeekService.Async(id, i.Weeks);
                        this._planWorkoutService.Async(id, i.Workouts);
                        base.Update(i.Plan);
                    }
                }
            }
        }

        /// <summary>
        /// Shape of one entry in the GetPlans response: a plan together with its weeks and
        /// workouts.
        /// </summary>
        private class PlanAsyncInfo
        {
            public Plan Plan { get; set; }

            public List<PlanWeek> Weeks { get; set; }

            public List<PlanWorkout> Workouts { get; set; }
        }

        /// <summary>
        /// 删除计划
        /// </summary>
        /// <param name="info"></param>
        public void Delete(Plan info)
        {
            // Removes only the plan row; Async clears the plan's weeks and workouts before calling
            // it.
            using (var conn = base.GetSQLiteConnection())
            {
                conn.Delete(info);
            }
        }
        /// <summary>
        /// 删除计划
        /// </summary>
        /// <param name="info"></param>
        public async Task<JsonResult> DeleteAndSync(Plan info)
        {
            // The server delete comes first; if it fails, local data stays as is and the failed
            // result is returned.
            var result = await this._planApi.Delete(info.Id);
            if (result.result)
            {
                // A completed plan is only flagged IsDeleted, which keeps it out of the list
                // queries. Any other plan is removed locally together with its weeks and workouts.
                if (info.State == PlanState.Complete)
                {
                    info.IsDeleted = true;
                    base.Update(info);
                }
                else
                {
                    this._planWorkoutService.Delete(info.Id);
                    this._planWeekService.Delete(info.Id);
                    base.Delete(info);
                }
            }
            return result;
        }

        public List<PlanType> GetTypes()
        {
            // A new list is built on each call; GetList maps the selected category names to Ids
            // through it.
            var list = new List<PlanType>
           {
               new PlanType
               {
                    Id = 0,
                    Name = "不限",
                    EnglishName = "No limit"
               },
               new PlanType
               {
                   Id = 1,
                   Name= "健身减脂",
                   EnglishName = "Fitness"
               },
                new PlanType
                {
                    Id = 2,
                    Name= "FTP提升",
                    EnglishName = "FTP Improve"
                },
                new PlanType
                {
                    Id = 3,
                    Name= "赛前强化",
                    EnglishName = "Strengthen"
                },
                new PlanType
                {
                    Id = 4,
                    Name= "专项能力",
                    EnglishName = "Special ability"
                },
                new PlanType
                {
                    Id = 5,
                    Name= "综合训练",
                    EnglishName = "Other"
                }
           };
           return list;
        }

        /// <summary>
        /// A plan category as listed by GetTypes; GetList compares its Id with Plan.CategoryId.
        /// </summary>
        public class PlanType
        {
            /// <summary>
            /// Id
            /// </summary>
            /// <value></value>
            public int Id {get;set;}
            /// <summary>
            /// Name
            /// </summary>
            /// <value></value>
            public string Name { get; set; }

            /// <summary>
            /// 英文名称
            /// </summary>
            /// <value></value>
            public string EnglishName { get; set; }
        }
    }
}
