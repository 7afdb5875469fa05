/*
 * Places one workout in a plan at a given week and day, linking the two by PlanId and WorkoutId.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    // 计划包含的课程信息
    public class PlanWorkout : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int Week { get; set; }

        public int DayOfWeek { get; set; }

        public int PlanId { get; set; }

        public int WorkoutId { get; set; }
        public DateTime Updated { get; set; }
    }
}
