using DevExpress.Xpf.Charts;
using Rhino.ZalriTra.CefGis.Model;
using Rhino.ZalriTra.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.ZalriTra.CefGis.Units
{
    /// <summary>
    /// Power metrics over per-second samples; a _Power of -1 or below marks a missing reading.
    /// </summary>
    public class TargetHelper
    {
        /// <summary>
        /// 计算NP
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static double GetNP(List<TargetData> list)
        {
            List<double> inNP = new List<double>();

            //每段窗口28秒
            var groups = list.Count / 28;

            for (int group = 0; group < groups; group++)
            {
                // The window average is truncated to int before the fourth power, so 199.9 W
                // counts as 199^4. A window with no valid samples makes Average throw.
                var avg = Math.Pow((int)list.Skip(group * 28).Take(28).Where(d => d._Power > -1).Average(a => a._Power), 4);
                inNP.Add(avg);
            }
            double exponent = 0.25d;
            // Fewer than 28 samples means no windows, so the result is 0 rather than a division by
            // zero.
            if (inNP.Count == 0)
            {
                return 0;
            }
            // Fourth root of the mean fourth power: windows of 100 and 300 give ((1e8 + 8.1e9) /
            // 2)^0.25 ≈ 253.
            return Math.Pow(inNP.Sum() / inNP.Count, exponent);
        }
        /// <summary>
        /// 获取FTP
        /// </summary>
        /// <returns></returns>
        public static int GetFtp()
        {
            // Falls back to 200 when the rider has no positive FTP set.
            return PubCommData.CurrentUser.FTP > 0 ? PubCommData.CurrentUser.FTP : 200;
        }

        /// <summary>
        /// 计算最佳功率
        /// </summary>
        /// <param name="list"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static KeyValuePair<int, double> GetMaxAP(IList<TargetData> list, int second)
        {
            if (list.Count < second)
                return new KeyValuePair<int, double>(0, 0);

            var rankingList = new Dictionary<int, double>();

            // Slides a window of `second` samples one step at a time; the last start index keeps a
            // full window.
            for (int outerIndex = 0; outerIndex <= list.Count() - second; outerIndex++)
            {
                var part = list.Skip(outerIndex).Take(second);
                if (!part.Any())
                    break;
                // Keyed by the Ticks of the window's first sample; two samples with equal Ticks
                // make Add throw. Missing readings are left out of the average; a window with none
                // valid averages 0.
                rankingList.Add(list[outerIndex].Ticks, Math.Round(part.Where(s => s._Power > -1).Select(s => s._Power).DefaultIfEmpty().Average()));
            }

            // Returns the earliest window holding the best rounded average, as (Ticks, power); it
            // recomputes the max per entry, so cost grows with the square of the count.
            return rankingList.Where(s => s.Value == rankingList.Max(s1 => s1.Value)).FirstOrDefault();
        }

        /// <summary>
        /// 计算平均功率
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static double AveragePower(IList<TargetData> list)
        {
            // Empty input or no valid samples makes Average throw.
            return Math.Floor(list.Where(p => p._Power > -1).Average(a => a._Power));
        }
    }
}
