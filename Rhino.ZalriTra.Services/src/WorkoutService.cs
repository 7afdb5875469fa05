/*
 * Reads workout rows from the local SQLite database, applies search, filter, sort and paging, and
 * maps each row into a TrainingPlanData display model with a duration string, a favourite flag and
 * a calorie estimate. The per-user favourite flag comes from MemberWorkoutService; its list is
 * loaded once per call and matched against each row. GetNeedSync and AddOrUpdate reconcile the
 * local table with WorkoutApi. Remote items are compared by Id and Updated time, local rows gone
 * from the server are deleted, and stored rows get their Data decrypted into DataTxt. Draw renders
 * a workout's target power profile as a PNG in the same data directory whose cached thumbnails
 * AddOrUpdate deletes on update.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Helper;
using SQLite;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// Gets GetSQLiteConnection, Add and Update from ServiceBase&lt;Workout&gt;; every query below
    /// opens its connection through that base.
    /// </summary>
    public class WorkoutService : ServiceBase<Workout>
    {
        /// <summary>
        /// Source of the current user's MemberWorkout rows; each list method that sets IsFavorite
        /// calls its GetList once and matches rows by WorkoutId.
        /// </summary>
        private readonly MemberWorkoutService _memberWorkoutService;
        /// <summary>
        /// Remote counterpart used by the sync, add and fetch methods; the local table changes only
        /// after its calls return.
        /// </summary>
        private readonly WorkoutApi _workoutApi;

        /// <summary>
        /// Each WorkoutService instance creates its own helpers; the static Types list is the only
        /// state shared between instances.
        /// </summary>
        public WorkoutService()
        {
            _memberWorkoutService = new MemberWorkoutService();
            _workoutApi = new WorkoutApi();
        }

        /// <summary>
        /// Builds one SQL string plus a parameter list and runs it twice: once with LIMIT for the
        /// page, and once as count(*) for TotalCount. Every optional filter is ANDed onto IsActive
        /// = 1, and the options chosen within one filter are ORed together. Array filters are
        /// skipped when null, empty or containing 不限. Option strings not listed in a switch add no
        /// condition.
        /// </summary>
        public PagedList<TrainingPlanData> GetAllTrainingPlanDataAndGZ(t_user currentUser, int pageIndex, int pageSize, string name = "", string sort = "", string sortRule = "", string[] times = null, string[] targets = null, string[] tss = null, string[] ifs = null, string[] intervals = null, bool? isFavorite = null, bool? isRecommend = null, bool? hasVideo = null,
            bool? isCreated = null)
        {
            var parameters = new List<object>();
            var result = new PagedList<TrainingPlanData>();
            var db = GetSQLiteConnection();
            // The trailing space lets each later clause be appended directly.
            var sql = @"select * from Workout where Workout.IsActive = 1 ";
            if (!string.IsNullOrWhiteSpace(name))
            {
                // Both Name and Id are matched as substrings of the search text.
                sql += " and (Name like ? Or Id like ?)";
                parameters.Add("%" + name + "%");
                parameters.Add("%" + name + "%");
                parameters.Add(name);
            }

            // When isFavorite has any value, rows are limited to workout ids that have a
            // MemberWorkout row for the current user.
            if (isFavorite != null)
            {
                sql += $" and Id in (select WorkoutId from MemberWorkout where MemberId = {currentUser.Id})";
            }

            if (isRecommend != null && isRecommend.Value)
            {
                sql += $" and IsRecommend = 1";
            }

            if (hasVideo != null && hasVideo.Value)
            {
                sql += $" and VideoPreviewLink != ''";
            }

            // The created view shows the user's own workouts whatever their IsPublic value; every
            // other view shows only public ones.
            if (isCreated != null && isCreated.Value)
            {
                sql += $" and MemberId = {currentUser.Id}";
            }
            else
            {
                sql += $" and IsPublic = 1"; //查看公开的
            }


            #region 时长

            // TotalTicks is treated as seconds, as the TimeSpan mapping below also does, so "≤30"
            // means at most 1800 s. Adjacent bands share their edge: 2700 s matches both 30-45 and
            // 45-60, and the OR join makes that harmless.
            if (times != null && times.Any() && !times.Contains("不限"))
            {
                var sqlTime = "";
                foreach (var item in times)
                {
                    switch (item)
                    {
                        case "≤30":
                            sqlTime += "TotalTicks <= 1800 Or ";
                            break;
                        case "30-45":
                            sqlTime += $"(TotalTicks >= 1800 And TotalTicks <= {45 * 60}) Or ";
                            break;
                        case "45-60":
                            sqlTime += $"(TotalTicks >= {45 * 60} And TotalTicks <= {60 * 60}) Or ";
                            break;
                        case "60-90":
                            sqlTime += $"(TotalTicks >= {3600} AND TotalTicks <= {5400}) Or ";
                            break;
                        case "90-120":
                            sqlTime += $"(TotalTicks >= {5400} AND TotalTicks <= {7200}) OR ";
                            break;
                        case "120-180":
                            sqlTime += $"(TotalTicks >=  {7200} AND TotalTicks <= {10800}) OR ";
                            break;
                        case "≥180":
                            sqlTime += $"(TotalTicks >= {10800}) OR ";
                            break;
                    }
                }

                // Each chosen band adds a condition followed by an OR connector. The combined text
                // goes through RemoveLast with "or " before it is wrapped as AND ( ... ).
                sql += " AND (" + sqlTime.RemoveLast("or ") + ")";
            }

            #endregion

            #region 训练目标

            // Each target is a set of duration bands, each with its own IntensityFactor range, and
            // the range steps down as duration grows. Example: a 5400 s workout at IF 0.92 falls
            // in the second band of 挑战自我 (3600–7200 s, IF ≥ 0.9). At IF 0.87 the same workout
            // would match 提高能力 (0.8–0.9) instead.
            if (targets != null && targets.Any() && !targets.Contains("不限"))
            {
                var targetSql = "";
                foreach (var target in targets)
                {
                    switch (target)
                    {
                        case "挑战自我":
                            targetSql += $@"((TotalTicks <= {3600} And IntensityFactor >= 0.95) Or 
                                (TotalTicks >= {3600 * 1} and TotalTicks <= {3600 * 2} and IntensityFactor >= 0.9) Or
                                (TotalTicks >= {3600 * 2} and TotalTicks <= {3600 * 3} And IntensityFactor >= 0.85) or
                                (TotalTicks >= {3600 * 3} And IntensityFactor >= 0.8)) or ";
                            break;
                        case "提高能力":
                            targetSql += $@"((TotalTicks <= {3600} and IntensityFactor >=0.85 and IntensityFactor <= 0.95) Or
                                (TotalTicks >={3600 * 1} and TotalTicks <= {3600 * 2} and IntensityFactor >= 0.8 and IntensityFactor <= 0.9) or
                                (TotalTicks >= {3600 * 2} and TotalTicks <= {3600 * 3} and IntensityFactor >= 0.75 and IntensityFactor <= 0.85) or
                                (TotalTicks >= {3600 * 3} and IntensityFactor >= 0.7 and IntensityFactor <= 0.8)) or ";
                            break;
                        case "保持体能":
                            targetSql += $@"((TotalTicks <= {3600} and IntensityFactor >= 0.75 and IntensityFactor <= 0.85) or 
                                (TotalTicks >= {3600 * 1} and TotalTicks <= {3600 * 2} and IntensityFactor >= 0.7 and IntensityFactor <= 0.8) or
                                (TotalTicks >= {3600 * 2} and TotalTicks <= {3600 * 3} and IntensityFactor >= 0.65 and IntensityFactor <= 0.75) or
                                (TotalTicks >= {3600 * 3} and IntensityFactor >= 0.6 and IntensityFactor <= 0.7)) or ";
                            break;
                        case "健身减脂":
                            targetSql += $@"((TotalTicks <= {3600} and IntensityFactor >= 0.65 and IntensityFactor <= 0.75) or
                                (TotalTicks >= {3600 * 1} and TotalTicks <= {3600 * 2} and IntensityFactor >=0.6 and IntensityFactor <= 0.7) or
                                (TotalTicks >= {3600 * 2} and TotalTicks <= {3600 * 3} and IntensityFactor >= 0.55 and IntensityFactor <= 0.65) or
                                (TotalTicks >= {3600 * 3} and IntensityFactor >= 0.5 and IntensityFactor <= 0.6)) or ";
                            break;
                        case "补偿恢复":
                            targetSql += $@"((TotalTicks <= {3600} AND IntensityFactor <=0.65) OR
                                (TotalTicks >= {3600 * 1} AND TotalTicks <= {3600 * 2} AND IntensityFactor <= 0.6) or
                                (TotalTicks >= {3600 * 2} AND TotalTicks <= {3600 * 3} AND IntensityFactor <= 0.55) or
                                (TotalTicks >= {3600 * 3} AND IntensityFactor <= 0.5)) or ";
                            break;
                    }
                }

                sql += " AND (" + targetSql.RemoveLast("or ") + ")";
            }

            #endregion

            #region TSS

            // Tss bands are inclusive at both ends, so a value of exactly 130 matches both 高 and
            // 中.
            if (tss != null && tss.Any() && !tss.Contains("不限"))
            {
                var tssSql = "";
                foreach (var item in tss)
                {
                    switch (item)
                    {
                        case "很高（≥180）":
                            tssSql += "(Tss >= 180) Or ";
                            break;
                        case "高（130-180）":
                            tssSql += "(Tss >= 130 And Tss <= 180) Or ";
                            break;
                        case "中（80-130）":
                            tssSql += "(Tss >=80 and Tss <= 130) Or ";
                            break;
                        case "低（30-80）":
                            tssSql += "(Tss >= 30 and Tss <= 80) Or ";
                            break;
                        case "很低（≤30）":
                            tssSql += "(Tss<=30) Or ";
                            break;
                    }
                }

                sql += " AND (" + tssSql.RemoveLast("or ") + ")";
            }

            #endregion

            #region 强度因子

            // Same pattern applied to IntensityFactor; exactly 0.8 matches both the 高 and 中
            // ranges.
            if (ifs != null && ifs.Any() && !ifs.Contains("不限"))
            {
                string ifSql = "";
                foreach (var item in ifs)
                {
                    switch (item)
                    {
                        case "很高（≥0.9）":
                            ifSql += "(IntensityFactor >= 0.9) Or ";
                            break;
                        case "高（0.8-0.9）":
                            ifSql += "(IntensityFactor >= 0.8 And IntensityFactor <= 0.9) Or ";
                            break;
                        case "中（0.7-0.8）":
                            ifSql += "(IntensityFactor >= 0.7 And IntensityFactor <= 0.8) Or ";
                            break;
                        case "低（0.6-0.7）":
                            ifSql += "(IntensityFactor >= 0.6 And IntensityFactor <= 0.7) or ";
                            break;
                        case "很低（≤0.6）":
                            ifSql += "(IntensityFactor <= 0.6) Or ";
                            break;
                    }
                }

                sql += " And (" + ifSql.RemoveLast("or ") + ")";
            }

            #endregion

            #region 课程类型

            // Interval names are turned into WorkoutType ids through the static Types list,
            // matched on the Chinese Name. Single throws InvalidOperationException when a name
            // matches no type, so callers must pass names taken from GetTypes.
            if (intervals != null && intervals.Any() && !intervals.Contains("不限"))
            {
                var types = GetTypes();
                var ids = new List<int>();
                foreach (var item in intervals)
                {
                    ids.Add(types.Single(t => t.Name == item).Id);
                }

                // The ids are ints joined straight into the IN list. Example: 二区有氧 and 四区阈值 give
                // "Type in (2,4)".
                sql += " AND (Type in (" + string.Join(",", ids) + "))";
            }

            #endregion

            var orderSql = "";

            // Both "" and 新课优先 sort by Updated, so a default call lists the newest first. Any
            // other unlisted sort value leaves orderSql empty, and no ORDER BY is added.
            switch (sort) //优先排序
            {
                case "热门": orderSql = "TrainNumber"; break;
                case "时长": orderSql = "TotalTicks"; break;
                case "新课优先": case "": orderSql = "Updated"; break;
                case "TSS": orderSql = "Tss"; break;

            }

            if (!string.IsNullOrWhiteSpace(orderSql))
            {
                // Recommended rows always come first. sortRule affects only the secondary key, and
                // any value except "asc" sorts descending.
                sql += " order by IsRecommend desc, " + orderSql + " " + (sortRule == "asc" ? "asc" : "desc");
            }

            // Loaded once, so the per-row favourite check is an in-memory scan rather than a query
            // per workout.
            var memberWorkouts = _memberWorkoutService.GetList(currentUser.Id);

            // pageIndex is zero-based. Example: pageIndex 2 with pageSize 20 gives LIMIT 40,20,
            // which returns rows 41–60.
            var workouts = db.Query<Workout>(sql + $" LIMIT {pageIndex * pageSize},{pageSize}", parameters.ToArray());

            // The count reuses the same WHERE clause and parameters by swapping only the select
            // list. The ORDER BY is kept but does not change the count.
            result.TotalCount = db.ExecuteScalar<int>(sql.Replace("select * from", "select count(*) from"), parameters.ToArray());

            foreach (var w in workouts)
            {
                var model = new TrainingPlanData();
                model.id = w.Id;
                model.name = w.Name;
                model.TSS = w.Tss;
                model.IF = w.IntensityFactor;
                model.FTP = w.AverageFtpPercent;
                model.FileLocal = w.FileLocal;
                model.ThumbnailLocal = w.ThumbnailLocal;
                model.TotalTicks = w.TotalTicks;
                model.Description = w.Description;
                model.Goals = w.Goals;

                // Example: TotalTicks 5400 becomes "01:30:00".
                var ts = new TimeSpan(0, 0, model.TotalTicks);
                var t = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                model.Duration = t;
                model.ShortDesc = w.ShortDesc;
                model.MemberName = w.MemberName;
                // Set to 1 when the user has a MemberWorkout row for this workout with IsFavorite
                // set, otherwise 0.
                model.IsFavorite = memberWorkouts.Any(d => d.WorkoutId == w.Id && d.IsFavorite) ? 1 : 0;
                // Worked example: AverageFtpPercent 70, user FTP 250 and TotalTicks 3600 give
                // 70*250*0.01 = 175, ×3600 = 630000, ×0.005 = 3150, ÷4.184 ≈ 752.9, rounded to
                // 753. Math.Round rounds an exact .5 to the even neighbour.
                model.Kcal = Math.Round(w.AverageFtpPercent * currentUser.FTP * 0.01 * w.TotalTicks * 0.005 / 4.184);
                model.TrainNumber = w.TrainNumber;
                model.IsRecommend = w.IsRecommend;
                // VideoStartPlayTime is filled from VideoPublisherId.
                model.VideoStartPlayTime = w.VideoPublisherId;
                model.VideoPreviewLink = w.VideoPreviewLink;

                result.Add(model);
            }

            return result;
        }

        /// <summary>
        /// Lighter listing for plan editing. It applies only the name filter, with no IsPublic,
        /// favourite, duration or other filters, and orders by IsRecommend alone. Paging, the count
        /// query and the row mapping match GetAllTrainingPlanDataAndGZ.
        /// </summary>
        public PagedList<TrainingPlanData> GetListForEditPlan(t_user currentUser, int pageIndex, int pageSize, string name = "")
        {
            var parameters = new List<object>();

            var result = new PagedList<TrainingPlanData>();

            var db = GetSQLiteConnection();

            var sql = @"select * from Workout where Workout.IsActive = 1 ";
            if (!string.IsNullOrWhiteSpace(name))
            {
                sql += " and (Name like ? Or Id like ?)";
                parameters.Add("%" + name + "%");
                parameters.Add("%" + name + "%");
                parameters.Add(name);
            }

            // Rows with equal IsRecommend have no further sort key, so their order is whatever
            // SQLite returns.
            sql += " order by IsRecommend desc";

            var memberWorkouts = _memberWorkoutService.GetList(currentUser.Id);

            var workouts = db.Query<Workout>(sql + $" LIMIT {pageIndex * pageSize},{pageSize}", parameters.ToArray());

            result.TotalCount = db.ExecuteScalar<int>(sql.Replace("select * from", "select count(*) from"), parameters.ToArray());

            foreach (var w in workouts)
            {
                var model = new TrainingPlanData();
                model.id = w.Id;
                model.name = w.Name;
                model.TSS = w.Tss;
                model.IF = w.IntensityFactor;
                model.FTP = w.AverageFtpPercent;
                model.FileLocal = w.FileLocal;
                model.ThumbnailLocal = w.ThumbnailLocal;
                model.TotalTicks = w.TotalTicks;
                model.Description = w.Description;
                model.Goals = w.Goals;

                var ts = new TimeSpan(0, 0, model.TotalTicks);
                var t = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                model.Duration = t;
                model.ShortDesc = w.ShortDesc;
                model.MemberName = w.MemberName;
                model.IsFavorite = memberWorkouts.Any(d => d.WorkoutId == w.Id && d.IsFavorite) ? 1 : 0;
                model.Kcal = Math.Round(w.AverageFtpPercent * currentUser.FTP * 0.01 * w.TotalTicks * 0.005 / 4.184);
                model.TrainNumber = w.TrainNumber;
                model.IsRecommend = w.IsRecommend;
                model.VideoStartPlayTime = w.VideoPublisherId;
                model.VideoPreviewLink = w.VideoPreviewLink;

                result.Add(model);
            }
            return result;
        }

        /// <summary>
        /// Adds the FtpPercent of every course data entry from the reader and divides the sum by
        /// reader.TotalTicks.
        /// </summary>
        private float CalculateAverageFtpPercent(WorkoutFileReader reader)
        {
            var totalFtpPercent = reader.GetCourseDataList().Sum(c => c.FtpPercent);
            var ftp = totalFtpPercent / reader.TotalTicks;
            return ftp;
        }

        /// <summary>
        /// Looks up a workout by Id whatever its IsActive or IsPublic value, and returns null when
        /// no row exists. IsFavorite, Kcal and MemberName stay at their defaults because no user is
        /// supplied.
        /// </summary>
        public TrainingPlanData GetTrainingPlanDataDetail(int id)
        {
            var db = GetSQLiteConnection();
            // SingleOrDefault throws if more than one row shares the Id.
            var workout = db.Query<Workout>("select * from workout where Id= ?", id).SingleOrDefault();
            if (workout != null)
            {
                var model = new TrainingPlanData();
                model.id = workout.Id;
                model.name = workout.Name;
                model.TSS = workout.Tss;
                model.IF = workout.IntensityFactor;
                model.FTP = workout.AverageFtpPercent;
                model.FileLocal = workout.FileLocal;
                model.Description = workout.Description;
                model.Goals = workout.Goals;
                model.ThumbnailLocal = workout.ThumbnailLocal;
                model.TotalTicks = workout.TotalTicks;

                var ts = new TimeSpan(0, 0, model.TotalTicks);
                var t = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                model.Duration = t;
                model.ShortDesc = workout.ShortDesc;
                model.VideoStartPlayTime = workout.VideoPublisherId;
                model.VideoPreviewLink = workout.VideoPreviewLink;
                return model;
            }
            return null;
        }

        /// <summary>
        /// Returns every row, including inactive and soft-deleted ones; GetNeedSync uses this as
        /// the local side of its comparison.
        /// </summary>
        public List<Workout> GetAll()
        {
            var db = GetSQLiteConnection();
            var workouts = db.Query<Workout>("select * from workout");
            return workouts.ToList();
        }

        /// <summary>
        /// AddOrUpdate relies on a null result here to choose between Add and Update.
        /// </summary>
        public Workout GetById(int id)
        {
            var db = GetSQLiteConnection();
            var workout = db.Query<Workout>("select * from workout where id= ?", id).SingleOrDefault();
            return workout;
        }

        /// <summary>
        /// Room workouts and ordinary ones are separated by IsRoom; soft-deleted rows are excluded,
        /// and the highest ids come first.
        /// </summary>
        public List<Workout> GetListByMemberId(int memberId, bool isRoom = false)
        {
            var db = GetSQLiteConnection();
            var sql = "select * from workout where MemberId= ? and IsRoom = ? and IsDeleted = 0 ORDER BY id DESC";
            var workouts = db.Query<Workout>(sql, memberId, isRoom);
            return workouts.ToList();
        }

        /// <summary>
        /// Rows come back in database order, not in the order of workoutIds, and ids with no row
        /// are simply absent. IsFavorite, Kcal, MemberName and ShortDesc are not filled.
        /// </summary>
        public List<TrainingPlanData> GetTrainingPlanDataS(string[] workoutIds)
        {
            var result = new List<TrainingPlanData>();
            var db = GetSQLiteConnection();
            // One ? placeholder per id keeps the ids bound as parameters. Example: ["5","9"] gives
            // "Id in (?,?)".
            var sql = $"select * from workout where Id in ({string.Join(",", workoutIds.Select(x => "?"))});";
            var workouts = db.Query<Workout>(sql, workoutIds.Cast<object>().ToArray());
            foreach (var workout in workouts)
            {
                var model = new TrainingPlanData();
                model.id = workout.Id;
                model.name = workout.Name;
                model.TSS = workout.Tss;
                model.IF = workout.IntensityFactor;
                model.FTP = workout.AverageFtpPercent;
                model.FileLocal = workout.FileLocal;
                model.Description = workout.Description;
                model.Goals = workout.Goals;
                model.ThumbnailLocal = workout.ThumbnailLocal;
                model.TotalTicks = workout.TotalTicks;

                var ts = new TimeSpan(0, 0, model.TotalTicks);
                var t = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                model.Duration = t.ToString();
                model.VideoStartPlayTime = workout.VideoPublisherId;
                model.VideoPreviewLink = workout.VideoPreviewLink;
                result.Add(model);
            }
            return result;
        }

        /// <summary>
        /// Lists the user's favourites, most recently favourited first, with MemberWorkout.Id
        /// breaking ties in CreateTime. There is no IsActive filter, so unpublished favourites
        /// appear too. IsFavorite is set to 1 without a lookup because the WHERE clause already
        /// requires IsFavorite = 1.
        /// </summary>
        public List<TrainingPlanData> GetAttentionPlan(t_user currentUser)
        {
            var result = new List<TrainingPlanData>();
            var db = GetSQLiteConnection();
            var sql = $@"select Workout.* from MemberWorkout left join  Workout on Workout.Id=MemberWorkout.WorkoutId where MemberWorkout.MemberId={currentUser.Id} and MemberWorkout.IsFavorite = 1 ORDER BY MemberWorkout.CreateTime DESC, MemberWorkout.Id DESC";
            var workouts = db.Query<Workout>(sql);
            foreach (var workout in workouts)
            {
                var model = new TrainingPlanData();
                model.id = workout.Id;
                model.name = workout.Name;
                model.TSS = workout.Tss;
                model.IF = workout.IntensityFactor;
                model.FTP = workout.AverageFtpPercent;
                model.FileLocal = workout.FileLocal;
                model.ThumbnailLocal = workout.ThumbnailLocal;
                model.TotalTicks = workout.TotalTicks;
                model.Description = workout.Description;
                model.Goals = workout.Goals;

                var ts = new TimeSpan(0, 0, model.TotalTicks);
                var t = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                model.Duration = t;
                model.IsFavorite = 1;
                model.MemberName = workout.MemberName;
                model.ShortDesc = workout.ShortDesc;
                model.Kcal = Math.Round(workout.AverageFtpPercent * currentUser.FTP * 0.01 * workout.TotalTicks * 0.005 / 4.184);
                model.VideoStartPlayTime = workout.VideoPublisherId;
                model.VideoPreviewLink = workout.VideoPreviewLink;
                result.Add(model);
            }
            return result;
        }

        /// <summary>
        /// memberId chooses whose room workouts are listed, while currentUser supplies the
        /// favourites and the FTP used for Kcal. Only active, non-deleted room workouts are
        /// returned.
        /// </summary>
        public List<TrainingPlanData> GetIsRoomList(int memberId, t_user currentUser)
        {
            using (var db = GetSQLiteConnection())
            {
                // sqlite-net turns this predicate into SQL, and ToList runs it while the using
                // block still holds the connection open.
                var workouts = db.Table<Workout>().Where(d => d.IsDeleted == false && d.IsRoom == true && d.IsActive == 1 && d.MemberId == memberId).ToList();
                var memberWorkouts = _memberWorkoutService.GetList(currentUser.Id);
                var result = new List<TrainingPlanData>();
                foreach (var workout in workouts)
                {
                    var model = new TrainingPlanData();
                    model.id = workout.Id;
                    model.name = workout.Name;
                    model.TSS = workout.Tss;
                    model.IF = workout.IntensityFactor;
                    model.FTP = workout.AverageFtpPercent;
                    model.FileLocal = workout.FileLocal;
                    model.ThumbnailLocal = workout.ThumbnailLocal;
                    model.TotalTicks = workout.TotalTicks;
                    model.Description = workout.Description;
                    model.Goals = workout.Goals;

                    var ts = new TimeSpan(0, 0, model.TotalTicks);
                    var t = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                    model.Duration = t;
                    model.IsFavorite = memberWorkouts.Any(d => d.WorkoutId == workout.Id && d.IsFavorite) ? 1 : 0;
                    model.MemberName = workout.MemberName;
                    model.ShortDesc = workout.ShortDesc;
                    model.Kcal = Math.Round(workout.AverageFtpPercent * currentUser.FTP * 0.01 * workout.TotalTicks * 0.005 / 4.184);
                    model.VideoStartPlayTime = workout.VideoPublisherId;
                    model.VideoPreviewLink = workout.VideoPreviewLink;
                    result.Add(model);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes the row matching info's primary key; GetNeedSync calls it for rows that no
        /// longer exist on the server.
        /// </summary>
        public void Delete(Workout info)
        {
            var db = GetSQLiteConnection();
            db.Delete(info);
        }

        /// <summary>
        /// Reconciles the local table with the server and returns the ids of workouts that are new
        /// or changed remotely. It fetches both lists and collects those ids, then deletes local
        /// rows missing remotely and copies TrainNumber. Finally it asks the API for the full
        /// records of the collected ids.
        /// </summary>
        public async Task<List<int>> GetNeedSync()
        {
            var remoteResult = await _workoutApi.GetAll();

            var localResult = GetAll();

            List<int> needUpdateList = new List<int>();
            foreach (var item in remoteResult)
            {
                var localItem = localResult.SingleOrDefault(i => i.Id == item.Id);

                if (localItem == null)
                {
                    needUpdateList.Add(item.Id);
                    continue;
                }

                // Updated times less than one second apart count as equal: 800 ms apart is
                // skipped, 1200 ms apart is queued.
                if (Math.Abs((localItem.Updated - item.Updated).TotalMilliseconds) < 1000) continue;

                needUpdateList.Add(item.Id);
            }

            //删除远程已经没有了的
            foreach (var item in localResult.ToList())
            {
                // The loop runs over a ToList copy of localResult, so removing items from
                // localResult inside it does not break the enumeration.
                var remoteItem = remoteResult.SingleOrDefault(s => s.Id == item.Id);
                if (remoteItem == null)
                {
                    localResult.Remove(item);
                    Delete(item);
                }
                else
                {
                    // TrainNumber is refreshed for every surviving row, independent of the Updated
                    // comparison above.
                    if (item.TrainNumber != remoteItem.TrainNumber)
                    {
                        item.TrainNumber = remoteItem.TrainNumber;
                        Update(item);
                    }
                }
            }

            if (needUpdateList.Any())
            {
                // Requests full records for the collected ids; the method returns the id list, not
                // those records.
                await _workoutApi.GetWorkouts(needUpdateList.ToArray());
                var step = 0;
                foreach (var item in needUpdateList)
                {
                    step++;
                }

                Console.WriteLine($"同步课程结束");
            }

            return needUpdateList;
        }

        /// <summary>
        /// Inserts or updates a workout by Id. Before either save, a null ShortDesc or MemberName
        /// becomes "", and non-empty encrypted Data is decrypted into DataTxt, so both branches
        /// store the same shape.
        /// </summary>
        public void AddOrUpdate(Workout item)
        {
            var local = GetById(item.Id);

            if (local == null)
            {
                item.ShortDesc = item.ShortDesc ?? "";
                item.MemberName = item.MemberName ?? "";

                if (item.Data != null && item.Data.Any())
                {
                    var txt = WorkoutEncryptService.Decrypt(item.Data);

                    item.DataTxt = txt;
                }

                Add(item);
            }
            else
            {
                item.ShortDesc = item.ShortDesc ?? "";
                item.MemberName = item.MemberName ?? "";
                if (item.Data != null && item.Data.Any())
                {
                    var txt = WorkoutEncryptService.Decrypt(item.Data);

                    item.DataTxt = txt;
                }
                Update(item);

                //同时删除图片的缓存
                try
                {
                    // ThumbnailLocal is split on ':' and the second piece is taken as a file name
                    // under the DataFile directory, where Draw writes {id}.png. Any failure, such
                    // as a null ThumbnailLocal, no colon or an IO error, is swallowed so the
                    // update still completes.
                    var arr = item.ThumbnailLocal.Split(':');

                    File.Delete($@"{FileHelper.GetDataDire("DataFile")}/{arr[1]}");
                }
                catch
                {

                }

            }
        }

        public async Task<List<Workout>> GetRemoteWorkouts(int[] ids)
        {
            return await _workoutApi.GetWorkouts(ids);
        }

        /// <summary>
        /// The server comes first: the local insert happens only when the API reports success, and
        /// it uses the server-assigned Id. The result is returned either way, so the caller can
        /// detect a failure.
        /// </summary>
        public async Task<JsonResult<Workout>> AddAndSync(Workout workout)
        {
            //先更新最新的远程数据
            var result = await _workoutApi.Add(workout);
            if (result.result)
            {
                workout.Id = result.data.Id;
                Add(workout);
            }

            return result;
        }

        /// <summary>
        /// Because this method is async void, callers get control back at the first await and
        /// cannot await or observe the outcome.
        /// </summary>
        public async void Sync(Workout workout)
        {
            var result = await _workoutApi.Sync(workout);
        }


        /// <summary>
        /// Renders the target power profile of workout id as a 390x260 PNG saved to
        /// DataFile/{id}.png. It draws a black background, a white line at half height and one blue
        /// vertical bar per second of the workout.
        /// </summary>
        public void Draw(int id)
        {
            int height = 260;
            int width = 390;
            using (var bmp = new Bitmap(width, height))
            {
                using (Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    // The scale followed by the translate flips the y axis. A point (x, y) lands
                    // at (x, 260 - y), so y = 0 is the bottom edge and bars grow upward.
                    g.ScaleTransform(1, -1);
                    g.TranslateTransform(0, -height);
                    g.Clear(Color.Black);
                    // With yscale at 260/200 = 1.3, this midline at 130 px marks 100 % of the
                    // target.
                    g.DrawLine(Pens.White, new Point(0, height / 2), new Point(width, height / 2));

                    WorkoutFileReader workout = new WorkoutFileReader(id);

                    // Example: TotalTicks 3900 gives xscale 0.1, so ten consecutive seconds share
                    // one pixel column and each redraws it.
                    double xscale = (double)width / workout.TotalTicks;
                    double yscale = (double)height / 200;
                    for (int t = 0; t <= workout.TotalTicks; t++)
                    {
                        // Only the first element of the returned array sets the bar height; 200 %
                        // fills the full height.
                        double[] target = workout.TargetPowerPercent(t);
                        int tx = (int)Math.Floor(t * xscale);
                        int ty = (int)Math.Floor(target[0] * yscale);
                        using (var pen = new Pen(ColorTranslator.FromHtml("#5097ff"), 0.1f))
                        {
                            g.DrawLine(pen, new Point(tx, 0), new Point(tx, ty));
                        }
                    }
                    string newFileName = Path.Combine(FileHelper.GetDataDire("DataFile"), $"{id}.png");
                    bmp.Save(newFileName, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Shared static list of the eight training zone types, with ids 1 to 8; the intervals
        /// filter matches on Name, not EnglishName.
        /// </summary>
        private static List<WorkoutType> Types = new List<WorkoutType>()
        {
            new WorkoutType()
            {
                Id = 1, Name = "一区恢复", EnglishName = "Zone 1"
            },
            new WorkoutType()
            {
                Id = 2, Name = "二区有氧", EnglishName = "Zone 2"
            },
            new WorkoutType()
            {
                Id = 3, Name = "三区节奏", EnglishName = "Zone 3"
            },
            new WorkoutType()
            {
                Id = 4, Name = "四区阈值", EnglishName = "Zone 4"
            },
            new WorkoutType()
            {
                Id = 5, Name = "五区摄氧", EnglishName = "Zone 5"
            },
            new WorkoutType()
            {
                Id = 6, Name = "六区无氧", EnglishName = "Zone 6"
            },
            new WorkoutType()
            {
                Id = 7, Name = "七区冲刺", EnglishName = "Zone 7"
            },
            new WorkoutType()
            {
                Id = 8, Name = "综合训练", EnglishName = "Other"
            },
        };

        /// <summary>
        /// The label depends on IsActive alone, where 1 means published. A Language of "en" selects
        /// the English strings, and any other value selects the Chinese ones.
        /// </summary>
        public string GetStateStr(Workout workout)
        {
            if (PubCommData.Language == "en")
            {
                if (workout.IsActive != 1)
                {
                    return "Unpublished";
                }
                return "Published";
            }
            else
            {
                if (workout.IsActive != 1)
                {
                    return "未发布";
                }
                return "已发布";
            }
        }

        /// <summary>
        /// Returns the static list itself, so a caller that changes it also changes the lookups
        /// used by later interval filters.
        /// </summary>
        public List<WorkoutType> GetTypes()
        {
            return Types;
        }
    }
}
