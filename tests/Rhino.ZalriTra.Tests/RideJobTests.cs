/*
 * Tests the ride and its records. WorkoutDataHelper's power measures are checked on a synthetic
 * trace, a ride file is written and read back with WorkoutRecordFileReader, and
 * WorkoutRecordService and WorkoutRecordRankingService are driven through history paging and
 * search, deletion, comments, file download, ranking sync and the Strava upload against the cloud
 * fixture. Tests that touch the store recreate the local database first, and "another computer" is
 * a second recreation. Trace builds one sample per second, and DataFile resolves a ride's data
 * file under the WorkoutRecords data folder.
 */
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// The ride (StartPlan), its records (TrainHistorysView, TrainHistoryItem, WorkoutRecordView) and
    /// their stores, called as those WPF views call them.
    /// </summary>
    [Collection("cloud")]
    public class RideJobTests
    {
        /// <summary>
        /// The course block the ride file embeds: course points, then two intervals from 0 to 60
        /// and from 60 to 120 seconds.
        /// </summary>
        const string Course = "[COURSE DATA]\r\n0\t50\r\n1\t50\r\n1\t100\r\n2\t100\r\n[END COURSE DATA]\r\n" +
            "[INTERVAL DATA]\r\n0\t60\tWarm up\r\n60\t120\tHard\r\n[END INTERVAL DATA]";
        readonly CloudServerFixture cloud;

        public RideJobTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
        }

        /// <summary>
        /// Builds one sample per second with Ticks numbered from 1 across all parts and fixed
        /// cadence, heart rate and speed. For example, Trace((30, 200), (30, 100)) gives 60
        /// samples, ticks 1 to 60.
        /// </summary>
        static List<WorkoutData> Trace(params (int seconds, double power)[] parts)
        {
            var list = new List<WorkoutData>();
            foreach (var part in parts)
            {
                for (var i = 0; i < part.seconds; i++)
                {
                    list.Add(new WorkoutData { Ticks = list.Count + 1, Power = part.power, Cadence = 90, HeartRate = 140, Speed = 36 });
                }
            }
            return list;
        }

        static string DataFile(WorkoutRecord ride)
        {
            // DataLocal holds only the file name; the folder comes from FileHelper.
            return Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), ride.DataLocal);
        }

        [Fact]
        public void RideStartsTheVideoAtTheTimeTheWorkoutStoresInItsPublisherField()
        {
            TestDatabase.Create();
            // The stored workout carries 30 in VideoPublisherId.
            new WorkoutService().AddOrUpdate(new Workout { Id = 9, Name = "Steps", VideoPublisherId = 30 });

            // BaseViewModel.StartTrain / WorkoutView hand this to StartPlan, which starts the video at VideoStartPlayTime.
            Assert.Equal(30, new WorkoutService().GetTrainingPlanDataDetail(9).VideoStartPlayTime);
        }

        [Fact]
        public void SavedRideIsMeasuredWrittenReadBackAndUploaded()
        {
            TestDatabase.Create();
            var me = cloud.NewMember();
            var trace = Trace((30, 200), (30, 100));

            // The plain average of this trace is 150 W, yet the normalized power is 170.7,
            // weighted up by the 200 W half.
            var np = WorkoutDataHelper.GetNP(trace);
            Assert.Equal(170.7, np, 1);
            // The best 5-second average is 200, with key 1.
            Assert.Equal(new KeyValuePair<int, double>(1, 200), WorkoutDataHelper.GetMaxAP(trace, 5));
            // The 60-second window covers the whole trace, so its best average is the mean, 150.
            Assert.Equal(150, WorkoutDataHelper.GetMaxAP(trace, 60).Value);
            // A 20-minute window is longer than the 60-sample trace, so the result is (0, 0).
            Assert.Equal(new KeyValuePair<int, double>(0, 0), WorkoutDataHelper.GetMaxAP(trace, 20 * 60));

            // SaveFileData's layout, then SaveData's stores and the background sync.
            var ride = new WorkoutRecord { MemberId = me.Id, WorkoutId = 1, DateTime = DateTime.Now, Updated = DateTime.Now, TotalTicks = trace.Count, NormalizedPower = Math.Floor(np) };
            ride.DataLocal = ride.Id + ".txt";
            ride.ImageLocal = ride.Id + ".png";
            // Writes the header block around the course, then one line per sample from Write, then
            // one interval summary line.
            File.WriteAllText(DataFile(ride), "[WORKOUT DATA]\r\n" + Course + "\r\n[END WORKOUT DATA]\r\n" +
                string.Concat(trace.Select(d => d.Write() + "\r\n")) + "0,60,Warm up,170,150,100,140,90,9,1\r\n");
            File.WriteAllBytes(Path.ChangeExtension(DataFile(ride), ".png"), new byte[] { 9 });
            var rides = new WorkoutRecordService();
            rides.Add(ride);
            var ranking = new WorkoutRecordRanking { WorkoutRecordId = ride.Id, WorkoutId = 1, MemberId = me.Id, CreateTime = ride.DateTime, FiveSecondsMaxAP = 200 };
            new WorkoutRecordRankingService().Add(ranking);
            rides.Sync(ride).Wait();
            new WorkoutRecordRankingService().Sync(ranking).Wait();

            var read = new WorkoutRecordFileReader(File.ReadAllLines(DataFile(ride)));
            Assert.Equal(trace.Select(d => d.Power), read.WorkoutRecords.Select(d => d.Power));
            Assert.Equal(36, read.WorkoutRecords.Last().Speed);
            Assert.Equal(170, read.WorkoutRecordIntervals.Single().NP);
            // Sync sets SyncState to 1 on the stored ride, and likewise on the ranking below.
            Assert.Equal(1, rides.GetById(ride.Id).SyncState);
            Assert.Equal(1, new WorkoutRecordRankingService().GetByWorkoutRecordId(ride.Id).SyncState);
        }

        [Fact]
        public void HistoryListsMyRidesNewestFirstAndFindsThemByWorkoutName()
        {
            TestDatabase.Create();
            var me = cloud.NewMember();
            var workouts = new WorkoutService();
            workouts.AddOrUpdate(new Workout { Id = 1, Name = "Sweet Spot 2x10" });
            workouts.AddOrUpdate(new Workout { Id = 3, Name = "Recovery 30" });
            var rides = new WorkoutRecordService();
            // My rides are workout 1 three days ago, workout 3 two days ago, workout 1 yesterday
            // and workout 0 today; one more ride belongs to another member.
            foreach (var (workoutId, memberId, daysAgo) in new[] { (1, me.Id, 3), (3, me.Id, 2), (1, me.Id, 1), (1, me.Id + 1, 0), (0, me.Id, 0) })
            {
                rides.Add(new WorkoutRecord { WorkoutId = workoutId, MemberId = memberId, DateTime = DateTime.Now.AddDays(-daysAgo) });
            }

            // TrainHistorysView.Load, page by page, with the main search box's keyword.
            Assert.Equal(new[] { 1, 3 }, rides.GetList(me.Id, 0, 2, "".ToUpper()).Select(r => r.WorkoutId));
            // Page 1 holds only the oldest ride.
            Assert.Single(rides.GetList(me.Id, 1, 2, "".ToUpper()));
            // The keyword is upper-cased as the view does; both Sweet Spot rides match, newest
            // first.
            var found = rides.GetList(me.Id, 0, 20, "sweet".ToUpper());
            Assert.Equal(2, found.Count);
            Assert.True(found[0].DateTime > found[1].DateTime);
        }

        [Fact]
        public void HistoryShowsItsEmptyStateForTheListItIsGiven()
        {
            // TrainHistorysViewModel's constructor needs MainWindow, so its list field is set as
            // its initializer sets it.
            var history = WorkoutJobTests.Built<TrainHistorysViewModel>(("_List", new ObservableCollection<WorkoutRecord>()));
            var ride = new WorkoutRecord { Id = Guid.NewGuid().ToString(), DateTime = DateTime.Now };

            history.List = new ObservableCollection<WorkoutRecord>();
            Assert.True(history.IsEmpty);
            history.List = new ObservableCollection<WorkoutRecord> { ride };
            Assert.False(history.IsEmpty);
            // The view's DeleteWorkoutRecordEvent handler removes the deleted ride.
            history.List.Remove(ride);
            Assert.True(history.IsEmpty);
        }

        [Fact]
        public void RecordViewFetchesItsWorkoutAndFilesWhenMissingHere()
        {
            TestDatabase.Create();
            var me = cloud.NewMember();
            var ride = SyncTests.Ride(me, 300, 410);
            var rides = new WorkoutRecordService();
            // The ride and its files go up before the database is recreated.
            rides.Sync(ride).Wait();

            // On another computer: UcWorkoutRecord_Loaded.
            TestDatabase.Create();
            var workouts = new WorkoutService();
            Assert.Null(workouts.GetTrainingPlanDataDetail(ride.WorkoutId));
            // The missing workout is fetched from the cloud and stored, after which it is found
            // locally by name.
            workouts.AddOrUpdate(workouts.GetRemoteWorkouts(new[] { ride.WorkoutId }).Result.First());
            Assert.Equal("Sweet Spot 2x10", workouts.GetTrainingPlanDataDetail(ride.WorkoutId).name);
            Assert.True(rides.SyncRecordDataFile(ride.ImageLocal).Result);
            Assert.True(rides.SyncRecordDataFile(ride.DataLocal).Result);
            var read = new WorkoutRecordFileReader(File.ReadAllLines(DataFile(ride)));
            // The downloaded file holds one sample, at 180 W.
            Assert.Equal(180, read.WorkoutRecords.Single().Power);
            // A file the cloud does not have reports false.
            Assert.False(rides.SyncRecordDataFile("missing.txt").Result);
        }

        [Fact]
        public void DeletedRecordLeavesServerRowAndFiles()
        {
            TestDatabase.Create();
            var me = cloud.NewMember();
            var ride = SyncTests.Ride(me, 300, 410);
            var rides = new WorkoutRecordService();
            rides.Add(ride);

            // Not on the server yet: nothing is deleted here either.
            rides.DeleteAndSync(ride).Wait();
            Assert.NotNull(rides.GetById(ride.Id));

            rides.Sync(ride).Wait();

            // TrainHistoryItem.btnDel_Click after the confirmation.
            rides.DeleteAndSync(ride).Wait();

            Assert.Null(rides.GetById(ride.Id));
            // Deleting an uploaded ride removes its row and its data file here.
            Assert.False(File.Exists(DataFile(ride)));
            // A pull of the member's rides does not bring the deleted ride back.
            rides.Async(me.Id).Wait();
            Assert.Null(rides.GetById(ride.Id));
        }

        [Fact]
        public void CommentIsKeptOnlyWhenTheServerTakesIt()
        {
            TestDatabase.Create();
            var me = cloud.NewMember();
            var ride = SyncTests.Ride(me, 300, 410);
            var rides = new WorkoutRecordService();
            rides.Add(ride);

            // RoomAddWorkoutRecordComment.BtnName_Click, before and after the ride reached the server.
            ride.RoomComment = "Felt strong";
            // The cloud refuses the comment for a ride it does not hold, giving a message, and the
            // local comment stays empty.
            var refused = rides.AddComment(ride).Result;
            Assert.False(refused.result);
            Assert.False(string.IsNullOrEmpty(refused.errMsg));
            Assert.Equal("", rides.GetById(ride.Id).RoomComment ?? "");

            rides.Sync(ride).Wait();
            // Once the ride is uploaded the comment is accepted and stored locally.
            Assert.True(rides.AddComment(ride).Result.result);
            Assert.Equal("Felt strong", rides.GetById(ride.Id).RoomComment);
        }

        [Fact]
        public void StravaUploadTakesTheRankingOfAConnectedMember()
        {
            TestDatabase.Create();
            var me = cloud.NewMember();
            var ride = SyncTests.Ride(me, 300, 410);
            var rankings = new WorkoutRecordRankingService();
            var ranking = new WorkoutRecordRanking { WorkoutRecordId = ride.Id, MemberId = me.Id, CreateTime = DateTime.Now };
            rankings.Add(ranking);
            rankings.Sync(ranking).Wait();

            // TrainHistoryItem.btnShareOnStrava_Click.
            var id = rankings.GetByWorkoutRecordId(ride.Id).Id;
            // Before a Strava code is saved the upload is refused; after SaveStravaCode it
            // succeeds.
            Assert.False(new WorkoutRecordService().UploadToStrava(id).Result.result);
            Assert.True(new CloudService().SaveStravaCode("code").result);
            Assert.True(new WorkoutRecordService().UploadToStrava(id).Result.result);
        }
    }
}
