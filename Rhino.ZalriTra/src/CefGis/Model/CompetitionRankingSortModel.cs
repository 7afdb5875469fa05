using System;

namespace Rhino.ZalriTra.CefGis.Model
{
    /// <summary>
    /// 竞赛赛车排名
    /// </summary>
    public class CompetitionRankingSortModel
    {
        /// <summary>
        /// 排名
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 用户头像
        /// </summary>
        public string Headimage { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public double Near { get; set; }
        /// <summary>
        /// 体重
        /// </summary>
        public string KGWeight { get; set; }
        /// <summary>
        /// 速度
        /// </summary>
        public double Speed { get; set; }
        /// <summary>
        /// 国家标识
        /// </summary>
        public string CountryImg { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 是否是自己
        /// </summary>
        public bool IsSelf { get; set; }
    }
}
