using GeoJSON.Net.Geometry;
using Rhino.ZalriTra.Model;
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.Model
{
    /// <summary>
    /// Per-frame state sent to the map page.
    /// </summary>
    public class OutModel
    {
        /// <summary>
        /// 骑行进度
        /// </summary>
        public double progress { get; set; }
        /// <summary>
        /// 当前点海拔
        /// </summary>
        public double? Elevation { get; set; }
        /// <summary>
        /// 当前骑行时间
        /// </summary>
        public string Seconds { get; set; }
        /// <summary>
        /// 海拔索引
        /// </summary>
        public int? EleIndex { get; set; }
        /// <summary>
        /// 坡度
        /// </summary>
        public double SlopeGrade { get; set; } = 0;
        public TargetData targetData { get; set; }

        /// <summary>
        /// Other riders to draw on the map, including this rider, marked by IsSelf.
        /// </summary>
        public List<OutUser> baseRiders { get; set; }
        /// <summary>
        /// 骑行框架榜单
        /// </summary>
        public CyclingFrameRankingModel Ranking { get; set; }
        /// <summary>
        /// 竞赛自由赛榜单
        /// </summary>
        public CompetitionRankingModel CompetitionRanking { get; set; }
        /// <summary>
        /// 开始倒计时
        /// </summary>
        public int StartCountDown { get; set; }
        /// <summary>
        /// 结束倒计时
        /// </summary>
        public int EndCountDown { get; set; }
        /// <summary>
        /// 是否关闭
        /// </summary>
        public bool IsClosed { get; set; }
        /// <summary>
        /// 是否仍然允许骑行
        /// </summary>
        public bool CanStart { get; set; } = true;
        public GeographicPosition FirstPoint { get; set; }
        /// <summary>
        /// 图表符号
        /// </summary>
        public ChartSymbol ChartSymbol { get; set; }

    }

    public class OutUser
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// InMap Id
        /// </summary>
        public string InMapId { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public double NextDistance { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public double PreDistance { get; set; }
        /// <summary>
        /// 帧率
        /// </summary>
        public List<double[]> NextFrameArray { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string NickName { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string WxHeadImg { get; set; }
        /// <summary>
        /// 是否有自己
        /// </summary>
        public bool IsSelf => this.UserId == PubCommData.CurrentUser.Id;
        /// <summary>
        /// 位置点
        /// </summary>
        public GeographicPosition Point { get; set; }
        /// <summary>
        /// 角度
        /// </summary>
        public double Bearing { get; set; }
    }

}
