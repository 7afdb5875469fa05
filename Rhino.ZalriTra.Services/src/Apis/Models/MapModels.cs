/*
 * Data-only classes for map routes, map competitions and their rankings. Every member is a public
 * auto-property, so nothing here validates, converts or links values, and any of them can be left
 * at its default. Some times are held as strings and others as DateTime, and readings that may be
 * absent are nullable, so code that moves data between these types has to bridge both differences.
 */
using System;

namespace Rhino.ZalriTra.Services.Apis.Models
{
    public class AddMapRecordResultModel
    {
        public int RankingId { get; set; }
    }
    //比赛排行榜
    public class CompetitionRankingResultModel
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public int RouteId { get; set; }
        /// <summary>
        /// Power, cadence and heart-rate readings are nullable, so a missing reading stays null
        /// instead of becoming zero.
        /// </summary>
        public double? AveragePower { get; set; }
        public double? NormalizedPower { get; set; }
        public string CreateTime { get; set; }
        public int UserId { get; set; }
        public double? AverageCadence { get; set; }
        public int? MaxHeartRate { get; set; }
        public int TotalTicks { get; set; }
        public string TripTime { get; set; }
        public double Weight { get; set; }
        public double WeightKg { get; set; }
        public double TripDistance { get; set; }
        public double TotalDistance { get; set; }
        public int? AverageHeartRate { get; set; }
        public double BicycleWeight { get; set; }
        public string NickName { get; set; }
        public string Country { get; set; }
        public string DeviceType { get; set; }
        public string CompleteTime { get; set; }
        public string Gap { get; set; }
    }

    /// <summary>
    /// The application-window times are strings, while StartTime and EndTime are DateTime values; a
    /// DateTime that is never set holds DateTime.MinValue.
    /// </summary>
    public class MapCompetition
    {
        public int Id { get; set; }
        public string Area { get; set; }
        public string CompetitionType { get; set; }
        public string CoverImage { get; set; }
        public string CreateTime { get; set; }
        public int CreateUser { get; set; }
        public string Dec { get; set; }
        public string EndApplyTime { get; set; }
        public string EndApplyTimeVlaue { get; set; }
        public bool IsOfficial { get; set; }
        public int MapCompetitionType { get; set; }
        /// <summary>
        /// NickName and StatusVlaue are typed as object, so readers must check their runtime type
        /// before using them.
        /// </summary>
        public object NickName { get; set; }
        public int pageCount { get; set; }
        public int RouteId { get; set; }
        public string Sponsor { get; set; }
        public string StartApplyTime { get; set; }
        public string StartApplyTimeVlaue { get; set; }
        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }
        public int Status { get; set; }
        public object StatusVlaue { get; set; }
        public string Title { get; set; }
        public double TotalDistance { get; set; }
        public bool applyed { get; set; }
        public bool CanJoin { get; set; }
        public bool CanStart { get; set; }
        public bool CanExit { get; set; }
        public DateTime Now { get; set; }
        /// <summary>
        /// FirstEndTime is nullable, unlike StartTime and EndTime, so it can be absent.
        /// </summary>
        public DateTime? FirstEndTime { get; set; }
        public int CloseTime { get; set; }
        public bool HasRecord { get; set; }
    }

    public class MapRouteGlobalCyclingResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 上期
        /// </summary>
        public double LastDistance { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 本期累积
        /// </summary>
        public double TotalDistance { get; set; }
        public int Status { get; set; }
        public string Desc { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// CanStart is a plain flag set by whoever fills the object; nothing here derives it from
        /// Status or StartTime.
        /// </summary>
        public bool CanStart { get; set; }
    }

    /// <summary>
    /// Id is a long here but an int in CompetitionRankingResultModel. AveragePower is a plain
    /// double here but nullable there, and WeightKg is the reverse, so copying between the two
    /// needs explicit handling of null and of ids above int.MaxValue.
    /// </summary>
    public class MapWorkoutRecordRanking
    {

        public long Id { get; set; }
        public int RouteId { get; set; }
        public double AveragePower { get; set; }
        public double? NormalizedPower { get; set; }
        public double? TwentyMinutesMaxAP { get; set; }
        public double? FiveSecondsMaxAP { get; set; }
        public double? TenSecondsMaxAP { get; set; }
        public double? OneMinuteMaxAP { get; set; }
        public double? FiveMinutesMaxAp { get; set; }
        public DateTime CreateTime { get; set; }
        public int UserId { get; set; }
        public double? AverageCadence { get; set; }
        public double? MaxCadence { get; set; }
        public int? AverageHeartRate { get; set; }
        public int? MaxHeartRate { get; set; }
        public string TotalTime { get; set; }
        public int TotalTicks { get; set; }
        public string ContinueMark { get; set; }
        public bool IsDelete { get; set; }
        public double? WeightKg { get; set; }
        public bool IsCompleted { get; set; }
        public int MapCompetitionId { get; set; }
        public double TripDistance { get; set; }
        public double TotalDistance { get; set; }
        public string Mode { get; set; }
        public bool IsBest { get; set; }
        public double Weight { get; set; }
        public double BicycleWeight { get; set; }
        public double Sort { get; set; }
        public string NickName { get; set; }
        public int Index { get; set; }
        public string DeviceType { get; set; }
        public string TripTime { get; set; }
    }
}
