using AntStick;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// ANT+ bike power meter (device type 11).
    /// </summary>
    public class ds_AntPlus_BikePower : AbstractAntDevice, IPowerDevice, ICadenceDevice
    {
        public const byte AntDeviceType = 11;

        public ds_AntPlus_BikePower(AntUsbStick stick, ushort deviceNumber)
            : base(stick, AntDeviceType, deviceNumber, SensorType.Power, "Power")
        {
            ClearReadings();
        }

        public int Power { get; private set; }
        public int Cadence { get; private set; }

        /// <summary>
        /// Page 0x10, power only: byte 3 instantaneous cadence (0xFF: none), bytes 6-7 instantaneous power.
        /// </summary>
        protected override void Decode(byte[] page)
        {
            if (page[0] == 0x10)
            {
                Cadence = page[3] == 0xFF ? -1 : page[3];
                Power = UInt16(page, 6);
            }
        }

        protected override void ClearReadings()
        {
            Power = -1;
            Cadence = -1;
        }
    }
}
