/*
 * Sets up and runs a practice ride on one route. The constructor fills the ride record, starting
 * at zero or at the distance carried in param. It places the current user as the first rider at
 * that point along the route. Each Run call moves the distance forward from the tick's speed, or
 * holds it while preparing or stopped. It then rebuilds the other riders from the online users on
 * the same route and passes on to the base Run, which works with the shared recorderData, riders
 * and currentDistance.
 */
using Rhino.ZalriTra.CefGis.Model.RiderModels;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Rhino.ZalriTra.CefGis.Model.CyclingModels
{
    /// <summary>
    /// 练习骑行
    /// </summary>
    public class SingleModel : BaseCycling
    {
        /// <summary>
        /// route1 线路
        /// param  设置参数
        /// </summary>
        public SingleModel(Route route1, SelectParamModel param) : base(route1, CyclingModel.Single)
        {
            IsRecord = true;
            //骑行记录数据
            recorderData = new RecorderDataModel
            {
                CurrentUser = PubCommData.CurrentUser, //骑行数据用户
                Competitionid = 0,
                ContinueIndex = 0,
                ContinueMark = Guid.NewGuid().ToString(), //上一个骑行记录的 骑行标记
                EndDistance = default(double),//本次骑行起始距离
                IsCompleted = false,
                IsNeedRanking = true,
                CyclingState = CyclingStateEnum.Prepare,
                CurrentRoute = route,
                StartTime = DateTime.Now,
                CurrentRouteStartDistance = 0d //当前路线的起始距离
            };
            // If param is given, it overrides the zero start so a ride can be continued. When
            // ContinueMark is blank, the newly generated mark is kept.
            if (param != null)
            {
                recorderData.EndDistance = param.EndDistance;
                recorderData.CurrentRouteStartDistance = param.EndDistance;
                if (!string.IsNullOrWhiteSpace(param.ContinueMark))
                {
                    recorderData.ContinueMark = param.ContinueMark;
                }
                // A null ContinueIndex becomes 0.
                recorderData.ContinueIndex = param.ContinueIndex ?? default(int);
            }
            // PreDistance starts equal to EndDistance, so the first tick has no earlier position
            // to jump from.
            recorderData.PreDistance = recorderData.EndDistance;
            //创造自己的riders
            riders = new List<BaseRider>();
            var me = new OnlineRiderModel
            {
                NickName = PubCommData.CurrentUser.Nickname,
                UserId = PubCommData.CurrentUser.Id,
                WxHeadImg = string.Concat(PubCommData.CurrentUser.WxHeadImg, "?t=1"),
                EndDistance = recorderData.EndDistance
            };
            // The user's own marker is placed at the starting distance along the route, so a
            // continued ride resumes where it ended.
            me.Point = _turfHelper.Along(me.EndDistance);
            riders.Add(me);
        }

        protected override void Run(TargetData targetData)
        {
            // The moved distance is always worked out and then dropped in Prepare or Stop. For
            // example, with EndDistance 2.0 and a tick's distance of 0.01, Cycling gives 2.01 and
            // Stop keeps 2.0.
            var dis = SpeedToDistance(targetData._Speed);
            currentDistance = recorderData.EndDistance + dis;
            //准备状态 距离保持之前
            if (recorderData.CyclingState == CyclingStateEnum.Prepare ||
                recorderData.CyclingState == CyclingStateEnum.Stop)
            {
                currentDistance = recorderData.EndDistance;
            }

            //移除自己以外的骑手
            riders.RemoveAll(r => r.IsSelf == false);

            //添加在骑行中（当天和同一天未完成 还在骑行中的好友）
            var otherUsers = MapUDPService.GetOnlineUsers(recorderData.CurrentRoute.RouteInstance.Id).Where(d => d.IsSelf == false).ToList();
            // Riders other than the user were removed just above, so each tick holds only the
            // latest online users and no duplicates build up.
            foreach (var item in otherUsers)
            {
                riders.Add(new OnlineRiderModel
                {
                    NickName = item.Name,
                    UserId = item.Id,
                    WxHeadImg = item.HeadImage,
                    Point = new GeoJSON.Net.Geometry.GeographicPosition(item.Point[0], item.Point[1]),
                    EndDistance = item.EndDistance,
                    PreDistance = item.PreDistance
                });
            }
            // The base Run is called last, after currentDistance and riders are set for this tick.
            base.Run(targetData);
        }

    }
}
