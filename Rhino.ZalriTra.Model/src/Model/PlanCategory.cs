/*
 * Training plan category with an optional parent, display texts, one integer per power zone, a
 * color and a duration. Among the entities here that import SQLite, it is the only one that marks
 * no PrimaryKey.
 */
using System;
using SQLite;

namespace Rhino.ZalriTra.Model
{
    public class PlanCategory:BaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Description { get; set; }

        public string ForRidersWho { get; set; }

        public int? ParentId { get; set; }

        /// <summary>
        /// A double, so an order such as 1.5 can sit between 1 and 2.
        /// </summary>
        public double SortOrder { get; set; }

        public DateTime Updated { get; set; }

        public int EnduranceZone { get; set; }

        public int SustainedPowerZone { get; set; }

        public int ThresholdZone { get; set; }

        public int V02MaxZone { get; set; }

        public int HighPowerZone { get; set; }

        public int BurstPowerZone { get; set; }

        public string Color { get; set; }

        public int Duration { get; set; }
    }
}
