namespace Rhino.ZalriTra.Model
{
   /// <summary>
   /// Process-wide static state shared by every screen; it is not synchronized.
   /// </summary>
   public class PubCommData
    {
        public static t_user CurrentUser;
        /// <summary>
        /// 标记当前正在骑行中的计划标识。 （如果标记为-1，表示没有正在骑行中的计划，如果为0标示当前骑行中的是一次单课骑行。大于0标示当前骑行中的计划ID）
        /// </summary>
        public static int PlanId;
        /// <summary>
        /// May be null until a location has been set.
        /// </summary>
        public static double[] location;//屏幕搜索用的当前 坐标信息
        public static string Address;//屏幕搜索用的当前 地址
        public static double routeDistance;//定义导航距离
        public static string sp = "";//记录每个屏幕切换时需保存的参数
        public static string po = "";//记录每个屏幕切换时需传递的参数
        public static string SearchKeyword = "";//记录搜索关键
        /// <summary>
        /// Plan.StateStr compares this to "en"; the empty default means Chinese text.
        /// </summary>
        public static string Language = "";//应用程序的切换语言
    }
}
