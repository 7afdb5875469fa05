/*
 * Three shapes for rides on map routes. MapInterruptRecord holds one ride on a route with its
 * distances, file and image references, training metrics, device details and continuation markers.
 * LastInterruptRecordQueryVM carries only the route, distance and continuation fields.
 * MapRecordRanking pairs a user's ride ticks and record file with a nickname and head image. The
 * view model reuses MapInterruptRecord's property names and types, so copying between them by name
 * lines up field for field.
 */
using System;

namespace Rhino.ZalriTra.Model
{
    public class MapInterruptRecord : BaseEntity
    {
        /// <summary>
        /// String key with no PrimaryKey attribute, unlike Device or GlobalSetting.
        /// </summary>
        public string Id { get; set; }
        public int RouteId { get; set; }

        /// <summary>
        /// 路线地图path
        /// </summary>       
        public string RouteUrl { get; set; }

        /// <summary>
        /// 上次行进距离
        /// </summary>

        public double EndDistance { get; set; }

        /// <summary>
        /// 路径图片
        /// </summary>
        public string RouteImage { get; set; }

        /// <summary>
        /// 上次次骑行数据文件名称
        /// </summary>
        public string RecordFileName { get; set; }

        /// <summary>
        /// 路线地名
        /// </summary>
        public string RouteName { get; set; }

        /// <summary>
        /// 骑行时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 是否已完成
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// 高程图
        /// </summary>
        public string ElevationUrl { get; set; }

        /// <summary>
        /// 路线总长度
        /// </summary>
        public double TotalDistance { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// The nullable metrics from here on let a record tell a missing value apart from a real
        /// zero.
        /// </summary>
        public int? Ftp { get; set; }

        /// <summary>
        /// 强度因子
        /// </summary>
        public double? IF { get; set; }

        public double? Kj { get; set; }

        public double? Tss { get; set; }

        /// <summary>
        /// 标准功率
        /// </summary>
        public double? NormalizedPower { get; set; }

        public double? AveragePower { get; set; }

        public double? MaxPower { get; set; }

        public int Ticks { get; set; }

        public string TrainingTime { get; set; }

        public double? WeightKg { get; set; }

        public double BicycleWeight { get; set; }

        public double Weight { get; set; }

        public double? AverageCadence { get; set; }

        public double? MaxCadence { get; set; }

        public double? AverageHeartRate { get; set; }

        public double? MaxHeartRate { get; set; }

        public double? Progress { get; set; }

        public string SpeedRange { get; set; }

        /// <summary>
        /// ContinueMark and ContinueIndex travel with EndDistance and RouteId into
        /// LastInterruptRecordQueryVM.
        /// </summary>
        public string ContinueMark { get; set; }

        public int? ContinueIndex { get; set; }

        /// <summary>
        /// Set to false explicitly, the same as the bool default, so new records start unflagged.
        /// </summary>
        public bool IsDelete { get; set; } = false;

        public int MapCompetitionId { get; set; }

        public string ManufacturerName { get; set; }

        public string DeviceNumber { get; set; }

        public bool IsRanking { get; set; }

        public double CurrentRouteStartDistance { get; set; }

        public int? ManufacturerId { get; set; }

        public int? AntModelId { get; set; }

        public DateTime StartTime { get; set; }

        public string Mode { get; set; }

        public string Param { get; set; }

        public int GlobalCyclingId
        {
            get; set;
        }
    }

    /// <summary>
    /// Subset of MapInterruptRecord whose shared properties have identical names and types,
    /// EndDistance and ContinueIndex included.
    /// </summary>
    public class LastInterruptRecordQueryVM
    {

        /// <summary>
        /// 上次行进距离
        /// </summary>

        public double EndDistance { get; set; }

        public int? ContinueIndex { get; set; }

        public string ContinueMark { get; set; }
        public int RouteId { get; set; }

        public string RouteUrl { get; set; }
        public string RouteImage { get; set; }
        public string RouteName { get; set; }

        public string ElevationUrl { get; set; }

        public double TotalDistance { get; set; }

        public int MapCompetitionId { get; set; }
    }

    /// <summary>
    /// Keyed by a Guid, unlike MapInterruptRecord's string Id; RouteId, Ticks and RecordFileName
    /// share that record's names and types.
    /// </summary>
    public class MapRecordRanking
    {
        public int UserId { get; set; }

        /// <summary>
        /// 骑行数据文件流
        /// </summary>
        public string RecordFileName { get; set; }

        /// <summary>
        /// 路径id
        /// </summary>
        public int RouteId { get; set; }

        /// <summary>
        /// 骑行时间
        /// </summary>
        public int Ticks { get; set; }

        public Guid Id { get; set; }

        public string[] record { get; set; }

        public string WxHeadImg { get; set; }
        public string NickName { get; set; }

    }
}
