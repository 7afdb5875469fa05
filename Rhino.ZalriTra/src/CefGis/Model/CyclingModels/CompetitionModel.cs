/*
 * Runs a timed group race on a route, and the ride cannot be paused. The constructor builds the
 * recorder, resumes from a given distance if one is passed, adds the local rider and loads the
 * competition. CanStart, StartCountdown and EndCountDown work out the race window from the
 * competition times, its close time and the first finish. On each tick, Run sets currentDistance
 * before the base builds the frame. BeforeRunAfterPackData then adds the countdowns, rebuilds the
 * other riders from the competition's UDP online list, ranks them with distance gaps and, once
 * results exist, attaches the server's final ranking list.
 */
using CefSharp;
using GeoJSON.Net.Geometry;
using GeoJSON.Net.Helpers;
using Newtonsoft.Json;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Model = Rhino.ZalriTra.Model;
using RouteModel = Rhino.ZalriTra.CefGis.Model.RouteModels.Route;
using ReviewRider = Rhino.ZalriTra.CefGis.Model.RiderModels.ReviewRiderModel;
using Rhino.ZalriTra.Services.Helper;

namespace Rhino.ZalriTra.CefGis.Model.CyclingModels
{
    public class CompetitionModel : BaseCycling
    {
        MapCompetitionService mapCompetitionService;
        //当前比赛信息
        MapCompetition mapCompetition;
        /// <summary>
        /// Cached final ranking from the server. It is fetched again only under the conditions
        /// checked in BeforeRunAfterPackData.
        /// </summary>
        List<CompetitionRankingResultModel> mapWorkoutRecordRankings = new List<CompetitionRankingResultModel>();
        /// <summary>
        /// Taken from the server, or set to the time an online rider is first seen completed. It
        /// starts the close countdown in EndCountDown.
        /// </summary>
        DateTime? FirstEndTime;
        public override bool CanPause => false;
        /// <summary>
        /// Shows time since the competition start by the clock, not by Ticks, rounded up to whole
        /// seconds with hours unbounded. For example, 3725.2 s becomes 3726, shown as "1:02:06".
        /// Outside the race window it shows 00:00:00.
        /// </summary>
        protected override string ShowTime
        {
            get
            {
                if (this.CanStart())
                {
                    var span = TimeSpan.FromSeconds(Math.Ceiling((Now - mapCompetition.StartTime).TotalSeconds));
                    return $"{(int)span.TotalHours}:{span:mm}:{span:ss}";
                }
                return "00:00:00";
            }
        }

        public CompetitionModel(RouteModel route1, SelectParamModel param) : base(route1, CyclingModel.Competition)
        {
            mapCompetitionService = new MapCompetitionService();

            // ContinueIndex is one more than the previous part, and a new ContinueMark is made
            // when none is passed. The ride starts in Prepare at the given distance.
            recorderData = new RecorderDataModel()
            {
                CurrentUser = PubCommData.CurrentUser,
                Competitionid = param.CompetitionId,
                ContinueIndex = param.ContinueIndex == null ? 0 : param.ContinueIndex.Value + 1,
                ContinueMark = param.ContinueMark == null ? Guid.NewGuid().ToString() : param.ContinueMark,
                EndDistance = param.EndDistance == 0 ? 0 : param.EndDistance,
                IsCompleted = false,
                IsNeedRanking = true,
                CyclingState = CyclingStateEnum.Prepare,
                CurrentRoute = this.route,
                CurrentRouteStartDistance = param.EndDistance == 0 ? 0 : param.EndDistance,
            };
            IsRecord = true;
            riders = new List<RiderModels.BaseRider>();

            var me = new RiderModels.OnlineRiderModel
            {
                NickName = PubCommData.CurrentUser.Nickname,
                UserId = PubCommData.CurrentUser.Id,
                WxHeadImg = PubCommData.CurrentUser.WxHeadImg,
                EndDistance = param.EndDistance == 0 ? 0 : param.EndDistance
            };
            // A resumed rider starts at its previous distance along the route, and a new rider
            // starts at the route's stored start point.
            if (recorderData.CurrentRouteStartDistance > 0)
            {
                me.Point = this._turfHelper.Along(param.EndDistance);
            }
            else
            {
                me.Point = new GeographicPosition(route.RouteInstance.Point[0], route.RouteInstance.Point[1]);
            }
            riders.Add(me);
            var re = mapCompetitionService.GetById(param.CompetitionId);
            if (!re.result)
            {
                Rhino.ZalriTra.CefGis.Units.UIHelper.ShowError(re.errMsg);
                // If the competition fails to load, mapCompetition stays null, CanStart always
                // returns false and the start countdown is 0.
                return;
            }
            mapCompetition = re.data;
            FirstEndTime = mapCompetition.FirstEndTime;
        }

