/*
 * Row of a local SQLite table that holds the logged-in user's account, profile and riding
 * settings.
 */
using SQLite;
using System;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// The logged-in user, kept locally and filled from the login reply.
    /// </summary>
    public class t_user : BaseEntity
    {
        /// <summary>
        /// Not AutoIncrement, so the Id that is set before insert is the one stored.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Nickname { get; set; }
        public string Phone { get; set; }
        public string Pass { get; set; }
        public string Email { get; set; }
        public string OtherPlatforms { get; set; }
        public string WxHeadImg { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        //0 未知 1 男 2 女
        public int Sex { get; set; }
        public int Unit { get; set; }
        public double Weight { get; set; }
        public int FTP { get; set; }
        /// <summary>
        /// Speed decoding in ds_AntPlus_BikeSpeedCadence uses its own fixed 2.096 m circumference
        /// and does not read this value.
        /// </summary>
        public int WheelDiameter { get; set; }
        /// <summary>
        /// Nullable, so there is no value until a login time is stored.
        /// </summary>
        public DateTime? LastLoginTime { get; set; }
        public bool AutoPause { get; set; }
        public int MaxHeartRate { get; set; }
        public bool CanEditRoom { get; set; }
        public double BicycleWeight { get; set; }
        public string Contact { get; set; }
        public string ContactPhone { get; set; }
        public string ContactAddress { get; set; }
        public int Sensitivity { get; set; }
        public bool ConnectedToStrava { get; set; }
    }
}
