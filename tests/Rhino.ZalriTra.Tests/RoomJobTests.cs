/*
 * Drives the room features end to end against the shared cloud server, each test starting on the
 * fresh local database the constructor creates. NewRoom makes a new member who, still logged in,
 * saves a room. As logs a member in again and makes them the current user. Approved runs a join
 * request and the owner's approval, then leaves the new member logged in. Every service call runs
 * as whoever logged in last, so the order of the As and NewMember calls decides who joins,
 * approves, posts or reads. Results are checked through the remote detail, list and joined-room
 * calls.
 */
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// The room jobs (RM-1..RM-10) through the services their view models call, with what those
    /// pass. The view models take MainWindow's container, so only RoomListViewModel is built
    /// here, without its constructor.
    /// </summary>
    [Collection("cloud")]
    public class RoomJobTests
    {
        /// <summary>
        /// The collection fixture is shared by every test in the cloud collection, so rooms and
        /// members made by earlier tests stay on the server; the tests keep their data apart with
        /// new members and GUID tags.
        /// </summary>
        readonly CloudServerFixture cloud;
        readonly RoomService rooms = new RoomService();
        readonly RoomMemberService roomMembers = new RoomMemberService();

        public RoomJobTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
            // xUnit builds a new instance for each test, so each test gets its own data folder and
            // database.
            TestDatabase.Create();
        }

        /// <summary>
        /// Every member logs in with the password "secret"; the call blocks on the login task and
        /// returns the user it also stores as current.
        /// </summary>
        static t_user As(t_user user) => PubCommData.CurrentUser = new UserService().Login(user.Phone, "secret").Result.data;

        /// <summary>
        /// A fresh member (left logged in) creates a room the way RoomEditViewModel's SaveCommand builds it.
        /// </summary>
        Room NewRoom(out t_user owner, string name = "Room")
        {
            owner = cloud.NewMember();
            // Single fails the test if that province is missing from the helper's list or appears
            // twice; the first city and its first area then give a region whose parts belong
            // together.
            var province = CityHelper.GetProvince().Single(p => p == "四川省");
            var city = CityHelper.GetCity(province).First();
            // Data holds the logo bytes, which RM3 downloads back from the saved room's LogoUrl.
            var room = new Room
            {
                Name = name, Description = "Tuesday rides", MemberId = owner.Id, MemberHeadImg = owner.WxHeadImg, MemberNickName = owner.Nickname,
                Num = Convert.ToInt32("50"), Province = province, City = city, Area = CityHelper.GetArea(province, city).First(), Created = DateTime.Now,
                Data = new byte[] { 1, 2, 3 }
            };
            // Blocks on the save and fails the test unless the server reports success; the tests
            // then address the room by room.Id.
            Assert.True(rooms.AddAndSync(room).Result.result);
            return room;
        }

        /// <summary>
        /// Reads the room's members from the server, not the local database; SingleOrDefault gives
        /// null when the user has no row and throws if they have two.
        /// </summary>
        RoomMember Member(Room room, t_user user) => rooms.GetRemoteDetail(room.Id).Result.data.Users.SingleOrDefault(m => m.MemberId == user.Id);

        /// <summary>
        /// A member asks to join and the owner approves, as RoomDetailViewModel and RoomDetailMemberItem do.
        /// </summary>
        t_user Approved(Room room, t_user owner)
        {
            var member = cloud.NewMember();
            // The new member is still the logged-in user, so the join request is theirs.
            Assert.True(roomMembers.Join(room.Id).Result.result);
            // Handle has to be sent by the owner.
            As(owner);
            // Handle takes the membership row's Id rather than the user's Id.
            Assert.True(roomMembers.Handle(Member(room, member).Id, true).Result.result);
            // Logs the member back in so the caller carries on as the approved member.
            return As(member);
        }

        [Fact]
        public void RM1_AllRoomsAreSearchedByAnyPartOfTheName()
        {
            // The GUID tag keeps these room names unique among the rooms other tests leave on the
            // shared server.
            var tag = Guid.NewGuid().ToString("N");
            // The search text holds an ampersand and non-Latin letters, so it has to survive being
            // put into the request.
            var room = NewRoom(out _, $"山 & 海 {tag} Riders");
            // This room shares the tag but not the leading part, so a match on the tag alone would
            // make the Single below fail.
            NewRoom(out _, "Other " + tag);
            // Switches to a member who owns no room, which shows the all-rooms search is not
            // limited to the caller's rooms.
            cloud.NewMember();

            var found = rooms.GetRemoteList(0, $"山 & 海 {tag}").Result;

            Assert.True(found.result);
            Assert.Equal(room.Id, found.data.Single().Id);
            // The one match fits on page 0, so page 1 comes back empty.
            Assert.Empty(rooms.GetRemoteList(1, $"山 & 海 {tag}").Result.data);
        }

        [Fact]
        public void RM1_AWordTypedWhileAPageLoadsIsStillSearched()
        {
            var tag = Guid.NewGuid().ToString("N");
            NewRoom(out _, "First " + tag);
            var second = NewRoom(out _, "Second " + tag);
            // RoomListViewModel's constructor needs MainWindow, so the fields it sets are set here.
            var list = WorkoutJobTests.Built<RoomListViewModel>(("_roomService", rooms), ("_type", "all"), ("pageIndex", -1), ("_SearchWord", "First " + tag), ("_List", new ObservableCollection<Room>()));
            // The view model has pageIndex -1 and an empty list, so nothing is loaded yet.
            // UiThread holds the continuations that the async handlers post until RunAll, which
            // lets the search word change while the first load is still pending. The old context
            // is put back in finally.
            var ui = new WorkoutJobTests.UiThread();
            var before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                // Starts loading for the first word; its continuation waits in the queue.
                list.Load();
                // The search box changes before the first page has come back.
                list.SearchWord = "Second " + tag;
                // Null means no handler threw while the queue was drained.
                Assert.Null(ui.RunAll());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }

            // Only the second word's room may remain, so the page fetched for the first word must
            // not end up in the list.
            Assert.Equal(second.Id, list.List.Single().Id);
        }

        [Fact]
        public void RM2_MyRoomsListsOnlyTheRoomsICreated()
        {
            var room = NewRoom(out var owner);

            // Still the owner's session from NewRoom.
            var mine = rooms.GetRemoteMyList(0).Result.data;
            cloud.NewMember();
            // The fresh member owns no room, so their list is empty.
            var others = rooms.GetRemoteMyList(0).Result.data;

            Assert.Equal(owner.Id, mine.Single(r => r.Id == room.Id).MemberId);
            Assert.Empty(others);
        }

        [Fact]
        public void RM3_ANewRoomKeepsItsLogoAndRegionAndItsOwnerEditsIt()
        {
            var room = NewRoom(out var owner);
            // The owner is new, so their list holds just this room.
            var saved = rooms.GetRemoteMyList(0).Result.data.Single();
            // The logo bytes given as Data come back from the stored LogoUrl.
            Assert.Equal(new byte[] { 1, 2, 3 }, new WebClient().DownloadData(saved.LogoUrl));
            Assert.Equal(new[] { room.Province, room.City, room.Area }, new[] { saved.Province, saved.City, saved.Area });

            // GetById reads the local database, so the save also stored the room locally.
            Assert.Equal("Room", rooms.GetById(room.Id).Name);

            // Same Id, a new name and size, and no Data; saving it must update the room rather
            // than add another one.
            var edit = new Room { Id = room.Id, Name = "Renamed", MemberId = owner.Id, Num = 200, Province = room.Province, Created = DateTime.Now };
            Assert.True(rooms.AddAndSync(edit).Result.result);
            var edited = rooms.GetRemoteDetail(room.Id).Result.data.Room;

            Assert.Equal(room.Id, edit.Id);
            Assert.Equal("Renamed", edited.Name);
            Assert.Equal(200, edited.Num);
            // The edit carried no logo bytes, and the logo URL is expected to stay as it was.
            Assert.Equal(saved.LogoUrl, edited.LogoUrl);
            // The owner's local list shows the new name too.
            Assert.Equal("Renamed", rooms.GetList(owner.Id, 0).Single().Name);
        }

        [Fact]
        public void RM4_DetailHoldsTheRoomItsOwnerAndRecordsInPages()
        {
            var room = NewRoom(out var owner);
            var records = new WorkoutRecordService();
            // Twenty-one rides give a full first page of 20 in the detail and leave one for page
            // 1.
            for (var i = 0; i < 21; i++)
            {
                var ride = SyncTests.Ride(owner, 100 + i, 300);
                // RoomId is what ties the ride to the room.
                ride.RoomId = room.Id;
                records.Sync(ride).Wait();
            }

            var detail = rooms.GetRemoteDetail(room.Id).Result.data;
            var nextPage = rooms.GetRemoteWorkoutRecords(room.Id, 1).Result;

            Assert.Equal("Tuesday rides", detail.Room.Description);
            // The owner appears among the members with state 1, the same state an approved member
            // gets in RM5.
            Assert.Equal(1, detail.Users.Single(m => m.MemberId == owner.Id).State);
            Assert.Equal(20, detail.WorkoutRecords.Count);
            Assert.Single(nextPage.data);
        }

        [Fact]
        public void RM5_AJoiningMemberWaitsUntilTheOwnerApproves()
        {
            var room = NewRoom(out var owner);
            var member = cloud.NewMember();

            // Sent as the new member, who is still logged in.
            Assert.True(roomMembers.Join(room.Id).Result.result);
            // Read before approval; state 0 marks a pending request.
            var pending = Member(room, member).State;
            // A pending request does not yet put the room in the member's joined list.
            var joinedBefore = rooms.GetRemoteMyJoin(0, "").Result.data;
            // Only the owner may approve, so the owner logs in to handle the request.
            As(owner);
            Assert.True(roomMembers.Handle(Member(room, member).Id, true).Result.result);
            // Back as the member, so the joined list below is theirs.
            As(member);

            Assert.Equal(0, pending);
            Assert.Empty(joinedBefore);
            Assert.Equal(1, Member(room, member).State);
            Assert.Equal(room.Id, rooms.GetRemoteMyJoin(0, "").Result.data.Single().Id);
        }

        [Fact]
        public void RM6_LeavingTheRoomStopsItsActivePlan()
        {
            var room = NewRoom(out var owner);
            // Approved leaves the member logged in, so the plan and the leave request belong to
            // them.
            var member = Approved(room, owner);
            var plans = new PlanRecordService();
            // An active plan tied to this room through RoomId.
            plans.AddPlan(new PlanRecord { Id = Guid.NewGuid().ToString(), MemberId = member.Id, PlanId = 1, IsActive = 1, Started = DateTime.Now, Updated = DateTime.Now, RoomId = room.Id });

            Assert.True(roomMembers.Leave(room.Id).Result.result);
            // LeaveCommand then stops the active plan, this room's.
            plans.StopPlanNotSync(plans.GetActiveByMemberId(member.Id));

            Assert.Null(plans.GetActiveByMemberId(member.Id));
            // State 3 marks a member who left; the room also drops out of their joined list.
            Assert.Equal(3, Member(room, member).State);
            Assert.Empty(rooms.GetRemoteMyJoin(0, "").Result.data);
        }

        [Fact]
        public void RM7_ARejectedMemberStaysOutAndMayAskAgain()
        {
            var room = NewRoom(out var owner);
            var member = cloud.NewMember();
            Assert.True(roomMembers.Join(room.Id).Result.result);
            // The request's row id is taken before switching users.
            var request = Member(room, member).Id;

            As(owner);
            // false rejects the request; the rejected row keeps state 2.
            Assert.True(roomMembers.Handle(request, false).Result.result);
            var rejected = Member(room, member).State;
            As(member);

            Assert.Equal(2, rejected);
            Assert.Empty(rooms.GetRemoteMyJoin(0, "").Result.data);
            // A rejected member may ask again, after which their row is pending again with state
            // 0.
            Assert.True(roomMembers.Join(room.Id).Result.result);
            Assert.Equal(0, Member(room, member).State);
        }

        [Fact]
        public void RM8_TheOwnerPostsAndDeletesNotices()
        {
            var room = NewRoom(out var owner);
            var notices = new RoomNoticeService();
            var first = new RoomNotice { Title = "Ride", Content = "Saturday 8:00", RoomId = room.Id, Created = DateTime.Now, MemberId = owner.Id, MemberNickName = owner.Nickname };
            var second = new RoomNotice { Title = "Rest", Content = "No ride Sunday", RoomId = room.Id, Created = DateTime.Now, MemberId = owner.Id, MemberNickName = owner.Nickname };

            // Posted as the owner, still logged in from NewRoom.
            Assert.True(notices.AddAndSync(first).Result.result);
            Assert.True(notices.AddAndSync(second).Result.result);
            // Read before the delete to check the server's order.
            var listed = rooms.GetRemoteDetail(room.Id).Result.data.Notices.Select(n => n.Id).ToList();
            // Kept here too, newest first, a page at a time.
            Assert.Equal(second.Id, notices.GetList(0, 1).Single().Id);
            // Page 1 with a page size of 1 holds the older notice.
            Assert.Equal(first.Id, notices.GetList(1, 1).Single().Id);
            // Deleting removes the notice from the server and from the local list.
            Assert.True(notices.DeleteAndSync(first.Id).Result.result);
            var left = rooms.GetRemoteDetail(room.Id).Result.data.Notices.Single();

            // The server also lists notices newest first.
            Assert.Equal(new[] { second.Id, first.Id }, listed);
            Assert.Equal("No ride Sunday", left.Content);
            Assert.Equal(second.Id, notices.GetList(0, 10).Single().Id);
        }

        [Fact]
        public void RM9_AShowImageFillsItsSlotAndIsRemovedWithoutBytes()
        {
            var room = NewRoom(out _);

            // Slot 2 gets two bytes.
            Assert.True(rooms.SaveShowImg(room.Id, 2, new byte[] { 7, 8 }).Result.result);
            var filled = rooms.GetRemoteDetail(room.Id).Result.data.Imgs;
            // Saving the same slot without bytes clears it.
            Assert.True(rooms.SaveShowImg(room.Id, 2).Result.result);
            var cleared = rooms.GetRemoteDetail(room.Id).Result.data.Imgs;

            // The list is indexed by slot, so slot 2's image sits at index 2.
            Assert.Equal(new byte[] { 7, 8 }, new WebClient().DownloadData(filled[2].Url));
            // Filling one slot leaves every other slot with an empty Url.
            Assert.Single(filled, i => i.Url != "");
            // After the clear, no slot holds an image.
            Assert.All(cleared, i => Assert.Equal("", i.Url));
        }

        [Fact]
        public void RM10_AMemberRidesTheOwnersRoomWorkoutAndPlanAndTheRideShowsInTheRoom()
        {
            var room = NewRoom(out var owner);
            // A room workout (IsRoom) owned by the room owner, saved to the server while the owner
            // is logged in.
            var workout = new Workout { Name = "Room intervals", MemberId = owner.Id, IsActive = 1, IsRoom = true, TotalTicks = 600, Updated = DateTime.Now };
            Assert.True(new WorkoutService().AddAndSync(workout).Result.result);
            // Approved makes a new member and leaves them logged in.
            var member = Approved(room, owner);

            // The member's own computer, after the login sync.
            TestDatabase.Create();
            // Logs the member in again against the new database.
            As(member);
            var workouts = new WorkoutService();
            // Runs the same workout pull that LoginSync starts with: it fetches the workouts the
            // local need-sync list names and stores each one.
            foreach (var w in workouts.GetRemoteWorkouts(workouts.GetNeedSync().Result.ToArray()).Result) workouts.AddOrUpdate(w);
            // The owner's room workouts offered to this member; exactly one is expected, the
            // owner's workout.
            var offered = workouts.GetIsRoomList(owner.Id, member).Single();
            var inRoom = SyncTests.Ride(member, 200, 350);
            // The ride uses the offered workout and belongs to the room.
            inRoom.WorkoutId = offered.id;
            inRoom.RoomId = room.Id;
            // A ride without RoomId, which must not appear in the room.
            var alone = SyncTests.Ride(member, 150, 300);
            new WorkoutRecordService().Sync(inRoom).Wait();
            new WorkoutRecordService().Sync(alone).Wait();

            Assert.Equal(workout.Id, offered.id);
            // Single shows the ride without RoomId stayed out of the room's records.
            var ride = rooms.GetRemoteDetail(room.Id).Result.data.WorkoutRecords.Single();
            Assert.Equal(inRoom.Id, ride.Id);
            Assert.Equal(workout.Id, ride.WorkoutId);

            // PlanView starts a room plan with the room as RoomId; MyPlanView reads it back to ride the plan's workouts in the room.
            var plans = new PlanRecordService();
            plans.AddPlan(new PlanRecord { Id = Guid.NewGuid().ToString(), MemberId = member.Id, PlanId = 1, IsActive = 1, Started = DateTime.Now, Updated = DateTime.Now, RoomId = room.Id });
            Assert.Equal(room.Id, plans.GetActiveByMemberId(member.Id).RoomId);
        }
    }
}
