using System;
using Rhino.ZalriTra.Model.Enum;
using SQLite;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// Catalogue entry describing a sensor model and whether it can connect over Bluetooth, ANT or
    /// both.
    /// </summary>
    public class DeviceDetail : BaseEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Both ids are nullable, so entries without ANT identification can still be stored.
        /// </summary>
        public int? AntManufacturerId { get; set; }
        public int? AntModelId { get; set; }
        public string AdvertisingData { get; set; }
        public bool SupportsBluetooth { get; set; }

        public bool SupportsAnt { get; set; }

        public SensorType SensorType { get; set; }

        public int? PairingHelpId { get; set; }

        public int? BestPracticesId { get; set; }

        public DateTime Updated { get; set; }
    }
}
