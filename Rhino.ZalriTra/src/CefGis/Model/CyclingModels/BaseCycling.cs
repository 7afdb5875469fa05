/*
 * Drives one ride on a route tick by tick. RunMain first calls BeforeRun, which sets the tick's
 * power and speed, and then Run, which subclasses extend to move currentDistance forward before
 * calling the base. The base Run builds the page frame in GetSelfTargetData, reports the user's
 * position over UDP, lets subclasses add fields through BeforeRunAfterPackData, and passes the
 * frame to the page's CyclingAnimate function. GetSelfTargetData also advances Ticks and the
 * recorder's distances, marks completion, gathers rider positions, filters them by the map view
 * and interpolates their frame points. Subclasses must set recorderData and riders before the
 * first tick. SetZoom stores the map view used to pick riders, and SaveData stores the record with
 * the stop time, or with the current time if the ride was never stopped.
 */
using CefSharp;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Rhino.ZalriTra.CefGis.Controllers;
using Rhino.ZalriTra.CefGis.Model.RiderModels;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RouteModel = Rhino.ZalriTra.CefGis.Model.RouteModels.Route;
using TimeHelper = Rhino.ZalriTra.CefGis.Units.TimeHelper;

namespace Rhino.ZalriTra.CefGis.Model.CyclingModels
{
    public abstract class BaseCycling
    {
        internal MapWorkoutService service = new MapWorkoutService();

        /// <summary>
        /// Only BeforeRun takes this lock, so two BeforeRun calls never change the same TargetData
        /// and recorder at once.
        /// </summary>
        private readonly object locker = new object();
        public RouteModel route;
        /// <summary>
        /// Counts recorded ticks. It rises by one per tick only while cycling and not completed.
        /// The base ShowTime formats it as seconds, and review riders use it as their replay index.
        /// </summary>
        public int Ticks;
        protected TurfHelper _turfHelper;
        protected List<OutUser> realRiders;
        public CyclingModel Mode { get; private set; }

        internal bool IsRecord { get; set; }

        public RecorderDataModel recorderData { get; protected set; }

        public List<RiderModels.BaseRider> riders { get; protected set; }
        protected double currentDistance { get; set; }

        /// <summary>
        /// Uses the main window's server clock when there is one and the local clock otherwise.
        /// Start, end and save times all come from here.
        /// </summary>
        public virtual DateTime Now
        {
            get
            {
                if (MainWindow.getInstance().ServerTime == null)
                    return DateTime.Now;
                return MainWindow.getInstance().ServerTime.GetDateTime();
            }
        }

        public virtual bool CanPause => true;

        protected virtual string ShowTime => TimeHelper.FormatSeconds(this.Ticks);

        protected double Zoom { get; private set; }

        protected string Bounds { get; private set; }

        protected GeographicPosition CenterPoint { get; private set; }

        protected DateTime? EndTime { get; set; }

        public BaseCycling(RouteModel route, CyclingModel cyclingModel)
        {
            this.route = route;
            Mode = cyclingModel;
            // Every Along call maps a distance on this line of route points to a map position.
            _turfHelper = new TurfHelper(route.JsonData.List.Select(d => d.Point));
        }

        /// <summary>
        /// Empty in the base. It runs after the frame is built, with realRiders filled, and before
        /// the frame is sent, so subclasses can add fields or change the riders.
        /// </summary>
        protected virtual void BeforeRunAfterPackData(OutModel outData)
        {

        }

