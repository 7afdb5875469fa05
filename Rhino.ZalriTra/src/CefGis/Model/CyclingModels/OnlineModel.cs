/*
 * Drives a ride that joins a chosen online user on a route, starting from that user's last known
 * distance. The constructor looks that user up, writes the distance it finds into the parameters,
 * and builds the recording data and a rider list that holds only the current user at that
 * distance. On each frame, Run advances currentDistance while Cycling, replaces the other riders
 * with the online users now reported for the route, and then calls the base Run. The chosen id is
 * kept in SelectUserId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.Model.RiderModels;
using Rhino.ZalriTra.CefGis.SocketService;
using GeoJSON.Net.Geometry;
using System.Data;

namespace Rhino.ZalriTra.CefGis.Model.CyclingModels
{
    public class OnlineModel : BaseCycling
    {

        public static object locker = new object();

        int SelectUserId { get; set; }
        /// <summary>
        /// route1 线路
        /// CompetitionId   指定比赛下标
        /// EndDistance  换车 需要传 换车前距离
        /// </summary>
        public OnlineModel(Route route1, SelectParamModel param) : base(route1, CyclingModel.Online)
        {
            #region
            double startDistance = 0d;
            // If there is no last data for the id, the ride starts at 0.
            var onlineUser = MapUDPService.GetOnlineUserLastDataById(param.OnlineUserId);
            if (onlineUser != null)
                startDistance = onlineUser.EndDistance;
            // Writing the found distance back means every later read of param.EndDistance in this
            // constructor gets it, and it replaces whatever value the caller passed.
            param.EndDistance = startDistance;
            #endregion

            //骑行记录数据
            recorderData = new RecorderDataModel
            {
                CurrentUser = PubCommData.CurrentUser,
                Competitionid = 0,
                ContinueIndex = 0,
                ContinueMark = Guid.NewGuid().ToString(), //上一个骑行记录的 骑行标记
                EndDistance = startDistance,
                IsCompleted = false,
                IsNeedRanking = false,
                CyclingState = CyclingStateEnum.Prepare,
                CurrentRoute = route,
                CurrentRouteStartDistance = (param.EndDistance == default(double))?0d: param.EndDistance//当前路线的起始距离
            };
            // This block sets EndDistance and the route start again from param.EndDistance, which
            // already holds startDistance. A non-blank ContinueMark replaces the fresh GUID, and a
            // missing ContinueIndex becomes 0.
            if (param != null)
            {
                recorderData.EndDistance = param.EndDistance;
                recorderData.CurrentRouteStartDistance = param.EndDistance;
                if (!string.IsNullOrWhiteSpace(param.ContinueMark))
                {
                    recorderData.ContinueMark = param.ContinueMark;
                }
                recorderData.ContinueIndex = param.ContinueIndex ?? default(int);
            }
            // PreDistance starts equal to EndDistance, so both hold the start distance before the
            // first frame.
            recorderData.PreDistance = recorderData.EndDistance;

            riders = new List<BaseRider>();
            var u = new OnlineRiderModel
            {
                NickName = PubCommData.CurrentUser.Nickname,
                UserId = PubCommData.CurrentUser.Id,
                WxHeadImg = PubCommData.CurrentUser.WxHeadImg,
                EndDistance = param.EndDistance
            };

            // The own marker is placed by _turfHelper.Along at the joined user's distance, not at
            // the route start.
            u.Point = _turfHelper.Along(u.EndDistance);
            riders.Add(u);

            IsRecord = true;
            // The id is stored after the rider list has been built.
            SelectUserId = param.OnlineUserId; //选中的用户
        }

        /// <summary>
        /// Empty: this mode adds nothing to the packed frame.
        /// </summary>
        protected override void BeforeRunAfterPackData(OutModel outData)
        {
        }
        protected override void Run(TargetData targetData)
        {
            // While in Prepare, currentDistance is never set here, so it keeps its earlier value.
            if (recorderData.CyclingState != CyclingStateEnum.Prepare)
            {
                // Only Cycling moves the rider: EndDistance 800 plus 3 from SpeedToDistance gives
                // 803. Stop and other states also leave currentDistance unchanged.
                if (recorderData.CyclingState == CyclingStateEnum.Cycling)
                    currentDistance = recorderData.EndDistance + SpeedToDistance(targetData._Speed);
            }

            //移除自己以外的骑手
            riders.RemoveAll(r => r.IsSelf == false);
            //添加在骑行中（当天和同一天未完成 还在骑行中的好友）
            var otherUsers = MapUDPService.GetOnlineUsers(recorderData.CurrentRoute.RouteInstance.Id).Where(d => d.IsSelf == false).ToList();
            // The other riders are rebuilt on every frame from the users currently returned for
            // this route, with positions from the first two entries of item.Point.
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

            // The base Run sees this frame's distance and riders because it is called last.
            base.Run(targetData);
        }


    }
}
