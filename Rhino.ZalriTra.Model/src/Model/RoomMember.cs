/*
 * A room participant row keyed by Id, holding the member's profile and state.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    public class RoomMember : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int RoomId { get; set; }
        public int MemberId { get; set; }
        public string MemberNickName { get; set; }
        public string MemberHeadImg { get; set; }
        public string Sex { get; set; }
        public string Area { get; set; }
        public int State { get; set; }
        /// <summary>
        /// Every Ignore-marked body metric (weight, FTP, max heart rate, wheel diameter) has no
        /// SQLite column, so it exists only in memory and is not restored when the row is read
        /// back.
        /// </summary>
        [Ignore]
        public double Weight { get; set; }
        [Ignore]
        public int FTP { get; set; }
        [Ignore]
        public int MaxHeartRate { get; set; }
        [Ignore]
        public int WheelDiameter { get; set; }
        public DateTime Created { get; set; }
    }
}