        /// <summary>
        /// Sets the speed that Run uses to move forward. When no device is needed, the configured
        /// test power replaces the measured power.
        /// </summary>
        protected virtual void BeforeRun(TargetData targetData)
        {
            lock (locker)
            {
                //如果不需要连接设备，则使用测试功率
                if (!ConfigHelper.IsNeedContectedToDevice)
                {
                    targetData._Power = ConfigHelper.TestPower;
                }

                //如果状态是骑行毫秒数是0，那么才设置开始时间
                if (recorderData.CyclingState == CyclingStateEnum.Cycling && Ticks == 0)
                {
                    recorderData.StartTime = Now;
                }

                // Looks up the step at the distance reached by the last tick, because this tick's
                // distance has not been computed yet.
                var stepStart = route.GetStepIndex(recorderData.EndDistance);
                var stepElev = route.GetElevationByIndex(stepStart);
                var stepPatch = route.GetPatchByIndex(stepStart, false, recorderData.EndDistance);
                // In Server mode, the speed includes the step's elevation and grade. In the other
                // mode the speed is computed as on flat ground, and the grade goes to the recorder
                // instead.
                if (recorderData.SendDataMode == SendDataMode.Server)
                {
                    targetData._Speed = CalculateSpeedHelper.CalculateSpeed(stepElev, stepPatch, targetData._Power);
                }
                else
                {
                    targetData._Speed = CalculateSpeedHelper.CalculateSpeed(0, 0, targetData._Power);
                    //当前爬坡量为传的前端坡度值
                    recorderData.SlopeGrade = stepPatch;
                }
                // Zero power always gives zero speed, whatever CalculateSpeed returns.
                if (targetData._Power == 0)
                {
                    targetData._Speed = 0;
                }
            }
        }

        /// <summary>
        /// Exits at once when baseExit is set. The order matters: the frame build adds the newest
        /// sample that the position report reads, and the frame is sent before CacheAnimate stops
        /// the ride.
        /// </summary>
        protected virtual void Run(TargetData targetData)
        {
            if (BaseController.baseExit)
            {
                return;
            }

            var outData = GetSelfTargetData(targetData);


            SendUserPositionToServer();

            BeforeRunAfterPackData(outData);

            // The object is serialized to JSON and then wrapped as a single-quoted JavaScript
            // string literal, so CyclingAnimate receives a string rather than an object.
            CallJs($"CyclingAnimate({JsonConvert.ToString(JsonConvert.SerializeObject(outData), '\'')})");
            if (recorderData.IsCompleted)
            {
                CacheAnimate();
            }
        }

        /// <summary>
        /// Per-tick entry point. BeforeRun must come first because Run and the subclass Run read
        /// the speed it sets.
        /// </summary>
        public void RunMain(TargetData targetData)
        {
            this.BeforeRun(targetData);
            this.Run(targetData);
        }

