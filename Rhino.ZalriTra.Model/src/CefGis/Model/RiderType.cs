namespace Rhino.ZalriTra.CefGis.Model
{
    /// <summary>
    /// How a rider on the map is driven; values start at 0 for live riders.
    /// </summary>
    public enum RiderType
    {
        /// <summary>
        /// 在线骑行
        /// </summary>
        Online = 0,

        /// <summary>
        /// 回顾骑行
        /// </summary>
        Review = 1,

        /// <summary>
        /// 虚拟骑手
        /// </summary>
        Virtual = 2,
    }
}
