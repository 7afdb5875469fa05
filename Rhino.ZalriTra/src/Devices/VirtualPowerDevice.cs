using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services.Helper;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// A power meter without hardware, for riding when ConfigHelper.IsNeedContectedToDevice is
    /// false: it is connected from the start and reports ConfigHelper.TestPower.
    /// </summary>
    public class VirtualPowerDevice : AbstractAntDevice, IPowerDevice
    {
        public VirtualPowerDevice()
            : base(null, 0, 0, SensorType.Power, "Virtual Power")
        {
            State = DeviceState.Connected;
        }

        public int Power => (int)ConfigHelper.TestPower;

        public override void Connect()
        {
            State = DeviceState.Connected;
        }

        public override void Disconnect(bool closeChannel)
        {
            State = DeviceState.Disconnected;
        }

        protected override void Decode(byte[] page)
        {
        }

        protected override void ClearReadings()
        {
        }
    }
}
