/*
 * A completed workout result stored through SQLite and keyed by a GUID string created on demand.
 * It holds power, distance and training-load figures, room comment data and a sync state.
 * RoomWorkoutRecordItem pairs one record with one RoomMember.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    public class WorkoutRecord : BaseEntity
    {
        string _id = null;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // Reading an empty Id creates and keeps a new GUID, so the key already exists
                // before the first insert and stays the same afterwards.
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set { _id = value; }
        }
        public double? AveragePower { get; set; }

        public DateTime DateTime { get; set; }

        public double? Distance { get; set; }

        public int Ftp { get; set; }

        public double? IntensityFactor { get; set; }

        public double? Kj { get; set; }

        public int MemberId { get; set; }

        public double? NormalizedPower { get; set; }

        public double? Tss { get; set; }

        public DateTime Updated { get; set; }

        public int WorkoutId { get; set; }
        [Obsolete]
        public string DataLocal { get; set; }
        [Obsolete]
        public string ImageLocal { get; set; }
        public int TotalTicks { get; set; }
        public double WeightKg { get; set; }
        public double MaxPower { get; set; }
        public int InitMaxHeartRate { get; set; }

        public int RoomId { get; set; } // 房间课程
        string _RoomComment = "";
        public string RoomComment
        {
            get
            {
                // Never returns null: a null assigned value reads back as an empty string.
                return _RoomComment ?? "";
            }
            set
            {
                _RoomComment = value;
            }
        }

        public DateTime? RoomCommentTime { get; set; }
        public string RoomCommentHeadImg { get; set; }

        public int SyncState { get; set; }
    }
    public class RoomWorkoutRecordItem
    {
        public WorkoutRecord Record { get; set; }
        public RoomMember Member { get; set; }
    }
}
