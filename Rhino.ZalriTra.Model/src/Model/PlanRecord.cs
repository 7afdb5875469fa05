/*
 * Row of a local SQLite table, mapped through the SQLite attributes, that holds one member's
 * execution of a plan with its start, update and completion times and its sync flags.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    //新的本地计划执行表 App:[PlanRecordLocal]
    public class PlanRecord : BaseEntity
    {
        /// <summary>
        /// A plain string key that the caller must set; unlike PlanWeekRecord, no Guid is created
        /// on read.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        public int MemberId { get; set; }
        public int PlanId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public int CategoryId { get; set; }
        public double SortOrder { get; set; }
        public int IsDeleted { get; set; }
        public int IsNew { get; set; }
        public int IsActive { get; set; }
        /// <summary>
        /// Holds SyncState.WaitUpload (0) or SyncState.Uploaded (1).
        /// </summary>
        public int SyncState { get; set; }
        public DateTime Started { get; set; }
        public DateTime Updated { get; set; }
        public DateTime? Completed { get; set; }
        /// <summary>
        /// 0 when the plan was not started from a room.
        /// </summary>
        public int RoomId { get; set; }
    }
}
