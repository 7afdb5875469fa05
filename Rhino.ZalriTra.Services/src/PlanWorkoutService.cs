/*
 * Reads and rewrites the workout rows of a training plan in the local SQLite database, and each
 * method opens its own connection and closes it when done. Every method acts on all rows of one
 * plan id at once. Async replaces that set by deleting the old rows and then inserting the new
 * ones.
 */
using Rhino.ZalriTra.Model;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.ZalriTra.Services
{
    public class PlanWorkoutService: ServiceBase<PlanWorkout>
    {
        public List<PlanWorkout> GetList(int PlanId)
        {
            // Rows come back ordered by week, then by day of week within each week.
            var sql = "select * from planworkout where planid=? order by week , dayofweek ;";
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanWorkout>(sql, PlanId).ToList();
            }
        }
        /// <summary>
        /// Grades a plan by how many workouts it has in week 0: fewer than 4 gives Low, exactly 4
        /// gives Middle, and more than 4 gives High, so 3 rows yield Low and 5 yield High.
        /// </summary>
        public string GetIntensity(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                var count = conn.ExecuteScalar<int>("select count(*) from PlanWorkout where PlanId = ? and Week = 0", planId);
                if(count < 4)
                {
                    return "Low";
                }
                else if (count == 4)
                {
                    return "Middle";
                }
                else if (count > 4)
                {
                    return "High";
                }
                return "";
            }
        }

        public void Async(int planId, List<PlanWorkout> list)
        {
            using (var conn = GetSQLiteConnection())
            {
                // All existing rows of the plan are removed first, so an empty list leaves the
                // plan with no workouts; new rows are inserted together inside one InsertAll
                // transaction.
                conn.Execute("delete from PlanWorkout where PlanId = ?", planId);
                if (list.Any())
                {
                    conn.InsertAll(list, true);
                }
            }
        }

        public void Delete(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Execute("delete from PlanWorkout where PlanId = ?", planId);
            }
        }
    }
}
