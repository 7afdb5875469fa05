/*
 * Drives a global-account ride on one route and can resume from a stored distance carried in the
 * parameters. The constructor builds the recording data and a rider list that holds only the
 * current user, placed at the resume distance. On each frame, Run sets currentDistance from the
 * cycling state, rebuilds the other riders from the online users on the route, and then calls the
 * base Run. CacheAnimate waits for the record to be complete, moves the ride to Stop, and a second
 * later calls the page script to continue. BeforeRunAfterPackData lets a frame report that it can
 * start only while Ticks is zero or below.
 */
using Rhino.ZalriTra.CefGis.Model.RiderModels;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.SocketService;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.ZalriTra.Model;
using DevExpress.Charts.Model;
using Prism.Events;
using Newtonsoft.Json;

namespace Rhino.ZalriTra.CefGis.Model.CyclingModels
{
    /// <summary>
    /// 全球账户TabttleModel
    /// </summary>
    public class GlobalCyclingModel : BaseCycling
    {
        /// <summary>
        /// route1 线路
        /// param  设置参数
        /// </summary>
        public GlobalCyclingModel(Route route1, SelectParamModel param) : base(route1, CyclingModel.GlobalCycling)
        {
            //骑行记录数据
            recorderData = new RecorderDataModel
            {
                CurrentUser = PubCommData.CurrentUser,
                Competitionid = param.CompetitionId,
                //断电锁续骑 数据
                ContinueIndex = param.ContinueIndex.HasValue ? param.ContinueIndex.Value + 1 : 0,
                ContinueMark = param.ContinueMark == null ? Guid.NewGuid().ToString() : param.ContinueMark, //上一个骑行记录的 骑行标记
                EndDistance = param.EndDistance == default(double) ? 0d : param.EndDistance,//本次骑行起始距离
                IsCompleted = false,
                IsNeedRanking = false,
                CyclingState = CyclingStateEnum.Prepare,
                CurrentRoute = route,
                CurrentRouteStartDistance = param.EndDistance == default(double) ? 0d : param.EndDistance,//当前路线的起始距离
                GlobalCyclingId = param.GlobalCyclingId
            };
            // The recorder data above continues a resumed ride. With ContinueIndex 4 in the
            // parameters the new record gets 5; without one it starts at 0. A missing ContinueMark
            // gets a fresh GUID. Both the recorded start and the route start distance take
            // param.EndDistance, or 0 when it is unset.
            IsRecord = true;

            riders = new List<BaseRider>();
            //自己信息
            var me = new OnlineRiderModel
            {
                NickName = PubCommData.CurrentUser.Nickname,
                UserId = PubCommData.CurrentUser.Id,
                WxHeadImg = PubCommData.CurrentUser.WxHeadImg,
                EndDistance = param.EndDistance == default(double) ? 0d : param.EndDistance,
            };
            // The own marker comes from _turfHelper.Along at the resume distance, so its position
            // follows EndDistance rather than a fixed point.
            me.Point = _turfHelper.Along(me.EndDistance);
            // Run removes only riders whose IsSelf is false, so this entry stays in the list
            // across frames as long as its IsSelf is true.
            riders.Add(me);
        }
        protected override void BeforeRunAfterPackData(OutModel outData)
        {
            // Any positive Ticks turns CanStart off, so once frames have been counted the packed
            // frame no longer reports that it can start.
            if (this.Ticks <= 0)
            {
                outData.CanStart = true;
            }
            else
            {
                outData.CanStart = false;
            }
        }

        /// <summary>
        /// 计算麦表 每次
        /// </summary>
        protected override void Run(TargetData targetData)
        {
            // Prepare holds the stored EndDistance (0 when unset), Cycling adds this frame's
            // movement, and any other state leaves currentDistance as it was.
            if (recorderData.CyclingState == CyclingStateEnum.Prepare)
            {  //准备状态 距离保持之前
                if (recorderData.EndDistance != default(double))
                {
                    currentDistance = recorderData.EndDistance;
                }
                else
                {
                    currentDistance = default(double);
                }
            }
            else if (recorderData.CyclingState == CyclingStateEnum.Cycling)
            {
                // For example, EndDistance 1200 plus 5 from SpeedToDistance for this frame's speed
                // gives a currentDistance of 1205.
                currentDistance = recorderData.EndDistance + SpeedToDistance(targetData._Speed);
            }
            //移除自己以外的骑手
            riders.RemoveAll(r => r.IsSelf == false);

            //添加在骑行中（当天和同一天未完成 还在骑行中的好友）
            var otherUsers = MapUDPService.GetOnlineUsers(recorderData.CurrentRoute.RouteInstance.Id).Where(d => d.IsSelf == false).ToList();
            // Other riders are rebuilt on every frame from the users returned for this route, so a
            // user no longer returned disappears on the next frame; each position is taken from
            // the first two entries of item.Point.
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

            // The base Run is called after currentDistance and the rider list are set, so it sees
            // this frame's values.
            base.Run(targetData);
        }
        protected override void CacheAnimate()
        {
            // The Stop check makes this fire once: SetStopState moves the state to Stop, so later
            // ticks that still see IsCompleted do not call the next stage again.
            if (this.recorderData.IsCompleted && this.recorderData.CyclingState != CyclingStateEnum.Stop)
            { //判断是否已经到达目的地
                this.SetStopState();
                // The next stage runs on a worker task after a one-second pause, so the calling
                // thread does not wait out the delay.
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                    // The script receives this ride's competition id.
                    this.CallJs($"GlobalContinueCyclingFunc({this.recorderData.Competitionid})");
                });
            }
        }




    }
}
