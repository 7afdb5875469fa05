/*
 * Plain data holders for rankings: one pairs a user id with one recorded sample, and the other is
 * a ranked row with position, profile, total time, ticks and Near.
 */
using System;

namespace Rhino.ZalriTra.CefGis.Model
{
    public class RankingDataModel
    {
        public int UserId { get; set; }
        public TargetData data { get; set; }
    }
    public class RankingSortData
    {
        public int Index { get; set; }
        public int UserId { get; set; }
        public string WxHeadImg { get; set; }
        public string NickName { get; set; }
        public double TotalTime { get; set; }
        public int Ticks { get; set; }
        public double Near { get; set; }
    }
}
