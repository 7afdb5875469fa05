/*
 * Checks what the sync run after a login restores from the cloud server. A member's own workouts,
 * rides, rankings, favourites, plans and plan records are written locally and synced, then found
 * again on a new database. A second member gets only the shared library. LoginSync repeats the
 * login sync steps and Ride makes a ride record with its sample and image files; the room and
 * workout tests reuse both. Each TestDatabase.Create call gives a new empty data folder and
 * database, which is how the tests model another computer.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    [Collection("cloud")]
    public class SyncTests
    {
        /// <summary>
        /// Course text that must come back unchanged as DataTxt after syncing on another database.
        /// </summary>
        const string Course = "[COURSE DATA]\r\n0\t60\r\n10\t60\r\n[END COURSE DATA]";
        readonly CloudServerFixture cloud;

        public SyncTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
        }

        /// <summary>
        /// The sync LoginViewModel runs after a login, in its order.
        /// </summary>
        internal static void LoginSync(t_user user)
        {
            var workouts = new WorkoutService();
            // Asks the server for the workouts the local need-sync list names and stores each one
            // locally.
            foreach (var workout in workouts.GetRemoteWorkouts(workouts.GetNeedSync().Result.ToArray()).Result)
            {
                workouts.AddOrUpdate(workout);
            }
            // Each step is waited on before the next starts, so the steps run strictly in this
            // order.
            new WorkoutRecordService().Async(user.Id).Wait();
            new WorkoutRecordRankingService().Async(user.Id).Wait();
            new MemberWorkoutService().Async(user.Id).Wait();
            new PlanService().Async().Wait();
            new PlanRecordService().Async(user.Id).Wait();
            new PlanWeekRecordService().Async(user.Id).Wait();
            new PlanWorkoutRecordService().Async(user.Id).Wait();
        }

        /// <summary>
        /// Every ride gets 12.5 distance and 1800 ticks, which the summary test adds up.
        /// </summary>
        internal static WorkoutRecord Ride(t_user user, double kj, double maxPower)
        {
            var ride = new WorkoutRecord { MemberId = user.Id, WorkoutId = 1, DateTime = DateTime.Now, Updated = DateTime.Now, Kj = kj, MaxPower = maxPower, Distance = 12.5, TotalTicks = 1800 };
            // The file names come from the record's Id, which is already set when the object is
            // created.
            ride.DataLocal = ride.Id + ".txt";
            ride.ImageLocal = ride.Id + ".png";
            // Writes one sample row and a one-byte image into the WorkoutRecords folder, so Sync
            // has files to upload.
            File.WriteAllText(Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), ride.DataLocal), "1,180,200,85,140");
            File.WriteAllBytes(Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), ride.ImageLocal), new byte[] { 9 });
            return ride;
        }

        [Fact]
        public void LoginSyncBringsEachMemberOnlyTheirOwnData()
        {
            TestDatabase.Create();
            var a = cloud.NewMember();
            var workouts = new WorkoutService();
            var custom = new Workout { Name = "Mine", MemberId = a.Id, IsActive = 1, TotalTicks = 600, Updated = DateTime.Now };
            Assert.True(workouts.AddAndSync(custom).Result.result);
            // The course is stored encrypted as DataFile/{id}.txt, which Sync then uploads.
            File.WriteAllBytes(Path.Combine(FileHelper.GetDataDire("DataFile"), custom.Id + ".txt"), WorkoutEncryptService.Encrypt(Course));
            workouts.Sync(custom);
            // Sync is not waited on, so the server copy is polled up to 50 times, 100 ms apart,
            // until its Data arrives.
            for (var i = 0; i < 50 && workouts.GetRemoteWorkouts(new[] { custom.Id }).Result.Single().Data == null; i++) Thread.Sleep(100);
            // A favourite on library workout 2, not on A's own workout.
            new MemberWorkoutService().Add(new MemberWorkout { MemberId = a.Id, WorkoutId = 2, IsFavorite = true });
            var ride = Ride(a, 300, 410);
            new WorkoutRecordService().Add(ride);
            new WorkoutRecordRankingService().Add(new WorkoutRecordRanking { MemberId = a.Id, WorkoutRecordId = ride.Id, CreateTime = DateTime.Now });
            var planId = new PlanService().AddOrUpdate(new Plan { Name = "My plan", MemberId = a.Id, Updated = DateTime.Now },
                new List<PlanWeek> { new PlanWeek { Name = "第一周" } }, new List<PlanWorkout> { new PlanWorkout { Week = 0, DayOfWeek = 2, WorkoutId = 1 } }).Result.data;
            // The plan record points to plan 1, not to the plan just created.
            var planRecord = new PlanRecord { Id = Guid.NewGuid().ToString(), MemberId = a.Id, PlanId = 1, IsActive = 1, Started = DateTime.Now, Updated = DateTime.Now };
            new PlanRecordService().Add(planRecord);
            var week = new PlanWeekRecord { PlanRecordId = planRecord.Id, PlanWeekId = 1, Updated = DateTime.Now };
            new PlanWeekRecordService().Add(week);
            new PlanWorkoutRecordService().Add(new PlanWorkoutRecord { PlanRecordId = planRecord.Id, PlanWeekRecordId = week.Id, WorkoutId = 3, DayOfWeek = 1, Updated = DateTime.Now });
            LoginSync(a);

            // On another computer, member A finds it all again.
            TestDatabase.Create();
            // Logs A in again on the new database before the sync.
            new UserService().Login(a.Phone, "secret").Wait();
            LoginSync(a);
            Assert.Equal(Course, workouts.GetById(custom.Id).DataTxt);
            // The three library workouts plus A's own one.
            Assert.Equal(4, workouts.GetAll().Count);
            // SyncState 1 marks a ride as already synced.
            Assert.Equal(1, new WorkoutRecordService().GetById(ride.Id).SyncState);
            Assert.NotNull(new WorkoutRecordRankingService().GetByWorkoutRecordId(ride.Id));
            Assert.Equal(2, new MemberWorkoutService().GetList(a.Id).Single().WorkoutId);
            Assert.Single(new PlanWeekService().GetList(planId));
            Assert.Equal(1, new PlanRecordService().GetActiveByMemberId(a.Id).PlanId);
            Assert.Equal(3, new PlanWorkoutRecordService().GetList(planRecord.Id).Single().WorkoutId);

            // Member B gets the library and nothing of A's.
            TestDatabase.Create();
            var b = cloud.NewMember();
            LoginSync(b);
            // Member B sees only the library workouts 1, 2 and 3.
            Assert.Equal(new[] { 1, 2, 3 }, workouts.GetAll().Select(w => w.Id).OrderBy(id => id));
            // The library's courses come encrypted and are decrypted into their points.
            Assert.Equal(new[] { 55, 55, 105, 105, 50, 50 }, new WorkoutFileReader(2).CourseData().Select(c => c.FtpPercent));
            // A's ride, favourite, plan and plan records must all be missing for B.
            Assert.Null(new WorkoutRecordService().GetById(ride.Id));
            Assert.Empty(new MemberWorkoutService().GetList(b.Id));
            // Only plan 1, which A's plan record also used, reaches B.
            Assert.Equal(new[] { 1 }, new PlanService().GetAll().Select(p => p.Id));
            Assert.Null(new PlanRecordService().GetById(planRecord.Id));
            Assert.Empty(new PlanWorkoutRecordService().GetList(planRecord.Id));
        }

        [Fact]
        public void AnUploadedRideLeavesItsFilesFreeToChange()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            var ride = Ride(member, 300, 410);
            var rides = new WorkoutRecordService();
            rides.Add(ride);

            // Waited on, so the upload has finished before the files are checked.
            rides.Sync(ride).Wait();

            Assert.Equal(1, rides.GetById(ride.Id).SyncState);
            foreach (var file in new[] { ride.DataLocal, ride.ImageLocal })
            {
                // Opening with FileShare.None succeeds only when no other handle on the file is
                // still open.
                File.Open(Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), file), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }

        [Fact]
        public void SummaryIsCountedFromTheStoredRides()
        {
            TestDatabase.Create();
            var member = cloud.NewMember();
            var rides = new WorkoutRecordService();
            rides.Sync(Ride(member, 300, 410)).Wait();
            rides.Sync(Ride(member, 500, 380)).Wait();

            var summary = new UserService().GetSummary().data;

            Assert.Equal(2, summary.Count);
            // 300 + 500 = 800 kJ; the larger MaxPower of 410 and 380; 2 × 12.5 distance; 2 × 1800
            // ticks.
            Assert.Equal(800, summary.TotalKj);
            Assert.Equal(410, summary.MaxPower);
            Assert.Equal(25, summary.TotalDistance);
            Assert.Equal(3600, summary.TotalTicks);
        }
    }
}
