using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// Notice posted in a room by its owner.
    /// </summary>
    public class RoomNotice : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int RoomId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public int MemberId { get; set; }
        public string MemberNickName { get; set; }
        public DateTime Created { get; set; }
    }
}
