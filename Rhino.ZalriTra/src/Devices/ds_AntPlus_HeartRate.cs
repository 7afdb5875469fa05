using AntStick;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// ANT+ heart rate monitor (device type 120).
    /// </summary>
    public class ds_AntPlus_HeartRate : AbstractAntDevice, IHeartRateDevice
    {
        public const byte AntDeviceType = 120;

        public ds_AntPlus_HeartRate(AntUsbStick stick, ushort deviceNumber)
            : base(stick, AntDeviceType, deviceNumber, SensorType.HeartRate, "HeartRate")
        {
            ClearReadings();
        }

        public int HeartRate { get; private set; }

        /// <summary>
        /// Every heart rate page ends with the computed heart rate; 0 is invalid.
        /// </summary>
        protected override void Decode(byte[] page)
        {
            HeartRate = page[7] == 0 ? -1 : page[7];
        }

        protected override void ClearReadings()
        {
            HeartRate = -1;
        }
    }
}
