/*
 * Replays stored ranking records next to a live ride on one route, so the current user races
 * earlier results from the start. The constructor fetches the records by RankingsId, places the
 * current user and one replay rider per record at the route's first point, and starts recording at
 * distance 0 with ranking needed. Run advances currentDistance in every state except Prepare.
 * BeforeRunAfterPackData builds a leaderboard from the live distance and from each replay's
 * distance at the current tick, ordered by distance, and gives every entry its gap to the live
 * rider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.Model.RiderModels;

namespace Rhino.ZalriTra.CefGis.Model.CyclingModels
{
    /// <summary>
    /// 回顾骑行  最后一名晚上是最终的时间
    /// </summary>
    public class ReviewModel : BaseCycling
    {
        /// <summary>
        /// Each entry becomes one replay rider, and its record array is indexed by tick when
        /// ranking.
        /// </summary>
        public List<MapRecordRanking> rankings;
        /// <summary>
        /// route1 线路
        /// param  设置参数
        /// </summary>
        public ReviewModel(Route route1, SelectParamModel param) : base(route1, CyclingModel.Review)
        {
            // The rankings are fetched here, so the constructor waits for this call before any
            // rider is built.
            rankings =service.GetMapRecordRankingsFromServer(param.RankingsId);
            riders = new List<BaseRider>();
            //自己信息
            riders.Add(new OnlineRiderModel
            {
                NickName = PubCommData.CurrentUser.Nickname,
                UserId = PubCommData.CurrentUser.Id,
                WxHeadImg = PubCommData.CurrentUser.WxHeadImg,
                Point = new GeoJSON.Net.Geometry.GeographicPosition(route.RouteInstance.Point[0], route.RouteInstance.Point[1])
            });
            //回顾骑行排行榜线路信息
            foreach (var item in rankings)
            {
                // Each replay rider starts at the route's first point and carries its record,
                // which the ranking step reads by tick.
                riders.Add(new ReviewRiderModel
                {
                    NickName = item.NickName,
                    UserId = item.UserId,
                    WxHeadImg = item.WxHeadImg,
                    record = item.record,
                     Point = new GeoJSON.Net.Geometry.GeographicPosition(route.RouteInstance.Point[0], route.RouteInstance.Point[1])
                });
            }
            //骑行记录数据
            recorderData = new RecorderDataModel
            {
                CurrentUser = PubCommData.CurrentUser,
                Competitionid = 0,
                ContinueIndex = 0,
                ContinueMark = Guid.NewGuid().ToString(), //上一个骑行记录的 骑行标记
                EndDistance = default(double),//本次骑行起始距离
                PreDistance = 0d,
                IsCompleted = false,
                IsNeedRanking = true,
                CyclingState = CyclingStateEnum.Prepare,
                CurrentRoute = route,
                CurrentRouteStartDistance = 0d //当前路路线的起始距离   回顾骑行 就是0
            };
            IsRecord = true;
        }


        protected override void BeforeRunAfterPackData(OutModel outData)
        {
            // Nothing is ranked on tick 0, so the first frame carries no ranking.
            if (Ticks == 0) { return; }

            List<RankingSortData> RankingSortDataList = new List<RankingSortData>();
            RankingSortData mydata = null;
            foreach (var r in riders)
            {
                // A replayed record of the current user is also IsSelf; it is ranked as a replay.
                if (r.IsSelf && r.riderType != RiderType.Review)
                {
                    // TotalTime holds the live EndDistance rounded to 2 places, so every entry is
                    // compared by distance. The live entry's Ticks is the current tick.
                    RankingSortDataList.Add(mydata = new RankingSortData
                    {
                        UserId = recorderData.BelongUserId,
                        WxHeadImg = r.CircHeadImg,
                        NickName = r.NickName,
                        TotalTime = Math.Round(recorderData.EndDistance, 2),
                        Ticks = Ticks
                    });

                }
                else
                {
                    if (r.riderType == RiderType.Review)
                    {
                        var rr = (ReviewRiderModel)r;
                        // A replay whose record is no longer than the tick has finished. For
                        // example, with a record of length 300 at Ticks 450, it keeps the distance
                        // from its last frame and 300 as Ticks.
                        if (Ticks >= rr.record.Length)
                        {
                            RankingSortDataList.Add(new RankingSortData
                            {
                                UserId = rr.UserId,
                                WxHeadImg = rr.WxHeadImg,
                                NickName = rr.NickName,
                                TotalTime = TargetData.Read(rr.record.Last())._Distance,
                                Ticks = rr.record.Length
                            });
                        }
                        else
                        {
                            // A replay still running uses its distance at index Ticks and leaves
                            // Ticks at its default.
                            RankingSortDataList.Add(new RankingSortData
                            {
                                UserId = rr.UserId,
                                WxHeadImg = rr.WxHeadImg,
                                NickName = rr.NickName,
                                TotalTime = TargetData.Read(rr.record[Ticks])._Distance
                            });
                        }
                    }
                }
            }
            // Entries are sorted by distance descending, with Ticks ascending as the tiebreak: two
            // entries at 5.2 with Ticks 300 and 280 put the 280 entry first.
            RankingSortDataList = RankingSortDataList.OrderByDescending(h => h.TotalTime).ThenBy(n => n.Ticks).ToList();
            // mydata is the live rider's entry; a replayed record of the same user shares its
            // UserId, so the entry itself is looked up rather than the id.
            foreach (var item in RankingSortDataList)
            {
                // Near is the gap to the live rider times 1000, rounded to whole units. An entry
                // at 5.25 against a live 5.20 gets 50, and one behind gets a negative value.
                item.Near =Math.Round((item.TotalTime - mydata.TotalTime) * 1000,0);
            }
            // myranking is the live entry's 1-based place in the sorted list.
            outData.Ranking = new CyclingFrameRankingModel
            {
                sort = RankingSortDataList,
                myranking = RankingSortDataList.IndexOf(mydata) + 1,
            };
            // Outside Cycling, the frame carries the ranking but no rider positions.
            if (recorderData.CyclingState != CyclingStateEnum.Cycling)
            {
                outData.baseRiders = null;
            }
        }

        protected override void Run(TargetData targetData)
        {
            // The moved distance is worked out first and then replaced while in Prepare. Other
            // states, including Stop, keep advancing.
            currentDistance = recorderData.EndDistance + SpeedToDistance(targetData._Speed);
            if (recorderData.CyclingState == CyclingStateEnum.Prepare)
            {  //准备状态 距离保持之前
                currentDistance = recorderData.EndDistance;
            }
            // The base Run is called after currentDistance is settled for this frame.
            base.Run(targetData);
        }


    }
}
