/*
 * Stores each training plan's weeks locally, keyed by PlanId. PlanService calls Async and Delete
 * with a plan's id when the plan is saved, refreshed or removed. Async replaces the plan's whole
 * set of weeks rather than merging. GetWeekName turns Chinese week labels into plain numbers for
 * English display.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 训练计划中的训练周 Service
    /// </summary>
    public class PlanWeekService : ServiceBase<PlanWeek>
    {
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public List<PlanWeek> GetList(int planId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Weeks come back in SortOrder.
                var result = conn.Query<PlanWeek>("select * from PlanWeek where PlanId = ? order by SortOrder Asc", planId);
                return result.ToList();
            }
        }

        /// <summary>
        /// 获取数量
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public int Count(int planId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                var result = conn.ExecuteScalar<int>("select count(*) from PlanWeek where PlanId = ?", planId);
                return result;
            }
        }

        /// <summary>
        /// 处理周期
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="list"></param>
        public void Async(int planId, List<PlanWeek> list)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                // Deleting first makes this a full replace, so weeks dropped on the server vanish
                // here too. An empty list just clears the plan's weeks. list must not be null,
                // since Any is called on it.
                conn.Execute("delete from PlanWeek where PlanId = ?", planId);
                if (list.Any())
                {
                    // The rows are inserted as given; their PlanId is not set from planId here.
                    conn.InsertAll(list);
                }
            }
        }

        public void Delete(int planId)
        {
            using (var conn = base.GetSQLiteConnection())
            {
                conn.Execute("delete from PlanWeek where PlanId = ?", planId);
            }
        }

        public string GetWeekName(string name)
        {
            // Only the exact language code "en" converts; any other language gets the label back
            // unchanged.
            if (PubCommData.Language == "en")
            {
                switch (name)
                {
                    case "第一周":
                        return "1";
                    case "第二周":
                        return "2";
                    case "第三周":
                        return "3";
                    case "第四周":
                        return "4";
                    case "第五周":
                        return "5";
                    case "第六周":
                        return "6";
                    case "第七周":
                        return "7";
                    case "第八周":
                        return "8";
                    case "第九周":
                        return "9";
                    // Weeks ten to sixteen map to the same number from either spelling, with or
                    // without the leading 一.
                    case "第十周":
                    case "第一十周":
                        return "10";
                    case "第十一周":
                    case "第一十一周":
                        return "11";
                    case "第十二周":
                    case "第一十二周":
                        return "12";
                    case "第十三周":
                    case "第一十三周":
                        return "13";
                    case "第十四周":
                    case "第一十四周":
                        return "14";
                    case "第十五周":
                    case "第一十五周":
                        return "15";
                    case "第十六周":
                    case "第一十六周":
                        return "16";
                    // Labels past the sixteenth week, or in any other form, pass through
                    // unchanged.
                    default:
                        return name;
                }
            }
            else
                return name;
        }
    }
}
