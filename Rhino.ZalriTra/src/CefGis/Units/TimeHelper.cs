/*
 * Formats a count of seconds as an hours:minutes:seconds string, padding each part to at least two
 * digits.
 */
namespace Rhino.ZalriTra.CefGis.Units
{
    public class TimeHelper
    {
        /// <summary>
        /// 格式化秒
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string FormatSeconds(int seconds)
        {
            // Splits the total by whole division. For 3725, hour is 1 and 125 seconds remain, so
            // min is 2 and sec is 5, giving 01:02:05.
            int hour = seconds / 3600;
            seconds = seconds - 3600 * hour;
            int min = seconds / 60;
            seconds = seconds - 60 * min;
            int sec = seconds;


            string hourstring = hour.ToString(), minstring = min.ToString(), secstring = sec.ToString();

            string result = "";

            // Padding only adds a leading zero below 10, so hours are never cut: 360000 seconds
            // gives 100:00:00.
            if (hour < 10)
            {
                hourstring = "0" + hourstring;
            }
            if (min < 10)
            {
                minstring = "0" + minstring;
            }
            if (sec < 10)
            {
                secstring = "0" + secstring;
            }

            result = hourstring + ":" + minstring + ":" + secstring;

            return result;
        }
    }
}
