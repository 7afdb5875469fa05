/*
 * Tracks one scheduled workout within a run of a plan, tying the plan, week and workout records
 * together through string ids, with a GUID key created on demand.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    //本次执行的计划情况  App:[PlanExcuteLocal]
    public class PlanWorkoutRecord : BaseEntity
    {
        string _id = null;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // The key is created lazily: the first read of a null, empty or whitespace Id
                // stores a new GUID string, so the record keeps that key on every later read;
                // assigning a value replaces it.
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set { _id = value; }
        }
        //新的本地计划执行表 App:[PlanRecordLocal]
        public string PlanRecordId { get; set; }
        //排期执行标识 App:[PlanWeekRecordLocalId]
        public string PlanWeekRecordId { get; set; }
        public int PlanWorkoutId { get; set; }
        public int WorkoutId { get; set; }
        //课程执行标识 App:[PlanWorkoutRecordLocalId]
        public string WorkoutRecordId { get; set; }
        public int Week { get; set; }
        public int DayOfWeek { get; set; }
        public DateTime? Completed { get; set; }
        public bool Skipped { get; set; }
        public bool OutdoorRide { get; set; }
        public bool IsNew { get; set; }
        public int SyncState { get; set; }
        public DateTime Updated { get; set; }
    }
}
