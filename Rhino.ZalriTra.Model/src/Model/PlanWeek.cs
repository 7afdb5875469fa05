using SQLite;

namespace Rhino.ZalriTra.Model
{
    // 计划的周
    public class PlanWeek : BaseEntity
    {
        /// <summary>
        /// Not AutoIncrement: the server's ids are kept on insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public int PlanId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tips { get; set; }
        public double SortOrder { get; set; }
    }
}
