/*
 * Ranking figures for one ride, linked by WorkoutRecordId and keyed by a GUID created on demand.
 * The figures are cadence and heart-rate averages and maxima, plus power values for windows from
 * five seconds to twenty minutes.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{ 
        public class WorkoutRecordRanking:BaseEntity
        {
        string _id = null;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // Same lazy key as WorkoutRecord: an empty Id gets a new GUID on first read and
                // keeps it.
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set { _id = value; }
        }
            public string WorkoutRecordId { get; set; }
            public int? WorkoutId { get; set; }
            public double? AveragePower { get; set; }
            public double? NormalizedPower { get; set; }
            public double AverageCadence { get; set; }
            public double MaxCadence { get; set; }
            public double AverageHeartRate { get; set; }
            public double MaxHeartRate { get; set; }
            /// <summary>
            /// Only the twenty-minute value is nullable; the other window values default to 0 when
            /// unset.
            /// </summary>
            public double? TwentyMinutesMaxAP { get; set; }
            public double FiveSecondsMaxAP { get; set; }
            public double TenSecondsMaxAP { get; set; }
            public double OneMinuteMaxAP { get; set; }
            public double FiveMinutesMaxAp { get; set; }
            public DateTime CreateTime { get; set; }
            public int SyncState { get; set; }
            public int MemberId { get; set; }
        }
   
}