        protected override void BeforeRunAfterPackData(OutModel outData)
        {
            outData.CanStart = CanStart();
            outData.StartCountDown = StartCountdown();
            var endCountDown = this.EndCountDown();
            outData.EndCountDown = endCountDown.Item1;
            outData.IsClosed = endCountDown.Item2;
            //排徐数据
            #region 比赛排名
            if (this.FirstEndTime == null)
            {
                // The leader's position is sent only until someone has finished.
                var firstPoint = realRiders.OrderByDescending(w => w.NextDistance).FirstOrDefault();
                if (firstPoint != null)
                    outData.FirstPoint = firstPoint.Point;
            }
            // Stops the ride when the end countdown reaches zero. EndCountDown returns 0 whenever
            // CanStart is false, so a cycling rider is also stopped once the race window closes.
            if (outData.EndCountDown <= 0 && recorderData.CyclingState == CyclingStateEnum.Cycling)
            {
                this.CacheAnimate();
            }


            // Finished riders come first, then the others by distance descending. This order is
            // the live rank.
            var users = MapUDPService.GetOnlineUsers(recorderData.CurrentRoute.RouteInstance.Id)
                .Where(d => d.CompetitionId == recorderData.Competitionid)
                .OrderByDescending(u => u.IsCompleted).ThenByDescending(d => d.EndDistance);
            // Only the local rider is kept. Other riders are rebuilt from the UDP list on each
            // tick.
            riders.RemoveAll(r => !r.IsSelf);
            int index = 0;
            List<CompetitionRankingSortModel> sorts = new List<CompetitionRankingSortModel>();

            bool pastSelf = false;
            if (users.Any())
            {
                // Starts from the frame's own position. The UDP report for the local rider
                // replaces it when one exists.
                var me = new double[] { outData.targetData._Lat, outData.targetData._Lon };
                var self = users.SingleOrDefault(r => r.IsSelf);
                if (self != null)
                    me = self.Point;
                #region 最后一个人结束时计算关闭倒计时及最后一名的经度
                foreach (var u in users)
                {
                    if (u.IsCompleted)
                    {
                        if (FirstEndTime == null)
                        {
                            FirstEndTime = Now;
                        }
                    }
                    if (!u.IsSelf)
                    {
                        //other riders
                        riders.Add(new RiderModels.OnlineRiderModel
                        {
                            NickName = u.Name,
                            UserId = u.Id,
                            WxHeadImg = u.HeadImage,
                            Point = new GeographicPosition(u.Point[0], u.Point[1]),
                            EndDistance = u.EndDistance,
                            PreDistance = u.PreDistance
                        });
                    }
                    // Index is the 1-based live rank.
                    index++;

                    // Points are lat,lon; GetDistances takes lon,lat.
                    var distance = Math.Round(TurfHelper.GetDistances(new double[] { me[1], me[0] }, new double[] { u.Point[1], u.Point[0] }), 2);
                    // Riders listed before the local rider get a positive straight-line gap,
                    // riders after get a negative gap, and the local rider gets 0. For example:
                    // 0.35, 0, -0.2.
                    if (pastSelf)
                    {
                        distance = distance * -1;
                    }
                    if (u.IsSelf)
                    {
                        distance = 0;
                        pastSelf = true;
                    }
                    sorts.Add(new CompetitionRankingSortModel()
                    {
                        Index = index,
                        Name = u.Name,
                        Near = distance,
                        KGWeight = Math.Round(u.WeightKg, 2).ToString(),
                        Speed = Math.Round(u.Speed, 1),
                        CountryImg = ConfigHelper.Host + $"User/GetCountryImg?userid={u.Id}",
                        UserId = u.Id,
                        IsSelf = u.IsSelf
                    });
                }
                #endregion
            }
            List<CompetitionResultModel> results = new List<CompetitionResultModel>();
            // Final results are shown only once this rider has completed or saved, or when the
            // competition already has a record.
            if (recorderData.IsCompleted || recorderData.Saved || this.mapCompetition?.HasRecord == true)
            {
                var rankings = users.Where(d => d.IsCompleted || d.Saved);

                //1、缓存没有数据，或2、自己不存在与缓存数据
                if ((rankings.Any() && rankings.Any(d => mapWorkoutRecordRankings.All(u => u.UserId != d.Id))) || mapWorkoutRecordRankings.All(u => u.UserId != recorderData.BelongUserId))
                {
                    //获取最后结果
                    var rankingResult = mapCompetitionService.GetRankingList(recorderData.Competitionid);
                    if (rankingResult.result)
                        mapWorkoutRecordRankings = rankingResult.data;
                }
                foreach (var u in mapWorkoutRecordRankings)
                {
                    var createTime = "";
                    if (u != null)
                        createTime = u.CreateTime;
                    results.Add(new CompetitionResultModel
                    {
                        Index = u.Index,
                        Name = u.NickName,
                        Weight = u?.Weight ?? 0,
                        WeightKg = u?.WeightKg ?? 0,
                        Power = u?.AveragePower ?? 0,
                        BicycleWeight = u?.BicycleWeight ?? 0,
                        HeartRate = u?.AverageHeartRate ?? 0,
                        DeviceType = u?.DeviceType ?? "",
                        CreateTime = createTime,
                        TripTime = u?.TripTime ?? "",
                        CompleteTime = u?.CompleteTime,
                        Gap = u?.Gap ?? ""
                    });
                }
            }


            // MyRanking is the 1-based place in the live list, and 0 when the local rider is not
            // in it.
            outData.CompetitionRanking = new CompetitionRankingModel()
            {
                Sorts = sorts,
                MyRanking = sorts.FindIndex(n => n.UserId == recorderData.BelongUserId) + 1,
                Total = sorts.Count,
                Results = results
            };
            #endregion
        }

