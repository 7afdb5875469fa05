/*
 * Groups a competition leaderboard: ranked rider rows, a total count, the current user's position
 * and finished results.
 */
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.Model
{
    public class CompetitionRankingModel
    {
        public List<CompetitionRankingSortModel> Sorts { get; set; }
        public int Total { get; set; }
        public int MyRanking { get; set; }
        public List<CompetitionResultModel> Results { get; set; }
    }
}
