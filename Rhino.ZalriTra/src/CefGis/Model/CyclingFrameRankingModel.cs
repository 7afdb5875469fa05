/*
 * Carries the cycling-frame leaderboard's data rows and sort rows, plus the current user's own
 * ranking number.
 */
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.Model
{
    /// <summary>
    ///  骑行框架排名对象
    /// </summary>
    public class CyclingFrameRankingModel
    {
        public List<RankingDataModel> data { get; set; }
        public List<RankingSortData> sort { get; set; }
        public int myranking { get; set; }

    }
}