        /// <summary>
        /// While preparing, the rider stays at the resume distance or 0. While cycling, it moves
        /// forward by one second at this tick's speed. In any other state, currentDistance is left
        /// as it was.
        /// </summary>
        protected override void Run(TargetData targetData)
        {
            if (this.recorderData.CyclingState == CyclingStateEnum.Prepare)
            {
                if (this.recorderData.EndDistance != 0)
                {
                    this.currentDistance = this.recorderData.EndDistance;
                }

                else
                {
                    this.currentDistance = 0;
                }
            }
            else if (this.recorderData.CyclingState == CyclingStateEnum.Cycling)
            {
                this.currentDistance = recorderData.EndDistance + SpeedToDistance(targetData._Speed);
            }
            base.Run(targetData);
        }

        /// <summary>
        /// Returns false when the competition did not load, already has a record, or has status 4.
        /// Otherwise it is true only from StartTime up to, but not including, EndTime.
        /// </summary>
        public bool CanStart()
        {
            if (this.mapCompetition == null)
                return false;
            if (this.mapCompetition.HasRecord)
                return false;
            if (this.mapCompetition.Status == 4)
                return false;

            if (this.mapCompetition.StartTime <= Now && this.mapCompetition.EndTime > Now)
                return true;
            return false;
        }

        /// <summary>
        /// Whole seconds until the start, rounded down. The result is negative once StartTime has
        /// passed but CanStart is false.
        /// </summary>
        public int StartCountdown()
        {
            if (this.CanStart() || this.mapCompetition == null)
                return 0;
            else
                return (int)Math.Floor((this.mapCompetition.StartTime - Now).TotalSeconds);
        }

        /// <summary>
        /// Returns the smaller of the time left until EndTime and the time left until FirstEndTime
        /// plus CloseTime minutes, and flags when the close limit is the one used. For example,
        /// with 600 s to the end and a first finish 2 minutes ago with a 5-minute close time, it
        /// returns (180, true).
        /// </summary>
        public (int, bool) EndCountDown()
        {
            if (!CanStart())
                return (0, false);
            int count = (int)Math.Floor((this.mapCompetition.EndTime - Now).TotalSeconds);
            if (FirstEndTime == null)
                return (count, false);
            int closeCount = (int)Math.Floor((FirstEndTime.Value.AddMinutes(this.mapCompetition.CloseTime) - Now).TotalSeconds);
            if (count < closeCount) return (count, false);
            return (closeCount, true);
        }

        /// <summary>
        /// Adds nothing to the base's empty Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
