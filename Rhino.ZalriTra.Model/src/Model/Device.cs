using SQLite;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// A sensor a member has paired; Id is assigned by SQLite on insert, so leave it 0 for new
    /// rows.
    /// </summary>
    public class Device:BaseEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int MemberId { get; set; }

        public string ReportedName { get; set; }

        public string CustomName { get; set; }

        /// <summary>
        /// Identifier reported by the sensor itself, kept apart from the database Id.
        /// </summary>
        public string DeviceId { get; set; }

        public int NetworkType { get; set; }

        public int SensorType { get; set; }

        public bool Paired { get; set; }

        public long LastConnected { get; set; }

        public bool OnlyOutputCadence { get; set; }

        public int AntManufacturerId { get; set; }

        /// <summary>
        /// Nullable because a model may be unknown even when the manufacturer is set.
        /// </summary>
        public int? AntModelId { get; set; }
    }
}
