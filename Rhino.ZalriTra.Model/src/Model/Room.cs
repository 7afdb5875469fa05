/*
 * Describes a group-ride room as a SQLite table row, with its owner's id, nickname and head image,
 * its location and its logo url; the logo bytes in Data are left out of the table.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// Group-ride room.
    /// </summary>
    public class Room : BaseEntity
    {
        /// <summary>
        /// Not AutoIncrement, so an insert keeps the Id already set.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public int MemberId { get; set; }
        public string MemberNickName { get; set; }
        public string MemberHeadImg { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        //容纳人数 50/200/1000
        public int Num { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string LogoUrl { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// The logo to upload; not stored in the database.
        /// </summary>
        [Ignore]
        public byte[] Data { get; set; }
    }
}