        /// <summary>
        /// 获取前端参数
        /// </summary>
        /// <returns></returns>
        private OutModel GetSelfTargetData(TargetData targetData)
        {
            // Clamping keeps the last frame exactly on the route's end, which keeps progress at or
            // below 100.
            if (currentDistance >= route.TotalDistance)
                currentDistance = route.TotalDistance;

            targetData._Distance = currentDistance;
            // PreDistance keeps last tick's EndDistance. When not cycling, EndDistance is not
            // updated, so the two stay equal and online riders are drawn without movement.
            recorderData.PreDistance = recorderData.EndDistance;

            // Frames are still built while preparing, stopped or completed, but only cycling ticks
            // are counted and recorded.
            if (recorderData.CyclingState == CyclingStateEnum.Cycling && !recorderData.IsCompleted)
            {
                //地图动画下一次的毫秒数
                Ticks++;
                targetData.Ticks = Ticks;
                recorderData.EndDistance = currentDistance;
                //计算过之后，把计算出来的距离放入dataModel中
                recorderData.RiderDatas.Add(targetData);
                // Reaching the route end marks completion. Run then calls CacheAnimate, which
                // stops the ride.
                if (recorderData.EndDistance >= route.TotalDistance)
                {
                    recorderData.IsCompleted = true;
                    EndTime = Now;
                }
            }

            //计算百分比
            var progress = currentDistance * 100.0 / route.TotalDistance;

            //记录一下下标，后面需要传爬坡床给前端
            var distanceStep = route.GetStepIndex(currentDistance);

            // Rebuilt every tick from riders. Subclasses read it in BeforeRunAfterPackData.
            realRiders = new List<OutUser>();

            // Online riders move from PreDistance to the current distance. Review riders are
            // placed by the tick count.
            riders.ForEach(r =>
            {
                if (r.riderType == RiderType.Online)
                {
                    realRiders.Add(((OnlineRiderModel)r).GetOutUser(recorderData.PreDistance, currentDistance, _turfHelper, this.recorderData.CyclingState));
                }
                else if (r.riderType == RiderType.Review)
                {
                    var reviewRider = ((ReviewRiderModel)r);
                    realRiders.Add(reviewRider.GetOutUser(Ticks, _turfHelper));
                }
            });

            OutModel outModel = new OutModel();
            //界面显示的玩家数
            var shownRiderCount = 30;
            // Riders are filtered to the view only when zoomed in past 14 and bounds are known.
            // Otherwise every rider is sent.
            if (Zoom > 14 && !string.IsNullOrWhiteSpace(Bounds))
            {
                outModel.baseRiders = new List<OutUser>();
                // First throws when no rider is flagged IsSelf, so the local rider must always be
                // in riders.
                var me = realRiders.First(r => r.IsSelf);
                outModel.baseRiders.Add(me);
                // Bounds is a list of "x,y" pairs split by ';'. Blank pieces, such as after a
                // trailing ';', are skipped. Each pair is tested with Inside against longitude,
                // latitude.
                string[] points = Bounds.Split(';');
                List<double[]> ps = new List<double[]>();
                foreach (var point in points)
                {
                    if (!string.IsNullOrWhiteSpace(point))
                        ps.Add(new double[] { double.Parse(point.Split(',')[0]), double.Parse(point.Split(',')[1]) });
                }

                // Sorted with the farthest rider first.
                var otherRidersInView = realRiders.Where(r => !r.IsSelf && TurfHelper.Inside(ps, new double[] { r.Point.Longitude, r.Point.Latitude }))
                    .OrderByDescending(r => r.NextDistance);
                // With more than 30 riders in view, the frame keeps the 10 leaders, the 30 closest
                // to the local rider and the 10 last. It drops repeated UserIds, so at most 51
                // riders go out, self included.
                if (otherRidersInView.Count() > shownRiderCount)
                {
                    var pickedRiders = otherRidersInView.Take(10).ToList();
                    pickedRiders.AddRange(otherRidersInView.Where(r => !r.IsSelf).OrderBy(r => Math.Abs(me.NextDistance - r.NextDistance)).Take(shownRiderCount));
                    pickedRiders.AddRange(otherRidersInView.Reverse().Take(10));
                    foreach (var r in pickedRiders)
                    {
                        //这里有可能处理相等，中间一部分是距离比较近的
                        if (!outModel.baseRiders.Any(d => d.UserId == r.UserId))
                            outModel.baseRiders.Add(r);
                    }
                }
                else
                {
                    // With 30 or fewer riders in view, all of them are sent, the closest first.
                    var closestRiders = otherRidersInView.Where(r => !r.IsSelf).OrderBy(r => Math.Abs(me.NextDistance - r.NextDistance));
                    outModel.baseRiders.AddRange(closestRiders);
                }
            }
            else
            {
                outModel.baseRiders = realRiders;
            }

            // Counts the riders that moved this tick. This decides how much detail each one gets
            // below.
            var showCount = outModel.baseRiders.Where(d => d.PreDistance != d.NextDistance).Count();

            //计算LoD
            foreach (var r in outModel.baseRiders)
            {
                if (r.IsSelf)
                {
                    // Only the local rider gets a bearing.
                    r.Bearing = GetBearing(r.PreDistance, r.NextDistance);
                }
                r.NextFrameArray = new List<double[]>();
                if (showCount > 30 && !r.IsSelf)
                {
                    r.NextFrameArray.Add(new double[] { r.Point.Longitude, r.Point.Latitude });
                }
                else if (r.NextDistance == r.PreDistance)
                {
                    r.NextFrameArray.Add(new double[] { r.Point.Longitude, r.Point.Latitude });
                }
                else
                {
                    var jiange = (r.NextDistance - r.PreDistance) / 30;
                    double next = r.PreDistance;
                    while (next < r.NextDistance)
                    {
                        GeographicPosition p2 = this._turfHelper.Along(next);
                        r.NextFrameArray.Add(new double[] { p2.Longitude, p2.Latitude });
                        next = next + jiange;
                    }
                }
            }

            outModel.Seconds = ShowTime;
            // Rounded to one decimal and capped at 100.
            outModel.progress = Math.Round(progress > 100 ? 100 : progress, 1);
            outModel.Elevation = route.GetElevationByIndex(distanceStep);
            outModel.EleIndex = distanceStep;
            var p = this._turfHelper.Along(currentDistance);

            targetData._Lat = p.Latitude;
            targetData._Lon = p.Longitude;
            outModel.targetData = targetData;
            var currentPatch = route.GetPatchByIndex(distanceStep, false);
            outModel.SlopeGrade = Math.Round(currentPatch, 3);

            var nextPatch = route.GetPatchByIndex(distanceStep + 1, false);
            outModel.ChartSymbol = new ChartSymbol(currentPatch, nextPatch, route.GetStepToStartDistanceByIndex(distanceStep) - outModel.targetData._Distance * 1000);
            return outModel;
        }

