/*
 * Drives the training plan services and view models the way the plan screens call them, against
 * the cloud server fixture shared through the "cloud" collection. Most tests begin with LoggedIn,
 * which recreates the local database and logs a new member in. Cross-computer checks then call
 * OnAnotherComputer, which recreates the database again and logs the same member back in, so only
 * rows that reached the cloud are seen there. MyPlan, StartPlan, Editor, Open and Save build
 * plans, start them, and drive PlanEditViewModel through navigation and reflection.
 * WhileTheCloudFails points ConfigHelper.Host at a local listener that fails every call and
 * restores the host afterwards.
 */
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// Training plan jobs (PL-1..PL-11), below the plan screens, against the cloud stand-in. Its
    /// library holds plan 1: week 0 has workout 3 on day 1 and workout 1 on day 3, week 1 has
    /// workout 1 on day 1 and workout 2 on day 4.
    /// </summary>
    [Collection("cloud")]
    public class PlanJobTests
    {
        /// <summary>
        /// Injected by xUnit for the "cloud" collection; each NewMember call on it gives a member
        /// that exists on the cloud.
        /// </summary>
        readonly CloudServerFixture cloud;

        public PlanJobTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
        }

        /// <summary>
        /// A fresh computer where a new member has logged in and synced, as after LoginViewModel.
        /// </summary>
        t_user LoggedIn()
        {
            // The database is recreated first, so the only rows here are those the login sync
            // pulls for this member.
            TestDatabase.Create();
            var member = cloud.NewMember();
            SyncTests.LoginSync(member);
            return member;
        }

        /// <summary>
        /// What PlanView.Border_MouseLeftButtonDown stores and sends when the member starts a plan.
        /// </summary>
        static PlanRecord StartPlan(Plan plan)
        {
            var records = new PlanRecordService();
            var now = DateTime.Now;
            // The record gets a fresh Guid id, and Started and Updated share the single timestamp
            // taken above.
            var record = new PlanRecord { Id = Guid.NewGuid().ToString(), MemberId = PubCommData.CurrentUser.Id, Name = plan.Name, ShortName = plan.ShortName, PlanId = plan.Id, IsActive = 1, Started = now, Updated = now };
            records.AddPlan(record);
            // The active record is read back from the store, and the weeks and days below hang off
            // its Id and PlanId.
            var active = records.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            // Weeks are copied in SortOrder order, so a week record's index in this list is its
            // position in the plan.
            var weeks = new PlanWeekService().GetList(active.PlanId).OrderBy(w => w.SortOrder)
                .Select(w => new PlanWeekRecord { PlanWeekId = w.Id, PlanRecordId = active.Id, Name = w.Name, SortOrder = w.SortOrder, Updated = now }).ToList();
            weeks.ForEach(new PlanWeekRecordService().Add);
            // Week is used as an index into the sorted week list, so a day with Week 1 joins
            // weeks[1]. An empty WorkoutRecordId marks a day not yet ridden.
            var days = new PlanWorkoutService().GetList(active.PlanId).OrderBy(w => w.Week)
                .Select(w => new PlanWorkoutRecord { PlanRecordId = active.Id, PlanWeekRecordId = weeks[w.Week].Id, PlanWorkoutId = w.Id, WorkoutId = w.WorkoutId, WorkoutRecordId = "", Week = w.Week, DayOfWeek = w.DayOfWeek, Updated = now }).ToList();
            days.ForEach(new PlanWorkoutRecordService().Add);
            records.Add(record, weeks, days);
            // Polls up to 50 times at 100 ms, at most about 5 seconds, until the stored record's
            // SyncState leaves 0. After that it returns whether or not the upload finished.
            for (var i = 0; i < 50 && records.GetById(record.Id).SyncState == 0; i++) Thread.Sleep(100);
            return record;
        }

        /// <summary>
        /// The same member on another computer, after the login sync.
        /// </summary>
        static void OnAnotherComputer(t_user member)
        {
            TestDatabase.Create();
            // Wait blocks until the login completes, so the sync below runs as the logged-in
            // member.
            new UserService().Login(member.Phone, "secret").Wait();
            SyncTests.LoginSync(member);
        }

        [Fact]
        public void BrowsingListsOnlyPublishedPublicPlans()
        {
            LoggedIn();
            var plans = new PlanService();
            // The draft stays in the edited state and private, so it must not show in the public
            // list.
            var draft = MyPlan("Draft");
            var ftp = MyPlan("FTP block", PlanState.Complete);
            ftp.IsPublic = true;
            ftp.CategoryId = 2;
            ftp.TrainNumber = 9;
            plans.Update(ftp);

            // Public list, first page of 20, sorted by the "热门" key in ascending order; only the
            // ids are kept.
            var published = plans.GetList(0, 20, sort: "热门", sortRule: "asc").Select(p => p.Id).ToList();
            Assert.Contains(ftp.Id, published);
            // Library plan 1 must come first in this order, ahead of the new public plan.
            Assert.Equal(0, published.IndexOf(1));
            // Plan 1 is listed and the draft is not.
            Assert.Equal(new[] { 1 }, published.Intersect(new[] { 1, draft.Id }));
            // A name search with a category label narrows the list to the single FTP block plan.
            Assert.Equal(ftp.Id, plans.GetList(0, 20, "FTP block", new[] { "FTP提升" }).Single().Id);
            Assert.Equal(1, plans.GetList(0, 20, "base").Single().Id);
            // The recommended filter counts exactly one plan.
            Assert.Equal(1, plans.GetList(0, 20, isRecommend: true).TotalCount);
        }

        [Fact]
        public void APlansWeeksHoldTheirDaysByPosition()
        {
            LoggedIn();
            var plans = new PlanService();
            // Days are passed out of order, week 1 before week 0, and the new plan's id comes back
            // in Result.data.
            var id = plans.AddOrUpdate(new Plan { Name = "Two weeks", ShortName = "2w", Description = "2w", MemberId = PubCommData.CurrentUser.Id, Updated = DateTime.Now },
                new List<PlanWeek> { new PlanWeek { Name = "第一周", SortOrder = 0 }, new PlanWeek { Name = "第二周", SortOrder = 1 } },
                new List<PlanWorkout> { new PlanWorkout { Week = 1, DayOfWeek = 4, WorkoutId = 2, Updated = DateTime.Now }, new PlanWorkout { Week = 0, DayOfWeek = 1, WorkoutId = 3, Updated = DateTime.Now } }).Result.data;

            // PlanEditViewModel (like PlanView.BindData, a window) shows the days with Week == i
            // under the i-th week.
            var editor = Editor(plans.GetById(id));
            // DayOfWeek 1 shows under Tue, so week 0's workout 3 lands at List[0].Tue and week 1
            // has none there.
            Assert.Equal(new int?[] { 3, null }, editor.List.Select(w => w.Tue?.id));
            // DayOfWeek 4 shows under Fri: week 1's workout 2 is at List[1].Fri.
            Assert.Equal(new int?[] { null, 2 }, editor.List.Select(w => w.Fri?.id));
        }

        [Fact]
        public void StartingAPlanReplacesTheActiveOneAndReachesTheCloud()
        {
            var member = LoggedIn();
            // A first plan is started so the second start has an active record to replace.
            var old = StartPlan(MyPlan("Old"));
            var record = StartPlan(new PlanService().GetById(1));

            // Locally the old record is already inactive before any sync.
            Assert.Equal(0, new PlanRecordService().GetById(old.Id).IsActive);
            // The old record's deactivation goes up with the next login sync.
            SyncTests.LoginSync(member);
            OnAnotherComputer(member);
            // The other computer sees the plan 1 record as the active one.
            Assert.Equal(record.Id, new PlanRecordService().GetActiveByMemberId(member.Id).Id);
            // Get takes a PlanWeek id and a record id: PlanWeek 2 has its own week record.
            Assert.NotNull(new PlanWeekRecordService().Get(2, record.Id));
            // Ordered by week and then day, the four days give workouts 3, 1, 1 and 2, which is
            // the library's layout of plan 1.
            Assert.Equal(new[] { 3, 1, 1, 2 }, new PlanWorkoutRecordService().GetList(record.Id).OrderBy(d => d.Week).ThenBy(d => d.DayOfWeek).Select(d => d.WorkoutId));
        }

        [Fact]
        public void MyPlanFindsTheActivePlansDaysByWeekAndItsIntensity()
        {
            var member = LoggedIn();
            StartPlan(new PlanService().GetById(1));
            var days = new PlanWorkoutRecordService();

            var active = new PlanRecordService().GetActiveByMemberId(member.Id);
            var all = days.GetList(active.Id);
            // The second PlanWeek of the plan, in the order GetList returns, is used to find its
            // week record.
            var secondWeek = new PlanWeekRecordService().Get(new PlanWeekService().GetList(active.PlanId)[1].Id, active.Id);
            Assert.Equal(4, all.Count);
            // Only workouts 1 and 2 belong to the second week; they are sorted so their order does
            // not matter.
            Assert.Equal(new[] { 1, 2 }, all.Where(d => d.PlanWeekRecordId == secondWeek.Id).Select(d => d.WorkoutId).OrderBy(id => id));
            // The plan's intensity is derived from its workouts; for plan 1 it is "Low".
            Assert.Equal("Low", new PlanWorkoutService().GetIntensity(active.PlanId));
        }

        [Fact]
        public void RiddenAndSkippedPlanDaysReachEveryComputer()
        {
            var member = LoggedIn();
            var record = StartPlan(new PlanService().GetById(1));
            var days = new PlanWorkoutRecordService();
            // A skipped day is only marked; it goes up with the next sync.
            var skipped = days.Get(record.Id, 3, 0, 1);
            skipped.Skipped = true;
            skipped.SyncState = SyncState.WaitUpload;
            days.Update(skipped);
            // A day changed here later than its cloud copy keeps the change through the sync's pull.
            var changed = days.Get(record.Id, 1, 0, 3);
            changed.Skipped = true;
            changed.Updated = DateTime.Now;
            changed.SyncState = SyncState.WaitUpload;
            days.Update(changed);
            SyncTests.LoginSync(member);
            // A ridden day is synced at once. The tile's week is its PlanWeek's SortOrder
            // (ucWeekInfoTop); StartPlan looks the day up by it on save.
            var week = new PlanWeekService().GetList(1)[1];
            // Workout 2 on the second week's SortOrder, day 4.
            var ridden = days.Get(record.Id, 2, (int)week.SortOrder, 4);
            ridden.WorkoutRecordId = "ride";
            ridden.Completed = DateTime.Now;
            // SyncState is reset to 0 so that the direct Sync below uploads this day.
            ridden.SyncState = 0;
            days.Update(ridden);
            days.Sync(ridden).Wait();

            OnAnotherComputer(member);
            Assert.True(days.GetById(skipped.Id).Skipped);
            Assert.True(days.GetById(changed.Id).Skipped);
            Assert.Equal("ride", days.GetById(ridden.Id).WorkoutRecordId);
        }

        [Fact]
        public void EndingThePlanLeavesNoActivePlanOnAnyComputer()
        {
            var member = LoggedIn();
            var records = new PlanRecordService();
            var record = StartPlan(new PlanService().GetById(1));

            // StopPlan returns true once the record is ended.
            Assert.True(records.StopPlan(records.GetActiveByMemberId(member.Id)).Result);
            Assert.Null(records.GetActiveByMemberId(member.Id));
            OnAnotherComputer(member);
            Assert.Null(records.GetActiveByMemberId(member.Id));
            // The record pulled here carries a Completed time.
            Assert.NotNull(records.GetById(record.Id).Completed);
        }

        [Fact]
        public void APlanEndedWhileTheCloudFailsIsEndedEverywhereAfterTheNextSync()
        {
            var member = LoggedIn();
            var records = new PlanRecordService();
            var record = StartPlan(new PlanService().GetById(1));

            // Every cloud call fails while the plan is stopped, yet StopPlan still reports true
            // and ends the plan locally.
            WhileTheCloudFails(() => Assert.True(records.StopPlan(records.GetActiveByMemberId(member.Id)).Result));
            Assert.Null(records.GetActiveByMemberId(member.Id));
            // The stored end goes up with this login sync, so the other computer also has no
            // active plan.
            SyncTests.LoginSync(member);
            OnAnotherComputer(member);
            Assert.Null(records.GetActiveByMemberId(member.Id));
            Assert.NotNull(records.GetById(record.Id).Completed);
        }

        /// <summary>
        /// The cloud answering every call with a failure while act runs.
        /// </summary>
        static void WhileTheCloudFails(Action act)
        {
            // Binding port 0 lets the system pick a free port. It is read and released, and the
            // HTTP listener then takes it.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var prefix = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() =>
            {
                // Every response is this body: result false, an error message and null data.
                var failure = System.Text.Encoding.UTF8.GetBytes("{\"result\":false,\"errMsg\":\"服务器繁忙\",\"data\":null}");
                while (true)
                {
                    System.Net.HttpListenerContext call;
                    // GetContext throws once the listener is closed in the finally block, and that
                    // ends this loop.
                    try { call = listener.GetContext(); } catch (Exception) { return; }
                    call.Response.ContentType = "application/json";
                    call.Response.OutputStream.Write(failure, 0, failure.Length);
                    call.Response.Close();
                }
            });
            // The previous host is kept so that the finally block can restore it even when act
            // throws.
            var host = Services.Helper.ConfigHelper.Host;
            Services.Helper.ConfigHelper.Host = prefix;
            try
            {
                act();
            }
            finally
            {
                Services.Helper.ConfigHelper.Host = host;
                listener.Close();
            }
        }

        [Fact]
        public void CustomPlansListTheMembersOwnPlansOfTheTab()
        {
            var member = LoggedIn();
            var mine = MyPlan("Mine");
            // A room plan of the same member, which the plain custom list must leave out.
            var room = MyPlan("Room", isRoom: true);
            var plans = new PlanService();

            // Without the room flag the member's list holds only the plain plan.
            Assert.Equal(new[] { mine.Id }, plans.GetList(member.Id, 0, 20).Select(p => p.Id));
            Assert.Equal(new[] { room.Id }, plans.GetList(member.Id, 0, 20, "", true).Select(p => p.Id));

            // CustomPlanViewModel.Load with the search box's lower-case text; its constructor
            // needs MainWindow, so the fields it sets are set here.
            var tab = (CustomPlanViewModel)FormatterServices.GetUninitializedObject(typeof(CustomPlanViewModel));
            typeof(CustomPlanViewModel).GetField("_planService", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tab, plans);
            typeof(CustomPlanViewModel).GetField("pageIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tab, -1);
            tab.List = new ObservableCollection<Plan>();
            // The keyword is lower-case while the plan is named "Mine", so matching must ignore
            // case.
            PubCommData.SearchKeyword = "min";
            try
            {
                tab.Load();
            }
            finally
            {
                // The keyword is static, so it is cleared even on failure to keep it from
                // filtering later tests.
                PubCommData.SearchKeyword = "";
            }
            Assert.Equal(new[] { mine.Id }, tab.List.Select(p => p.Id));
        }

        [Fact]
        public void PlanListsLoadAgainAfterALoadThatFailed()
        {
            LoggedIn();
            var mine = MyPlan("Mine");
            var plans = new PlanService();
            // PlanOfficialViewModel with an untouched filter panel, and CustomPlanViewModel.
            var filter = WorkoutJobTests.Built<PlanFilterViewModel>(("_SelectedTypes", new ObservableCollection<string>()));
            var official = WorkoutJobTests.Built<PlanOfficialViewModel>(("_planService", plans), ("<FilterViewModel>k__BackingField", filter), ("pageIndex", -1), ("sort", "热门"), ("sortRule", "desc"), ("_SearchWord", ""));
            official.List = new ObservableCollection<Plan>();
            var custom = WorkoutJobTests.Built<CustomPlanViewModel>(("_planService", plans), ("pageIndex", -1));
            custom.List = new ObservableCollection<Plan>();

            // After a load that fails, changing the search word must load the list again and find
            // library plan 1.
            WorkoutJobTests.FailingLoad(official.Load);
            official.SearchWord = "base";
            Assert.Equal(1, Assert.Single(official.List).Id);
            WorkoutJobTests.FailingLoad(custom.Load);
            // The plan editor beside the list is closed.
            typeof(CustomPlanViewModel).GetMethod("Views_CollectionChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(custom, new object[] { null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new object(), 0) });
            Assert.Equal(mine.Id, Assert.Single(custom.List).Id);
        }

        [Fact]
        public void AnEditablePlanOpenedAfterAReadOnlyOneCanBeSaved()
        {
            LoggedIn();
            var editor = Editor(MyPlan("Draft"));
            // As a published plan leaves the kept-alive editor (opening one here would need the
            // WPF state labels).
            editor.CanEdit = false;

            // Reopening the same editor with another draft must restore editing, so saving is
            // allowed again.
            Open(editor, MyPlan("Second draft"));
            Assert.True(editor.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void PublishingAnEditedPlanTrimsEmptyWeeksAndLocksIt()
        {
            LoggedIn();
            var draft = MyPlan("Draft");
            var editor = Editor(draft);
            // The draft's only day has DayOfWeek 0, which shows under Mon.
            Assert.Equal(1, editor.List.Single().Mon.id);
            editor.CategoryId = 2;
            // An empty second week is added; publishing must drop it.
            editor.AddWeekCommand.Execute(null);
            editor.List[0].Wed = new WorkoutService().GetTrainingPlanDataDetail(3);

            // Save returns an empty string on success.
            Assert.Equal("", Save(editor, true));
            Assert.Single(editor.List);
            Assert.Equal(PlanState.Complete, new PlanService().GetById(draft.Id).State);
            Assert.Equal(1, new PlanWeekService().Count(draft.Id));
            // Days are Mon (0) with workout 1 and Wed (2) with workout 3.
            Assert.Equal(new[] { 0, 2 }, new PlanWorkoutService().GetList(draft.Id).Select(d => d.DayOfWeek));
        }

        [Fact]
        public void PublishingWithoutACategoryIsRefused()
        {
            LoggedIn();
            var draft = MyPlan("Draft");

            // Without a category, Save returns the "请选择分类" message and the plan keeps its edited
            // state.
            Assert.Equal("请选择分类", Save(Editor(draft), true));
            Assert.Equal(PlanState.Edited, new PlanService().GetById(draft.Id).State);
        }

        [Fact]
        public void DeletingRemovesADraftAndHidesAPublishedPlan()
        {
            var member = LoggedIn();
            var plans = new PlanService();
            var draft = MyPlan("Draft");
            var published = MyPlan("Published", PlanState.Complete);

            // Both deletes report success through Result.result.
            Assert.True(plans.DeleteAndSync(draft).Result.result);
            Assert.True(plans.DeleteAndSync(published).Result.result);
            // The draft row and its weeks are gone from the local store.
            Assert.Null(plans.GetById(draft.Id));
            Assert.Empty(new PlanWeekService().GetList(draft.Id));
            // The published plan stays in the store, marked IsDeleted.
            Assert.True(plans.GetById(published.Id).IsDeleted);
            OnAnotherComputer(member);
            // After a fresh login elsewhere, the member's list has neither plan.
            Assert.Empty(plans.GetList(member.Id, 0, 20));
        }

        [Fact]
        public void APlanMadePublicReachesOtherMembers()
        {
            LoggedIn();
            var plans = new PlanService();
            var plan = MyPlan("Shared", PlanState.Complete);
            plan.IsPublic = true;
            plan.Updated = DateTime.Now;
            plans.Update(plan);
            // PublicAsync sends the plan's id and its new Updated time and reports true on
            // success.
            Assert.True(plans.PublicAsync(plan.Id, plan.Updated).Result);

            // A second LoggedIn gives a different member on a fresh database, who must see the
            // shared plan in the public list.
            LoggedIn();
            Assert.Contains(plan.Id, plans.GetList(0, 20).Select(p => p.Id));
        }

        static PlanEditViewModel Editor(Plan plan)
        {
            // The editor resolves its event aggregator and region manager from this container, so
            // both are registered first.
            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IEventAggregator), new EventAggregator());
            container.RegisterInstance(typeof(IRegionManager), new NoRegions());
            var editor = new PlanEditViewModel(container);
            Open(editor, plan);
            return editor;
        }

        /// <summary>
        /// A plan opened from the plans list in the kept-alive editor.
        /// </summary>
        static void Open(PlanEditViewModel editor, Plan plan)
        {
            // The "plan" and "origin" parameters are the values the plans list passes when it
            // opens the editor.
            var parameters = new NavigationParameters();
            parameters.Add("plan", plan);
            parameters.Add("origin", "训练计划");
            // The context has no navigation service, since the editor reads only the URI and the
            // parameters.
            editor.OnNavigatedTo(new NavigationContext(null, new Uri("PlanEditView", UriKind.Relative), parameters));
        }

        /// <summary>
        /// SaveCommand after the save/publish prompt (a window) was answered.
        /// </summary>
        static string Save(PlanEditViewModel editor, bool publish)
        {
            // IsPublish takes the answer the prompt would give; Save is private, so it is invoked
            // by reflection and its task is awaited with Result.
            typeof(PlanEditViewModel).GetField("IsPublish", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, publish);
            return ((Task<string>)typeof(PlanEditViewModel).GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null)).Result;
        }

        /// <summary>
        /// The editor resolves a region manager but uses none here.
        /// </summary>
        class NoRegions : IRegionManager
        {
            /// <summary>
            /// No regions are exposed, and both RequestNavigate overloads throw, so any navigation
            /// the editor attempts fails the test.
            /// </summary>
            public IRegionCollection Regions => null;

            public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) => throw new NotSupportedException();

            public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) => throw new NotSupportedException();
        }

        static Plan MyPlan(string name, int state = PlanState.Edited, bool isRoom = false)
        {
            // The plan belongs to the current user, so LoggedIn must run before it.
            var plan = new Plan { Name = name, ShortName = name, Description = name, MemberId = PubCommData.CurrentUser.Id, State = state, IsRoom = isRoom, Updated = DateTime.Now };
            // Each plan made here has one week with workout 1 on DayOfWeek 0.
            var id = new PlanService().AddOrUpdate(plan, new List<PlanWeek> { new PlanWeek { Name = "第一周", SortOrder = 0 } },
                new List<PlanWorkout> { new PlanWorkout { Week = 0, DayOfWeek = 0, WorkoutId = 1, Updated = DateTime.Now } }).Result.data;
            // The plan is read back from the store so the caller gets its stored Id and fields.
            return new PlanService().GetById(id);
        }
    }
}
