using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    //排期执行 App:[PlanWeekRecordLocal]
    public class PlanWeekRecord : BaseEntity
    {
        string _id = null;
        /// <summary>
        /// Created lazily like PlanWorkoutRecord.Id: the first read of a blank Id assigns a new Guid.
        /// </summary>
        [PrimaryKey]
        public string Id
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set { _id = value; }
        }
        public int PlanWeekId { get; set; }
        public string PlanRecordId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tips { get; set; }
        public double SortOrder { get; set; }
        public bool IsNew { get; set; }
        public int SyncState { get; set; }
        public DateTime Updated { get; set; }
    }
}
