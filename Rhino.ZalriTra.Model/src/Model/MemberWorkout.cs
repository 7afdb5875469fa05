using System;
using SQLite;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// Links a member to a workout with per-member state; Id is assigned by SQLite on insert.
    /// </summary>
    public class MemberWorkout:BaseEntity
    {
        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// 是否收藏
        /// </summary>
        public bool IsFavorite { get; set; }


        public int MemberId { get; set; }

        public int WorkoutId { get; set; }
        /// <summary>
        /// 视频固定存储路径（下载/或者导入）
        /// </summary>
        public string VideoPath { get; set; }

        /// <summary>
        /// Starts at 0 on a new link.
        /// </summary>
        public int SyncState { get; set; } = 0;

        public DateTime? CreateTime { get; set; }
    }
}
