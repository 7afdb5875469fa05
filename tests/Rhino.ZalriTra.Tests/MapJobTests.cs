/*
 * Exercises the map ride models, the rider position channel and the map web services against the
 * shared cloud stub and a local position relay. Nested subclasses fix each model's clock to the
 * local time. They expose the protected ride-loop steps, BeforeRun and BeforeRunAfterPackData, so
 * a ride can be stepped by hand. Rides are built as fake one-second recordings by Ridden, saved
 * through SaveData, and read back from the cloud. A ride is also replayed as a ghost in a review
 * race. Each test logs in a new member first, because saving and ranking use the current user.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PositionServer;
using Rhino.ZalriTra.CefGis.Model;
using Rhino.ZalriTra.CefGis.Model.CyclingModels;
using Rhino.ZalriTra.CefGis.Model.RiderModels;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Helper.Extensions;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// The map jobs below the controllers, which hold MainWindow: the ride models over the cloud
    /// stand-in's route 1 and the rider channel over the position stand-in. BaseCycling.Run reads
    /// the controllers' exit flag and CompetitionModel and LocationHelp hold WPF and System.Device
    /// types, none of which load here; the ride models' clock (Now) reads MainWindow. So the ride
    /// below is driven through the steps Run calls (BeforeRun, BeforeRunAfterPackData) on the local
    /// clock, as Now does before the server time is known.
    /// </summary>
    [Collection("cloud")]
    public class MapJobTests
    {
        /// <summary>
        /// One server shared by the "cloud" collection. The database, in contrast, is recreated for
        /// each test, because xUnit constructs the class once per test.
        /// </summary>
        private readonly CloudServerFixture cloud;

        public MapJobTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
            TestDatabase.Create();
        }

        class Single : SingleModel
        {
            public Single(Route route, SelectParamModel param) : base(route, param) { }
            public override DateTime Now => DateTime.Now;
            /// <summary>
            /// Tick runs only the per-sample step: speed from power and the slope grade under the
            /// rider.
            /// </summary>
            public void Tick(TargetData sample) => BeforeRun(sample);

            /// <summary>One tick of the ride loop; the distance Run works out for it. Run ends in
            /// BaseCycling.Run, which reads the controllers' exit flag and so does not load here.</summary>
            public double Ride(TargetData sample)
            {
                Tick(sample);
                // Run gets as far as the distance update before it reaches a type that cannot load
                // here. The TypeLoadException is swallowed and the distance it set is returned.
                try { Run(sample); } catch (TypeLoadException) { }
                return currentDistance;
            }
        }

        class Stage : GlobalCyclingModel
        {
            public Stage(Route route, SelectParamModel param) : base(route, param) { }
            public override DateTime Now => DateTime.Now;
            /// <summary>What BaseCycling.Run does on each tick once the ride is completed.</summary>
            public void Tick() => CacheAnimate();
        }

        /// <summary>The ride window's page: the scripts the ride models run in it.</summary>
        class Page : IFrame
        {
            /// <summary>
            /// Every script the models evaluate, in order. The queue allows enqueuing from another
            /// thread.
            /// </summary>
            public readonly ConcurrentQueue<string> Scripts = new ConcurrentQueue<string>();
            public bool IsValid => true;
            public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null)
            {
                Scripts.Enqueue(script);
                // Every script is reported as succeeding, so the models never take a failure path.
                return Task.FromResult(new JavascriptResponse { Success = true });
            }
        }

        class Review : ReviewModel
        {
            public Review(Route route, SelectParamModel param) : base(route, param) { }
            public override DateTime Now => DateTime.Now;
            public OutModel Frame()
            {
                var frame = new OutModel();
                // BeforeRunAfterPackData fills the frame, including the rankings checked by the
                // review tests.
                BeforeRunAfterPackData(frame);
                return frame;
            }
        }

        /// <summary>
        /// NewMember also makes this member the current user. The weight and FTP are set on that
        /// same object, so an FTP of 250 is what the saved rides are measured against.
        /// </summary>
        private t_user Rider()
        {
            var me = cloud.NewMember();
            me.Weight = 70;
            me.FTP = 250;
            return me;
        }

        /// <summary>The position stand-in where MapUDPService looks for it (port 11001 is fixed there).</summary>
        private static Relay StartPositionServer()
        {
            // The service reads its endpoint from ConfigHelper.TcpAddress, so the relay is started
            // on that same address.
            ConfigHelper.TcpAddress = new IPEndPoint(IPAddress.Loopback, 11001);
            var relay = new Relay(ConfigHelper.TcpAddress);
            relay.Start();
            return relay;
        }

        /// <summary>
        /// Up to 50 tries, 100 ms apart (about 5 s). Returns null on timeout so the following
        /// Assert.NotNull reports the failure.
        /// </summary>
        private static T Eventually<T>(Func<T> find) where T : class
        {
            for (var i = 0; i < 50; i++)
            {
                var found = find();
                if (found != null) return found;
                Thread.Sleep(100);
            }
            return null;
        }

        private static List<ReceiveMsgModel> Received(NetworkStream stream)
        {
            var text = new StringBuilder();
            var buffer = new byte[4096];
            // Reads only what has already arrived. The caller waits before calling so the
            // service's send can reach the socket.
            while (stream.DataAvailable)
            {
                text.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            }
            // Messages are separated by '|'. Parse returns null for pieces that are not messages,
            // such as the empty piece after the last separator, and those are dropped.
            return text.ToString().Split('|').Select(ReceiveMsgModel.Parse).Where(m => m != null).ToList();
        }

        /// <summary>A ride of the given samples (km/h), one a second, as the ride loop records them.</summary>
        private static Single Ridden(Route route, SelectParamModel param, params double[] speeds)
        {
            var ride = new Single(route, param);
            ride.recorderData.CyclingState = CyclingStateEnum.Cycling;
            double distance = 0;
            foreach (var speed in speeds)
            {
                // One sample per second, so a speed in km/h adds speed / 3600 km. For example, 36
                // km/h adds 0.01 km per sample.
                distance += speed / 3600;
                ride.recorderData.RiderDatas.Add(new TargetData { Ticks = ++ride.Ticks, _Power = 200, _Speed = speed, _Distance = distance, _Cadence = 90, _HeartRate = 140 });
            }
            // EndDistance is the summed distance, so the saved record finishes where its samples
            // do.
            ride.recorderData.EndDistance = distance;
            return ride;
        }

        /// <summary>Another member's saved ride; its ranking id.</summary>
        private string RideOfAnother(Route route, params double[] speeds)
        {
            // Makes a new member current, so the saved ride belongs to them. Callers then call
            // Rider() again to ride as someone else.
            Rider();
            var param = new SelectParamModel { RouteId = 1 };
            return Ridden(route, param, speeds).SaveData(param, "", 0, null, null).data.RankingId.ToString();
        }

        [Fact]
        public void Map1_OnTheHubEachRiderSeesTheOtherOnTheChannel()
        {
            var other = cloud.NewMember();
            var me = Rider();
            using (StartPositionServer())
            using (var rider = new TcpClient())
            {
                rider.Connect(IPAddress.Loopback, 11001);
                var stream = rider.GetStream();
                MapUDPService.Init();
                try
                {
                    var theirs = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(new MsgModel
                    {
                        RouteId = 1, MemberId = other.Id, Point = new[] { 30.251, 120.102 }, EndDistance = 0.3, PreDistance = 0.29, Speed = 31.5, WeightKg = 2.5, CommandType = 1, V = 1
                    }));
                    // The message is resent on every try, because the service may join the channel
                    // after the first write. The loop stops once the other member shows as online
                    // on route 1.
                    var seen = Eventually(() =>
                    {
                        stream.Write(theirs, 0, theirs.Length);
                        return MapUDPService.GetOnlineUsers(1).FirstOrDefault(u => u.Id == other.Id);
                    });
                    Assert.NotNull(seen);
                    Assert.Equal(other.Nickname, seen.Name);
                    Assert.Equal(0.3, seen.EndDistance);
                    Assert.Equal(31.5, seen.Speed);
                    // Riders are grouped per route, so route 2 has no one.
                    Assert.Empty(MapUDPService.GetOnlineUsers(2));

                    var mine = Eventually(() =>
                    {
                        // Resent on every try for the same reason: the relay only forwards once
                        // the service's connection is in place. The 100 ms pause lets the message
                        // arrive before Received reads.
                        MapUDPService.Send(1, me.Id, new[] { 30.25, 120.103 }, false, false, 0.5, true, 1, 28, false, 0.49, 2.9);
                        Thread.Sleep(100);
                        return Received(stream).FirstOrDefault(m => m.MemberId == me.Id);
                    });
                    Assert.NotNull(mine);
                    Assert.Equal(1, mine.RouteId);
                    Assert.Equal(new[] { 30.25, 120.103 }, mine.Point);
                    Assert.Equal(0.5, mine.EndDistance);
                    Assert.Equal(2.9, mine.WeightKg);
                }
                finally
                {
                    // Closes the channel even when an assert fails, so the next test can use port
                    // 11001.
                    MapUDPService.Dispose();
                }
            }
        }

        [Fact]
        public void Map1_AMessageSplitAcrossTwoReadsStillPlacesTheRider()
        {
            var other = cloud.NewMember();
            Rider();
            ConfigHelper.TcpAddress = new IPEndPoint(IPAddress.Loopback, 11001);
            // Here the test itself plays the position server on the fixed port. That gives it
            // control over how the bytes are split.
            var server = new TcpListener(ConfigHelper.TcpAddress);
            server.Start();
            try
            {
                MapUDPService.Init();
                using (var channel = server.AcceptTcpClient())
                {
                    var stream = channel.GetStream();
                    // The same kind of rider message in its comma form, ended by '|'.
                    var message = Encoding.ASCII.GetBytes($"1,{other.Id},30.251:120.102,0,31.5,0.29,0.3,2.5,0,0|");
                    // The first 20 bytes and a 500 ms pause make the service read a partial
                    // message before the rest arrives.
                    stream.Write(message, 0, 20);
                    Thread.Sleep(500);
                    stream.Write(message, 20, message.Length - 20);
                    var seen = Eventually(() => MapUDPService.GetOnlineUsers(1).FirstOrDefault(u => u.Id == other.Id));
                    Assert.NotNull(seen);
                    Assert.Equal(0.3, seen.EndDistance);
                    Assert.Equal(31.5, seen.Speed);
                }
            }
            finally
            {
                MapUDPService.Dispose();
                server.Stop();
            }
        }

        [Fact]
        public void Map2_ARideStartsInEachModeOnTheCloudRoute()
        {
            Rider();
            var route = RouteFactory.GetNewInstance(1);
            // The other member's ride, at 30 km/h for three seconds, is saved here. It becomes the
            // review ghost below.
            var ridden = RideOfAnother(route, 30, 30, 30);
            var me = Rider();
            // Route 1 on the stub is just under 2 km. Several tests rely on this for their
            // distances.
            Assert.InRange(route.TotalDistance, 1.9, 2.0);

            var resumed = new Single(route, new SelectParamModel { RouteId = 1, EndDistance = 0.5, ContinueMark = "mark", ContinueIndex = 2 });
            // Resuming from a continue mark puts the ride in Prepare, with the current member as
            // its only rider.
            Assert.Equal(CyclingStateEnum.Prepare, resumed.recorderData.CyclingState);
            Assert.True(resumed.riders.Single().IsSelf);

            // The chosen online rider is not on the channel, so the ride joins at the start.
            var online = new OnlineModel(route, new SelectParamModel { RouteId = 1, OnlineUserId = -5, EndDistance = 0.7 });
            // Rider -5 is not on the channel, so the requested 0.7 km is dropped and the ride
            // starts at 0.
            Assert.Equal(0, online.recorderData.EndDistance);

            var stage = new GlobalCyclingModel(route, new SelectParamModel { RouteId = 1, CompetitionId = 1, ContinueIndex = 0, ContinueMark = "stage", EndDistance = 1.2, GlobalCyclingId = 3 });
            // A stage with ContinueIndex 0 starts at index 1.
            Assert.Equal(1, stage.recorderData.ContinueIndex);

            var review = new Review(route, new SelectParamModel { RouteId = 1, RankingsId = new List<string> { ridden } });
            var ghost = (ReviewRiderModel)review.riders.Single(r => !r.IsSelf);
            Assert.NotEqual(me.Id, ghost.UserId);
            // The ghost carries all three saved samples of the other member's ride.
            Assert.Equal(3, ghost.record.Length);

            // The race itself (CompetitionModel) holds the UI helper; its detail decides the start.
            var race = new MapCompetitionService().GetById(1);
            Assert.True(race.result, race.errMsg);

            // CyclingController.Init builds the model of the mode it parses from the page's name
            // (ParseEnum): each name it accepts is the mode of one of the five models.
            Assert.Equal(new[] { resumed.Mode, online.Mode, review.Mode, CyclingModel.Competition, stage.Mode },
                Enum.GetNames(typeof(CyclingModel)).Select(name => name.ParseEnum<CyclingModel>()).ToArray());
        }

        [Fact]
        public void Map3_TheRideLoopTakesSpeedFromPowerAndPlacesTheRiderAlongTheRoute()
        {
            Rider();
            var route = RouteFactory.GetNewInstance(1);
            var ride = new Single(route, new SelectParamModel { RouteId = 1 });
            ride.recorderData.CyclingState = CyclingStateEnum.Cycling;
            var sample = new TargetData { _Power = 200 };
            ride.Tick(sample);
            // At 200 W on the first point's grade, the tick sets a speed between 30 and 45 km/h.
            // It is exactly what CalculateSpeed gives for these arguments.
            Assert.InRange(sample._Speed, 30, 45);
            Assert.Equal(CalculateSpeedHelper.CalculateSpeed(0, 0, 200), sample._Speed);
            Assert.Equal(route.JsonData.List[0].Grade, ride.recorderData.SlopeGrade);
            var coasting = new TargetData { _Power = 0 };
            ride.Tick(coasting);
            // Zero power gives zero speed on this tick.
            Assert.Equal(0, coasting._Speed);

            var line = new TurfHelper(route.JsonData.List.Select(d => d.Point));
            var first = line.Along(0);
            Assert.Equal(route.JsonData.List[0].Point, new[] { first.Latitude, first.Longitude });
            // Point distances are in metres and Along takes km, hence the /1000. One segment's
            // length along the line lands on the second point.
            var second = line.Along(route.JsonData.List[0].Distance / 1000);
            Assert.Equal(route.JsonData.List[1].Point[0], second.Latitude, 6);
            Assert.Equal(route.JsonData.List[1].Point[1], second.Longitude, 6);
            // A distance beyond the route's end is clamped to the last point.
            var end = line.Along(route.TotalDistance + 1);
            Assert.Equal(route.JsonData.List.Last().Point, new[] { end.Latitude, end.Longitude });
        }

        [Fact]
        public void Map4_SlopeModeReportsTheRouteGradeUnderTheRider()
        {
            Rider();
            var route = RouteFactory.GetNewInstance(1);
            // The loop climbs first and comes down in the middle.
            var climb = route.GetPatchByIndex(route.GetStepIndex(0.05), false);
            Assert.Equal(route.JsonData.List[0].Grade, climb);
            Assert.InRange(climb, 1.5, 2.0);
            // At 1.0 km the grade is negative, on the way down.
            Assert.True(route.GetPatchByIndex(route.GetStepIndex(1.0), false) < 0);

            var slope = new Single(route, new SelectParamModel { RouteId = 1, EndDistance = 0.05 });
            // In Track mode the tick reports the grade at the rider's position. The ride starts at
            // 0.05 km, so that is the climb grade read above.
            slope.recorderData.SendDataMode = SendDataMode.Track;
            slope.recorderData.CyclingState = CyclingStateEnum.Cycling;
            slope.Tick(new TargetData { _Power = 200 });
            Assert.Equal(climb, slope.recorderData.SlopeGrade);
        }

        [Fact]
        public void Map3_AtItsFinishARideKeepsItsDistanceAndAStageAsksThePageForTheNextOnce()
        {
            Rider();
            var route = RouteFactory.GetNewInstance(1);
            var page = new Page();
            CefBrowserPool.SetFrame(BrowserWindow.Cycling, page);

            // Two samples at 36 km/h give an EndDistance of 0.02 km.
            var ride = Ridden(route, new SelectParamModel { RouteId = 1 }, 36, 36);
            ride.SetStopState();
            // Once stopped, a further tick with power does not move the rider: the distance stays
            // at the recorded end.
            Assert.Equal(ride.recorderData.EndDistance, ride.Ride(new TargetData { _Power = 200 }));

            var stage = new Stage(route, new SelectParamModel { RouteId = 1, CompetitionId = 7, GlobalCyclingId = 3 });
            stage.recorderData.CyclingState = CyclingStateEnum.Cycling;
            stage.recorderData.IsCompleted = true;
            // Three ticks of a completed stage produce only one request to the page.
            for (var i = 0; i < 3; i++) stage.Tick();
            // The wait gives the script evaluation time to reach the page before the queue is
            // checked.
            Thread.Sleep(1500);
            Assert.Equal(new[] { "GlobalContinueCyclingFunc(7)" }, page.Scripts);
        }

        [Fact]
        public void Map5_PausingAndSavingARideUploadsItsMetricsAndFileAndGivesTheRanking()
        {
            Rider();
            var route = RouteFactory.GetNewInstance(1);
            var param = new SelectParamModel { RouteId = 1 };
            // Nothing ridden: nothing is written or sent.
            var empty = new Single(route, param).SaveData(param, "", 0, null, null);
            Assert.True(empty.result);
            Assert.Null(empty.data);

            // 60 samples at 36 km/h make 0.6 km, one line per sample in the saved file.
            var ride = Ridden(route, param, Enumerable.Repeat(36.0, 60).ToArray());
            ride.SetStopState();
            Assert.Equal(CyclingStateEnum.Stop, ride.recorderData.CyclingState);
            var saved = ride.SaveData(param, "", 7, "1234,17", 3);
            Assert.True(saved.result, saved.errMsg);
            Assert.True(saved.data.RankingId > 0);
            Assert.True(ride.recorderData.Saved);
            var file = Directory.GetFiles(FileHelper.GetDataDire("MapWorkoutRecords"), "*.txt").Single();
            Assert.Equal(60, File.ReadAllLines(file).Length);

            var record = JObject.Parse(new MapWorkoutService().GetResponseFromServer($"MapRecord/v1/GetById?rankingId={saved.data.RankingId}", null, "get"));
            Assert.Equal(Path.GetFileName(file), (string)record["RecordFileName"]);
            Assert.Equal(200, (double)record["AveragePower"]);
            Assert.Equal(200, (double)record["NormalizedPower"]);
            // IF is 200 W over the current member's FTP of 250.
            Assert.Equal(0.8, (double)record["IF"]);
            // 60 s at IF 0.8 over an FTP of 250: 60*200*0.8/(250*3600)*100.
            Assert.Equal(1.07, (double)record["Tss"]);
            // 0.6 km over a route of 1.9 to 2.0 km is about 0.3.
            Assert.Equal(0.3, (double)record["Progress"]);
            Assert.Equal(90, (double)record["AverageCadence"]);
            Assert.Equal(140, (double)record["MaxHeartRate"]);
            Assert.Equal(60, (int)record["Ticks"]);
            Assert.Equal("Single", (string)record["Mode"]);
            // DeviceNumber is stored exactly as the string passed to SaveData.
            Assert.Equal("1234,17", (string)record["DeviceNumber"]);
            Assert.Equal(60, ((JArray)record["RecordData"]).Count);
        }

        [Fact]
        public void Map6_AReviewRaceRanksTheRiderAgainstTheGhostOfASavedRide()
        {
            var route = RouteFactory.GetNewInstance(1);
            // Ten seconds at 36 km/h: the ghost's record goes up to 0.1 km.
            var ridden = RideOfAnother(route, Enumerable.Repeat(36.0, 10).ToArray());
            var me = Rider();
            var review = new Review(route, new SelectParamModel { RouteId = 1, RankingsId = new List<string> { ridden } });
            var ghost = (ReviewRiderModel)review.riders.Single(r => !r.IsSelf);

            review.recorderData.CyclingState = CyclingStateEnum.Cycling;
            review.Ticks = 5;
            review.recorderData.EndDistance = 0.04;
            var ranking = review.Frame().Ranking;
            Assert.Equal(2, ranking.myranking);
            Assert.Equal(new[] { ghost.UserId, me.Id }, ranking.sort.Select(r => r.UserId));
            // The ghost is at 0.06 km after its sixth second: 20 m ahead.
            Assert.Equal(20, ranking.sort[0].Near);
            Assert.Equal(0, ranking.sort[1].Near);

            // Past the end of its record the ghost stays at its last distance.
            review.Ticks = 30;
            review.recorderData.EndDistance = 0.2;
            ranking = review.Frame().Ranking;
            Assert.Equal(1, ranking.myranking);
            // The ghost stops at 0.1 km while the rider is at 0.2 km: (0.1 − 0.2) km = −100 m.
            Assert.Equal(-100, ranking.sort[1].Near);
        }

        [Fact]
        public void Map6_AReviewOfTheRidersOwnRecordRanksTheLiveRiderApartFromIt()
        {
            var route = RouteFactory.GetNewInstance(1);
            var me = Rider();
            var param = new SelectParamModel { RouteId = 1 };
            var mine = Ridden(route, param, Enumerable.Repeat(36.0, 10).ToArray()).SaveData(param, "", 0, null, null).data.RankingId.ToString();
            var review = new Review(route, new SelectParamModel { RouteId = 1, RankingsId = new List<string> { mine } });

            review.recorderData.CyclingState = CyclingStateEnum.Cycling;
            review.Ticks = 5;
            review.recorderData.EndDistance = 0.04;
            var ranking = review.Frame().Ranking;
            // The rider's own saved record and the live rider are ranked as two entries, both with
            // the rider's id.
            Assert.Equal(new[] { me.Id, me.Id }, ranking.sort.Select(r => r.UserId));
            Assert.Equal(2, ranking.myranking);
            Assert.Equal(0.06, ranking.sort[0].TotalTime);
            Assert.Equal(20, ranking.sort[0].Near);
            Assert.Equal(0.04, ranking.sort[1].TotalTime);
            Assert.Equal(0, ranking.sort[1].Near);
        }

        [Fact]
        public void Map7_ARecordIsShownWithItsSpeedColoursAndCanBeDeleted()
        {
            Rider();
            var route = RouteFactory.GetNewInstance(1);
            var param = new SelectParamModel { RouteId = 1 };
            // Samples at 18, 18, 36 and 36 km/h sum to 0.03 km.
            var rankingId = Ridden(route, param, 18, 18, 36, 36).SaveData(param, "", 0, null, null).data.RankingId;
            var service = new MapWorkoutService();

            var record = JObject.Parse(service.GetResponseFromServer($"/MapRecord/v1/GetById?rankingId={rankingId}", null, "get"));
            var samples = JsonConvert.DeserializeObject<List<TargetData>>(record["RecordData"].ToString());
            var buckets = new MapSpeedRange().GetSpeedRange(samples, (double)record["TotalDistance"]);
            Assert.Equal(new[] { "#61ff05", "#ff003c", "#0094fc" }, buckets.Select(b => b.Color));
            Assert.Equal(0.005, buckets[0].Precent);
            Assert.Equal(1, buckets.Last().Precent);

            Assert.True(service.DeleteServerRecordCyclingData(Guid.Parse((string)record["Id"])));
            // Once the record is deleted, reading it fails with a WebException.
            Assert.Throws<WebException>(() => service.GetResponseFromServer($"/MapRecord/v1/GetById?rankingId={rankingId}", null, "get"));
            // A second delete of the same id returns false.
            Assert.False(service.DeleteServerRecordCyclingData(Guid.Parse((string)record["Id"])));
        }

        [Fact]
        public void Map7_BestPowerLeavesMissingReadingsOut()
        {
            var powers = new double[] { 200, -1, 200, 200, 200, 200 };
            var samples = powers.Select((power, i) => new TargetData { Ticks = i + 1, _Power = power }).ToList();
            // With the −1 counted as a reading, any five-sample window would average (800 − 1) / 5
            // = 159.8. The result of 200 shows the missing reading is left out.
            Assert.Equal(new KeyValuePair<int, double>(1, 200), TargetHelper.GetMaxAP(samples, 5));
        }

        [Fact]
        public void Map9_ARaceWhoseDetailFailsToLoadTicksWithoutAStart()
        {
            var route = RouteFactory.GetNewInstance(1);
            var me = Rider();
            // What CompetitionModel's constructor leaves when the race's detail fails to load;
            // the constructor itself shows that error through the UI helper, which needs MainWindow.
            var race = (CompetitionModel)FormatterServices.GetUninitializedObject(typeof(CompetitionModel));
            typeof(BaseCycling).GetProperty("recorderData").SetValue(race, new RecorderDataModel { CurrentUser = me, Competitionid = 99, CyclingState = CyclingStateEnum.Prepare, CurrentRoute = route });
            typeof(BaseCycling).GetProperty("riders").SetValue(race, new List<BaseRider> { new OnlineRiderModel { UserId = me.Id } });
            typeof(BaseCycling).GetField("realRiders", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(race, new List<OutUser>());

            var frame = new OutModel();
            // The method is not public, so it is invoked through reflection.
            typeof(CompetitionModel).GetMethod("BeforeRunAfterPackData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(race, new object[] { frame });
            Assert.False(frame.CanStart);
            Assert.Equal(0, frame.StartCountDown);
            // With no race detail, the frame cannot start, has no countdown, and shows no results.
            Assert.Empty(frame.CompetitionRanking.Results);
        }

        [Fact]
        public void Map8_ThePageServicesProxyTheCloudAndFindTheRiderOffline()
        {
            var me = Rider();
            var service = new MapWorkoutService();
            var route = JObject.Parse(service.GetResponseFromServer("Map/GetMapRouteById?id=1", null, "get"));
            Assert.Equal("Lakeside loop", (string)route["data"]["Name"]);
            // ElevationPath from the route's data is passed back as a file request. It returns the
            // profile of 21 points.
            var profile = service.GetResponseFromServer(route["data"]["ElevationPath"].ToString(), null, "file");
            Assert.Equal(21, JsonConvert.DeserializeObject<MapDataModel>(profile).List.Count);
            var users = JObject.Parse(service.GetResponseFromServer("Map/GetUserInfoByIds", new[] { me.Id }, "post"));
            Assert.Equal(me.Nickname, (string)users["data"][0]["Name"]);

            // Offline, Baidu's IP location fails quietly and the place search of the cloud is used.
            Assert.Null(WebServiceHelper.GetBaiduIpToLocation());
            // The place search is answered by the cloud stub, which gives the result checked
            // below.
            var place = WebServiceHelper.GetLocationByText(new BMapQuery { output = "json", query = "Lakeside" });
            Assert.Equal("ok", place.message);
            Assert.Equal(30.25, place.results[0].location.lat);
            Assert.Equal(120.1, place.results[0].location.lng);
        }
    }
}
