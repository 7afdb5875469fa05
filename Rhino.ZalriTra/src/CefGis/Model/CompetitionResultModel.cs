using System;

namespace Rhino.ZalriTra.CefGis.Model
{
    /// <summary>
    /// Competition results row; most values are pre-formatted strings for display.
    /// </summary>
    public class CompetitionResultModel
    {
        public int Index { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// FTP
        /// </summary>
        public double Power { get; set; }
        /// <summary>
        /// 体重/kg
        /// </summary>
        public double WeightKg { get; set; }
        /// <summary>
        /// 体重/lb
        /// </summary>
        public double Weight { get; set; }
        /// <summary>
        /// 车重
        /// </summary>
        public double BicycleWeight { get; set; }
        /// <summary>
        /// 心率
        /// </summary>
        public double HeartRate { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 完成时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 用时
        /// </summary>
        public string TripTime { get; set; }
        /// <summary>
        /// 骑行完成时间
        /// </summary>
        public string CompleteTime { get; set; }
        /// <summary>
        /// Gap
        /// </summary>
        public string Gap { get; set; }
    }
}
