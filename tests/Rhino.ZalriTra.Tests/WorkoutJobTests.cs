/*
 * Exercises the workout library features against the shared cloud server. These cover listing with
 * sort, search and filter selections, thumbnails, favourites, and custom workouts that are saved,
 * synced, published and deleted, then read back on a new database. List sends the browse query.
 * Save repeats the edit screen's save steps and waits for the server copy. OtherComputer logs the
 * same member in on an empty database. Built creates a view model without its constructor by
 * setting its private fields. UiThread controls when async continuations run, and FailingLoad
 * makes one database open fail.
 */
using Prism.Events;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Models;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// The workout jobs (WO-1..WO-10) from the first call below their screens: the view models
    /// hold WPF types, so the services are called with what their handlers pass.
    /// </summary>
    [Collection("cloud")]
    public class WorkoutJobTests
    {
        /// <summary>
        /// The empty selection used for every filter group left unset.
        /// </summary>
        static readonly string[] None = new string[0];
        readonly CloudServerFixture cloud;
        readonly WorkoutService workouts = new WorkoutService();

        public WorkoutJobTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
        }

        /// <summary>
        /// The list query AllWorkoutsViewModel.Load sends with an untouched filter panel, the
        /// panel's selections given here instead.
        /// </summary>
        PagedList<TrainingPlanData> List(t_user user, string search = "", string sort = "热门", string sortRule = "desc", string[] times = null,
            string[] targets = null, string[] tss = null, string[] ifs = null, string[] intervals = null, bool isRecommend = false, bool? isFavorite = null, bool? isCreated = null)
        {
            // Asks for page 0 with 20 rows; unset groups are sent as empty arrays rather than
            // null.
            return workouts.GetAllTrainingPlanDataAndGZ(user, 0, 20, search, sort, sortRule, times ?? None, targets ?? None, tss ?? None, ifs ?? None,
                intervals ?? None, isFavorite, isRecommend, false, isCreated);
        }

        /// <summary>
        /// The workout as the server holds it once an unawaited Sync has arrived.
        /// </summary>
        Workout Remote(int id, Func<Workout, bool> arrived)
        {
            // Polls up to 51 times, 100 ms apart. && binds tighter than ||, so the loop returns
            // once the server copy satisfies arrived or on the last try, and then returns whatever
            // was read, which may still be null or unchanged.
            for (var i = 0; ; i++)
            {
                var remote = workouts.GetRemoteWorkouts(new[] { id }).Result.SingleOrDefault();
                if (remote != null && arrived(remote) || i == 50) return remote;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The service calls of WorkoutEditViewModel's SaveCommand: a new workout is added on the
        /// server first, then its course text goes encrypted to DataFile/{id}.txt and the workout
        /// is updated with its IF and synced with it.
        /// </summary>
        Workout Save(Workout workout, string course)
        {
            // An Id of 0 or less means the workout is not yet on the server; the add gives it its
            // id, which the file name below needs.
            if (workout.Id <= 0)
            {
                workout.MemberId = PubCommData.CurrentUser.Id;
                workout.Created = workout.Updated = DateTime.Now;
                Assert.True(workouts.AddAndSync(workout).Result.result);
            }
            // The course goes into the data folder encrypted, named by the id.
            File.WriteAllBytes(Path.Combine(FileHelper.GetDataDire("DataFile"), workout.Id + ".txt"), WorkoutEncryptService.Encrypt(course));
            workout.DataTxt = course;
            // The part after ':' is the file name inside DataFile, the form WO3 splits.
            workout.FileLocal = $"workouts:{workout.Id}.txt";
            workout.ThumbnailLocal = $"workouts:{workout.Id}.png";
            // Stored before Draw and the reader run; both take only the id and so read what is
            // stored.
            workouts.Update(workout);
            workouts.Draw(workout.Id);
            // The IF is worked out from the stored course and saved by the second Update.
            workout.IntensityFactor = (float)WorkoutDataHelper.CalculateIF(new WorkoutFileReader(workout.Id));
            workouts.Update(workout);
            // Sync is not waited on; Remote waits until the server copy has its Data, so tests
            // that switch databases next find it there.
            workouts.Sync(workout);
            Remote(workout.Id, w => w.Data != null);
            return workout;
        }

        /// <summary>
        /// The same member on a computer with an empty database.
        /// </summary>
        static t_user OtherComputer(t_user member)
        {
            // Creates a new data folder and database, then logs in; the returned user is also made
            // current.
            TestDatabase.Create();
            return PubCommData.CurrentUser = new UserService().Login(member.Phone, "secret").Result.data;
        }

        /// <summary>
        /// The member's favourites as the server holds them.
        /// </summary>
        static string ServerFavorites()
        {
            var web = new WebClient();
            // Copies the API client's session cookies into the request, so the server answers for
            // the logged-in member; the raw text is returned for a substring check.
            web.Headers[HttpRequestHeader.Cookie] = string.Join("; ", ApiBase.cookies.Cast<Cookie>().Select(c => c.Name + "=" + c.Value));
            return web.DownloadString(ConfigHelper.Host + "MemberWorkout/AsyncAll");
        }

        /// <summary>
        /// The UI thread's part in the async void handlers: what they post back is queued and run
        /// in turn, as the dispatcher does, after the clicks already made.
        /// </summary>
        internal sealed class UiThread : SynchronizationContext
        {
            /// <summary>
            /// Callbacks posted by awaits wait here until RunAll takes them.
            /// </summary>
            readonly System.Collections.Concurrent.BlockingCollection<Action> posted = new System.Collections.Concurrent.BlockingCollection<Action>();
            /// <summary>
            /// Async void methods report their start and end to the current context, so this counts
            /// handlers still running.
            /// </summary>
            int running;

            /// <summary>
            /// Queues the callback instead of running it at once, so the caller can make more calls
            /// before any continuation runs.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => posted.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref running);
            public override void OperationCompleted() => Interlocked.Decrement(ref running);

            /// <summary>
            /// Runs the handlers to their end and returns what one of them threw.
            /// </summary>
            public Exception RunAll()
            {
                Exception thrown = null;
                // Keeps going while a handler is unfinished or a callback waits. Each take waits
                // up to 5 s, so a handler that never posts again ends the loop rather than hanging
                // it.
                while ((running > 0 || posted.Count > 0) && posted.TryTake(out var next, 5000))
                {
                    // Callbacks run on the test thread in the order they were posted; a throw does
                    // not stop the rest, and only the last exception is kept.
                    try { next(); } catch (Exception e) { thrown = e; }
                }
                return thrown;
            }
        }

        /// <summary>
        /// One load while the database can't be opened, as on a disk error.
        /// </summary>
        internal static void FailingLoad(Action load)
        {
            var db = ConfigHelper.DbPath;
            // The real database path is a file, so a path below it can never be opened.
            ConfigHelper.DbPath = Path.Combine(db, "gone", "container.sqlite");
            try
            {
                // The load must throw; the path is restored whatever happens.
                Assert.ThrowsAny<Exception>(load);
            }
            finally
            {
                ConfigHelper.DbPath = db;
            }
        }

        /// <summary>
        /// Sets the fields a view model's constructor would set; the constructors need MainWindow
        /// or a view.
        /// </summary>
        internal static T Built<T>(params (string field, object value)[] fields)
        {
            // No constructor and no field initializer runs, so every field the tested code uses
            // has to be passed in.
            var viewModel = (T)FormatterServices.GetUninitializedObject(typeof(T));
            // GetField with NonPublic does not return a base class's private fields, hence the
            // second lookup on BaseViewModel; a name found in neither type throws.
            foreach (var (field, value) in fields)
            {
                (typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(BaseViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)).SetValue(viewModel, value);
            }
            return viewModel;
        }

        [Fact]
        public void WO1_BrowseListsTheSyncedLibraryRecommendedFirstSortedAndSearched()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            // Brings the shared library down to the new database.
            SyncTests.LoginSync(member);
            // The 200 W FTP is what the kcal check below is based on.
            member.FTP = 200;

            var byTss = List(member, sort: "TSS", sortRule: "asc");
            // Workout 1 leads even though the sort is by TSS, and the rest must come in ascending
            // TSS order.
            Assert.Equal(1, byTss[0].id);
            var rest = byTss.Skip(1).Select(w => w.TSS).ToList();
            Assert.Equal(rest.OrderBy(t => t), rest);

            // The search word matches only workout 2.
            var found = Assert.Single(List(member, "FTP测试"));
            Assert.Equal(2, found.id);
            // Workout 2 lasts 2400 s, shown as hours, minutes and seconds.
            Assert.Equal("00:40:00", found.Duration);
            // 78.75% of 200 W for 2400 s.
            Assert.Equal(452, found.Kcal);
        }

        [Fact]
        public void WO2_FilterPanelSelectionsNarrowTheList()
        {
            TestDatabase.Create();
            // Four local workouts, all active and public, lasting 40, 40, 30 and 240 minutes.
            foreach (var w in new[]
            {
                new Workout { Id = 1, Name = "Sweet spot", TotalTicks = 2400, Tss = 43, IntensityFactor = 0.8f, Type = 4, IsRecommend = true },
                new Workout { Id = 2, Name = "Test", TotalTicks = 2400, Tss = 60, IntensityFactor = 0.96f, Type = 5 },
                new Workout { Id = 3, Name = "Recovery", TotalTicks = 1800, Tss = 15, IntensityFactor = 0.5f, Type = 1 },
                new Workout { Id = 4, Name = "Long", TotalTicks = 4 * 3600, Tss = 200, IntensityFactor = 0.82f, Type = 3 }
            })
            {
                w.IsActive = 1;
                w.IsPublic = true;
                workouts.AddOrUpdate(w);
            }
            var user = new t_user { Id = 5, FTP = 200 };
            int[] Ids(PagedList<TrainingPlanData> list) => list.Select(w => w.id).OrderBy(id => id).ToArray();

            // The 30-45 option takes the 30- and 40-minute workouts and leaves out the 4-hour one.
            Assert.Equal(new[] { 1, 2, 3 }, Ids(List(user, times: new[] { "30-45" })));
            // A second option in the same group widens the list, here adding workout 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(List(user, times: new[] { "30-45", "不限" })));
            // This target picks types 5 and 3.
            Assert.Equal(new[] { 2, 4 }, Ids(List(user, targets: new[] { "挑战自我" })));
            // TSS 43 and 60 fall in this band.
            Assert.Equal(new[] { 1, 2 }, Ids(List(user, tss: new[] { "低（30-80）" })));
            // Two bands together pick TSS 15 and 200.
            Assert.Equal(new[] { 3, 4 }, Ids(List(user, tss: new[] { "很低（≤30）", "很高（≥180）" })));
            // Only IF 0.96 lies in this band.
            Assert.Equal(new[] { 2 }, Ids(List(user, ifs: new[] { "很高（≥0.9）" })));
            // These two interval options pick types 4 and 1.
            Assert.Equal(new[] { 1, 3 }, Ids(List(user, intervals: new[] { "四区阈值", "一区恢复" })));
            // Only workout 1 is recommended.
            Assert.Equal(new[] { 1 }, Ids(List(user, isRecommend: true)));
        }

        [Fact]
        public void WO3_DetailsDrawTheMissingThumbnailOrOpenThePlanDaysRecord()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            SyncTests.LoginSync(member);
            // The search matches a single library card.
            var card = List(member, "Sweet Spot").Single();

            // View.GetImage: DataFile/{name after ':'} is drawn by WorkoutService.Draw when missing.
            var thumbnail = Path.Combine(FileHelper.GetDataDire("DataFile"), card.ThumbnailLocal.Split(':')[1]);
            // The sync brings no thumbnail file.
            Assert.False(File.Exists(thumbnail));
            workouts.Draw(card.id);
            using (var image = Image.FromFile(thumbnail))
            {
                // Draw writes a 390 × 260 image; the using block releases the file.
                Assert.Equal(new Size(390, 260), image.Size);
            }

            // WorkoutItemView.Xlkc_SelectOK: the active plan's record for the card's week and day
            // opens instead; a list card (week and day -1) is no plan day and opens WorkoutView.
            var ride = new WorkoutRecord { MemberId = member.Id, WorkoutId = card.id, DateTime = DateTime.Now, Updated = DateTime.Now };
            // A ride, an active plan record, and that plan's record for week 0, day 2, which
            // points at the ride.
            new WorkoutRecordService().Add(ride);
            var planRecord = new PlanRecord { Id = Guid.NewGuid().ToString(), MemberId = member.Id, PlanId = 1, IsActive = 1, Started = DateTime.Now, Updated = DateTime.Now };
            new PlanRecordService().Add(planRecord);
            new PlanWorkoutRecordService().Add(new PlanWorkoutRecord { PlanRecordId = planRecord.Id, WorkoutId = card.id, Week = 0, DayOfWeek = 2, WorkoutRecordId = ride.Id, Updated = DateTime.Now });
            var active = new PlanRecordService().GetActiveByMemberId(member.Id);
            // The list card's own week and day match no plan record.
            Assert.Null(new PlanWorkoutRecordService().Get(active.Id, card.id, card.Week, card.DayOfWeek));
            card.Week = 0;
            card.DayOfWeek = 2;
            // With week 0 and day 2 the record is found, and its ride is the one made above.
            var dayRecord = new PlanWorkoutRecordService().Get(active.Id, card.id, card.Week, card.DayOfWeek);
            Assert.Equal(ride.Id, new WorkoutRecordService().GetById(dayRecord.WorkoutRecordId).Id);
        }

        [Fact]
        public void WO4_FavouriteAndUnfavouriteReachTheCloudAndSurviveASync()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            SyncTests.LoginSync(member);
            var favorites = new MemberWorkoutService();

            // Both favourites appear locally right away.
            favorites.AddAttention(member.Id, 2);
            favorites.AddAttention(member.Id, 3);
            Assert.Equal(new[] { 2, 3 }, favorites.GetList(member.Id).Select(m => m.WorkoutId).OrderBy(id => id));
            // Waits up to 5 s until both rows are marked synced with SyncState 1, so the cancel
            // does not race the adds.
            for (var i = 0; i < 50 && favorites.GetList(member.Id).Any(m => m.SyncState != 1); i++) Thread.Sleep(100);
            favorites.CancelAttention(member.Id, 3);
            Assert.Equal(2, favorites.GetList(member.Id).Single().WorkoutId);
            // Waits until the server's favourites no longer name workout 3.
            for (var i = 0; i < 50 && ServerFavorites().Contains("\"WorkoutId\":3"); i++) Thread.Sleep(100);

            // The same member on a new database.
            var again = OtherComputer(member);
            SyncTests.LoginSync(again);
            // Only workout 2 is a favourite, and its card shows it with IsFavorite 1.
            var card = List(again, isFavorite: true).Single();
            Assert.Equal(2, card.id);
            Assert.Equal(1, card.IsFavorite);
        }

        [Fact]
        public void WO4_AFavouriteCancelledBeforeTheCloudAnsweredStaysCancelled()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            var favorites = new MemberWorkoutService();
            var ui = new UiThread();
            var before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                // The collect button clicked twice: the second click lands while the add is still on its way.
                favorites.AddAttention(member.Id, 2);
                // AddAttention's continuations are still waiting in UiThread's queue, so this
                // cancel comes before the add has finished.
                favorites.CancelAttention(member.Id, 2);
                // Null means neither handler threw.
                Assert.Null(ui.RunAll());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }
            // The cancel wins: no favourite row is left locally.
            Assert.Empty(favorites.GetList(member.Id));
        }

        [Fact]
        public void WO4_TheFavouritesTabLoadsAgainAfterALoadThatFailed()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            SyncTests.LoginSync(member);
            // Two favourites in the local database.
            new MemberWorkoutService().Add(new MemberWorkout { MemberId = member.Id, WorkoutId = 2, IsFavorite = true });
            new MemberWorkoutService().Add(new MemberWorkout { MemberId = member.Id, WorkoutId = 3, IsFavorite = true });
            // FavoriteWorkoutsViewModel with an untouched filter panel and the favourites tab picked.
            var filter = Built<FilterViewModel>(("_SelectedTimes", new ObservableCollection<string>()), ("_SelectedTargets", new ObservableCollection<string>()),
                ("_SelectedTSS", new ObservableCollection<string>()), ("_SelectedIFs", new ObservableCollection<string>()), ("_SelectedIntervals", new ObservableCollection<string>()));
            // pageIndex -1 gives a tab with nothing loaded yet.
            var tab = Built<FavoriteWorkoutsViewModel>(("_workoutService", workouts), ("<FilterViewModel>k__BackingField", filter), ("pageIndex", -1), ("sort", "热门"), ("sortRule", "desc"), ("_SearchWord", ""));
            tab.List = new ObservableCollection<TrainingPlanData>();
            tab.MyFavorite = new AllWorkoutsViewModel.TabModel { Value = "我的收藏", Selected = true };
            tab.MyCreation = new AllWorkoutsViewModel.TabModel { Value = "我的创建" };

            // The first load throws because the database can't be opened.
            FailingLoad(tab.Load);
            // Changing the search word loads again with the database back; of the two favourites,
            // only workout 2 matches.
            tab.SearchWord = "FTP测试";
            Assert.Equal(2, Assert.Single(tab.List).id);
        }

        [Fact]
        public void WO5_MyCreationsTabListsOnlyMyPrivateWorkoutWhichThePublicListLeavesOut()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            SyncTests.LoginSync(member);
            // A favourite is no creation of mine.
            new MemberWorkoutService().Add(new MemberWorkout { MemberId = member.Id, WorkoutId = 3, IsFavorite = true });
            // Save runs as the new member, who is the current user, and leaves IsPublic unset. The
            // favourite on workout 3 added above is no creation and must stay out of the created
            // list.
            var mine = Save(new Workout { Name = "Private steps", IsActive = 1, TotalTicks = 600 }, "[COURSE DATA]\r\n0\t60\r\n10\t60\r\n[END COURSE DATA]");

            var card = Assert.Single(List(member, isCreated: true));
            Assert.Equal(mine.Id, card.id);
            // The card's IF comes from the course points: 60% throughout.
            Assert.Equal(0.6, card.IF, 2);
            // The public list leaves out the private workout.
            Assert.DoesNotContain(mine.Id, List(member).Select(w => w.id));
        }

        [Fact]
        public void WO6_CustomListsHoldMyNormalAndRoomWorkoutsApartAfterTheBackgroundSync()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            const string course = "[COURSE DATA]\r\n0\t70\r\n20\t70\r\n[END COURSE DATA]";
            // The normal workout is active.
            var normal = Save(new Workout { Name = "Tempo", IsActive = 1, TotalTicks = 1200 }, course);
            // The room workout is saved without IsActive.
            var room = Save(new Workout { Name = "Room tempo", IsRoom = true, TotalTicks = 1200 }, course);

            // The same member on a new database, then the login sync.
            SyncTests.LoginSync(OtherComputer(member));

            // false asks for normal workouts and true for room workouts; each list holds only its
            // one workout.
            var list = workouts.GetListByMemberId(member.Id, false);
            Assert.Equal(normal.Id, list.Single().Id);
            // The two workouts get different state labels.
            Assert.Equal("已发布", workouts.GetStateStr(list[0]));
            var roomList = workouts.GetListByMemberId(member.Id, true);
            Assert.Equal(room.Id, roomList.Single().Id);
            Assert.Equal("未发布", workouts.GetStateStr(roomList[0]));
        }

        [Fact]
        public void WO6_ASearchStillFiltersMyWorkoutsAfterTheTabIsShownAgain()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            // Added to the local database only.
            workouts.Add(new Workout { Name = "Tempo", MemberId = member.Id, IsActive = 1, Updated = DateTime.Now });
            // MainWindow's search box publishes SearchEvent; here it is delivered at once, as on
            // the UI thread.
            var aggregator = new EventAggregator();
            // The event type is looked up by name, and GetEvent is called for it through
            // reflection.
            var search = (EventBase)typeof(EventAggregator).GetMethod("GetEvent").MakeGenericMethod(typeof(BaseViewModel).Assembly.GetType("Rhino.ZalriTra.SearchEvent")).Invoke(aggregator, null);
            search.SynchronizationContext = null;
            // CustomWorkoutsViewModel showing my workout, as LoadData fills it.
            var tab = Built<CustomWorkoutsViewModel>(("<EventAggregator>k__BackingField", aggregator), ("_workoutService", workouts),
                ("_CourseList", new ObservableCollection<WorkoutModel> { new WorkoutModel { Id = workouts.GetListByMemberId(member.Id).Single().Id, Name = "Tempo" } }));

            // Another tab is shown, then this one again.
            tab.OnUnloaded(null);
            // Loaded again after being unloaded; the search must still reach the tab afterwards.
            tab.OnLoaded(null);
            // "Sprint" matches nothing in the list, so every entry must be filtered out.
            search.GetType().GetMethod("Publish").Invoke(search, new object[] { "Sprint" });
            Assert.Empty(tab.CourseList);
        }

        [Fact]
        public void WO7_SavedCustomWorkoutReadsBackItsSegmentsOnAnotherComputer()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            // WorkoutEditViewModel.SaveData's text (on Windows) for the rows 5:00 at 50→50%
            // ("一区恢复", 85 rpm, "Easy") and 2:30 at 100→110% ("综合训练", 90 rpm, "Push").
            var course = string.Join("\r\n", "[COURSE HEADER]", "[END COURSE HEADER]", "", "[COURSE DATA]",
                "0\t50", "5\t50", "5\t100", "7.5\t110", "[END COURSE DATA]", "", "[COURSE TEXT]", "[END COURSE TEXT]", "",
                "[INTERVAL DATA]", "0\t300\t一区恢复\t85\tEasy", "300\t450\t综合训练\t90\tPush", "[END INTERVAL DATA]", "");
            // Type 8 and 450 ticks: 5:00 plus 2:30.
            var saved = Save(new Workout { Name = "Two steps", Type = 8, TotalTicks = 450 }, course);
            // Save's Draw wrote the thumbnail as {id}.png.
            Assert.True(File.Exists(Path.Combine(FileHelper.GetDataDire("DataFile"), saved.Id + ".png")));

            SyncTests.LoginSync(OtherComputer(member));

            var local = workouts.GetById(saved.Id);
            // The course text comes back from the server unchanged.
            Assert.Equal(course, local.DataTxt);
            // IF: 4th-power mean of the 420 thirty-second windows, 271 of them at 50% and the
            // rest climbing to about 108%.
            Assert.Equal(0.80, local.IntensityFactor, 2);
            var reader = new WorkoutFileReader(saved.Id);
            Assert.Equal(450, reader.TotalTicks);
            // 150 s lies in the first 5 minutes, flat at 50.
            Assert.Equal(new[] { 50.0 }, reader.TargetPowerPercent(150));
            // 375 s is 6.25 minutes, halfway from 100 at minute 5 to 110 at minute 7.5, which
            // gives 105.
            Assert.Equal(new[] { 105.0 }, reader.TargetPowerPercent(375));
            var intervals = reader.IntervalData();
            // Interval names, cadence and hint come back from the INTERVAL DATA section.
            Assert.Equal(new[] { "一区恢复", "综合训练" }, intervals.Select(i => i.Name));
            Assert.Equal(85, intervals[0].TargetCad);
            Assert.Equal("Push", intervals[1].Hint);
        }

        [Fact]
        public void WO7_AWorkoutTheServerRefusesIsNotStoredAndItsMessageComesBack()
        {
            TestDatabase.Create();
            cloud.NewMember();
            var host = ConfigHelper.Host;
            // Another host name for the same server: the session cookie is not sent to it.
            ConfigHelper.Host = host.Replace("127.0.0.1", "localhost");
            try
            {
                // The server refuses the add, and its message comes back in errMsg.
                var result = workouts.AddAndSync(new Workout { Name = "Refused" }).Result;
                Assert.False(result.result);
                Assert.Equal("请先登录", result.errMsg);
            }
            finally
            {
                // Restored whatever happened.
                ConfigHelper.Host = host;
            }
            // A refused workout is not stored locally.
            Assert.Empty(workouts.GetAll());
        }

        [Fact]
        public void WO9_DeletedWorkoutLeavesMyListAndOtherMembersLibrary()
        {
            TestDatabase.Create();
            var owner = cloud.NewMember();
            var workout = Save(new Workout { Name = "Soon gone", IsActive = 1, IsPublic = true, TotalTicks = 600 }, "[COURSE DATA]\r\n0\t80\r\n10\t80\r\n[END COURSE DATA]");

            // WorkoutEditViewModel.DelCommand.
            workout.IsDeleted = true;
            workout.Updated = DateTime.Now;
            // Stored locally with IsDeleted set, then synced without waiting.
            workouts.Update(workout);
            workouts.Sync(workout);
            // The member's list leaves the deleted workout out at once.
            Assert.Empty(workouts.GetListByMemberId(owner.Id));
            // Waits until the server copy is marked deleted.
            Assert.True(Remote(workout.Id, w => w.IsDeleted).IsDeleted);

            SyncTests.LoginSync(OtherComputer(owner));
            // On another database the row comes down marked deleted, and the list still leaves it
            // out.
            Assert.True(workouts.GetById(workout.Id).IsDeleted);
            Assert.Empty(workouts.GetListByMemberId(owner.Id));

            TestDatabase.Create();
            // A different member never receives the deleted workout.
            SyncTests.LoginSync(cloud.NewMember());
            Assert.Null(workouts.GetById(workout.Id));
        }

        [Fact]
        public void WO10_PublicWorkoutReachesOtherMembersLibrary()
        {
            TestDatabase.Create();
            var owner = cloud.NewMember();
            var workout = Save(new Workout { Name = "Shared threshold", IsActive = 1, TotalTicks = 600 }, "[COURSE DATA]\r\n0\t95\r\n10\t95\r\n[END COURSE DATA]");

            // CustomWorkoutsViewModel.PublicCommand.
            workout.IsPublic = true;
            workout.Updated = DateTime.Now;
            workouts.Update(workout);
            workouts.Sync(workout);
            // Waits until the server copy is public.
            Remote(workout.Id, w => w.IsPublic);

            // A new database and a different member.
            TestDatabase.Create();
            var other = cloud.NewMember();
            SyncTests.LoginSync(other);
            // The other member's search finds the shared workout, and its course's minute 10 reads
            // back as 600 seconds.
            Assert.Equal(workout.Id, List(other, "Shared threshold").Single().id);
            // The course points the other member rides (StartPlan reads them from the synced text).
            Assert.Equal(new[] { (0, 95), (600, 95) }, new WorkoutFileReader(workout.Id).CourseData().Select(c => (c.Seconds, c.FtpPercent)));

            // The owner takes it back, so the shared cloud's library stays as the other tests expect.
            new UserService().Login(owner.Phone, "secret").Wait();
            workout.IsDeleted = true;
            // The owner logged in again just above, so this delete is sent in the owner's session.
            workouts.Sync(workout);
            // Waits until the server copy is marked deleted.
            Remote(workout.Id, w => w.IsDeleted);
        }
    }
}