        /// <summary>
        /// Stops the ride, then after a second tells the page to show the play button. The delay
        /// runs on a pool thread so the tick is not blocked.
        /// </summary>
        protected virtual void CacheAnimate()
        {
            // The guard makes this act only once. Later completed ticks find the state already at
            // Stop, so SetPlayStatus is not sent again.
            if (recorderData.CyclingState != CyclingStateEnum.Stop)
            {
                SetStopState();
                Task.Run(() =>
                {
                    Thread.Sleep(1000);
                    CallJs("SetPlayStatus(true)");
                });
            }
        }

        /// <summary>
        /// 停止骑行，给结束时间赋值
        /// </summary>
        public void SetStopState()
        {
            // EndTime is set only on the first move to Stop, so repeat calls keep the first stop
            // time.
            if (recorderData.CyclingState != CyclingStateEnum.Stop)
            {
                recorderData.CyclingState = CyclingStateEnum.Stop;
                EndTime = Now;
            }
        }

        /// <summary>
        /// Sends one of three reports. With recorded samples, it sends the newest sample as online,
        /// with speed and watts per kilogram. With no samples but a resumed distance, it sends the
        /// point at that distance as offline. With neither, it sends the route's first point as
        /// offline. Any exception is swallowed, so a failed send never ends the tick.
        /// </summary>
        private void SendUserPositionToServer()
        {
            try
            {
                if (recorderData.RiderDatas.Any())
                {
                    var targetData = recorderData.RiderDatas.Last();
                    var pre = recorderData.PreDistance;

                    var wattsPerKg = Math.Round(targetData._Power / recorderData.CurrentUser.Weight, 2);


                    MapUDPService.Send(
                        route.RouteInstance.Id,             //路线
                        recorderData.BelongUserId,          //userId
                        new double[] { targetData._Lat, targetData._Lon },       //lat lon
                        recorderData.IsCompleted,           //完成
                        false,                              //是否在路线上
                        recorderData.EndDistance,           //已骑行距离
                        true,                               //isOnline
                        1,                                  //loadApp,   1：vfit
                        targetData._Speed,                  //速度
                        false,                              //是否是主播
                        pre,                                //上一个距离
                        wattsPerKg,
                        recorderData.Competitionid,         //比赛
                        recorderData.Saved);
                }
                else
                {
                    if (recorderData.EndDistance > 0)
                    {
                        var p = this._turfHelper.Along(recorderData.EndDistance);
                        MapUDPService.Send(
                            route.RouteInstance.Id,                     //路线
                            recorderData.BelongUserId,                  //userId
                            new double[] { p.Latitude, p.Longitude },   //lat lon
                            false,                                      //完成
                            false,                                      //是否在路线上
                            0,                                          //已骑行距离
                            false,                                      //isOnline
                            1,                                          //loadApp,   1：vfit
                            0,                                          //速度
                            false,                                      //是否是主播
                            0,                                          //上一个距离
                            0,
                            recorderData.Competitionid,                 //比赛
                            false);
                    }
                    else
                    {
                        MapUDPService.Send(
                            route.RouteInstance.Id,             //路线
                            recorderData.BelongUserId,          //userId
                            route.Point.First().Reverse().ToArray(), //lat lon
                            false,                              //完成
                            false,                              //是否在路线上
                            0,                                  //已骑行距离
                            false,                              //isOnline
                            1,                                  //loadApp,   1：vfit
                            0,                                  //速度
                            false,                              //是否是主播
                            0,                                  //上一个距离
                            0,
                            recorderData.Competitionid,         //比赛
                            false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bounds is kept as a raw string and parsed again on each tick in GetSelfTargetData. The
        /// center text is split on ',' into the GeographicPosition's latitude and longitude.
        /// </summary>
        public void SetZoom(double zoom, string bounds, string centerPoint)
        {
            Zoom = zoom;
            Bounds = bounds;
            CenterPoint = new GeographicPosition(double.Parse(centerPoint.Split(',')[0]), double.Parse(centerPoint.Split(',')[1]));
        }

        /// <summary>
        /// 保存数据，并返回保存结果，服务器id
        /// </summary>
        /// <returns></returns>
        public JsonResult<AddMapRecordResultModel> SaveData(SelectParamModel selectParam, string base64, int manufacturerId,
            string deviceNumber, int? antModelId)
        {
            // Uses the stop time when the ride was stopped, and the current time otherwise.
            var endTime = Now;

            if (EndTime != null)
            {
                endTime = (DateTime)EndTime;
            }


            recorderData.ManufacturerId = manufacturerId;
            recorderData.DeviceNumber = deviceNumber;
            recorderData.AntModelId = antModelId;

            var result = recorderData.SaveData(Mode, selectParam, endTime, base64);

            // Saved becomes true only after a successful save. Every later UDP position report
            // carries it.
            if (result.result)
            {
                recorderData.Saved = true;
            }

            return result;
        }

        /// <summary>
        /// Divides an hourly speed by 3600 to get one second's distance, rounded to 5 decimals away
        /// from zero. For example, 36 gives 0.01.
        /// </summary>
        protected double SpeedToDistance(double speed)
        {
            return Math.Round(speed / 3600.0, 5, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Does nothing when the cycling browser frame is not valid. The script's result is never
        /// awaited, so script errors do not reach this code.
        /// </summary>
        protected void CallJs(string js)
        {
            var frame = CefBrowserPool.GetFrame(BrowserWindow.Cycling);
            if (frame.IsValid)
            {
                //开启异步执行，否则会引起线程锁定
                frame.EvaluateScriptAsync(js).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// When both distances are equal, one is moved by 0.0001 so the two points differ. At 0,
        /// next moves forward; otherwise pre moves back. The bearing runs from the pre point to the
        /// next point.
        /// </summary>
        private double GetBearing(double pre, double next)
        {
            if (pre == next)
            {
                if (next == 0)
                    next = 0.0001;
                else
                    pre = next - 0.0001;
            }
            var p1 = this._turfHelper.Along(pre);
            var p2 = this._turfHelper.Along(next);
            return _turfHelper.Bearing(new double[] { p1.Longitude, p1.Latitude }, new double[] { p2.Longitude, p2.Latitude });
        }

        /// <summary>
        /// Empty in the base, so subclasses that override it can call it safely.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
