using AntStick;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;
using System;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// ANT+ FE-C fitness equipment, the smart trainer (device type 17). It reports speed, cadence
    /// and power, and takes the FE-C control pages as acknowledged messages.
    /// </summary>
    public class ds_AntPlus_Fit : AbstractAntDevice, ISpeedDevice, IPowerDevice, ICadenceDevice, IRequiresRiderWeight
    {
        public const byte AntDeviceType = 17;
        private double _riderWeight;

        public ds_AntPlus_Fit(AntUsbStick stick, ushort deviceNumber)
            : base(stick, AntDeviceType, deviceNumber, SensorType.Trainer, "Trainer")
        {
            ClearReadings();
        }

        public double Speed { get; private set; }
        public int Power { get; private set; }
        public int Cadence { get; private set; }

        /// <summary>
        /// Setting it sends the User Configuration page (55), so a simulation knows the weight.
        /// </summary>
        public double RiderWeight
        {
            get { return _riderWeight; }
            set
            {
                _riderWeight = value;
                var weight = (int)Math.Round(value * 100);
                SendAcknowledged(new byte[] { 0x37, (byte)weight, (byte)(weight >> 8), 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            }
        }

        /// <summary>
        /// ERG mode, page 49: the target power is in 0.25 W units (200 W is 800).
        /// </summary>
        public void SetErgMode(int targetPower)
        {
            SendAcknowledged(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)targetPower, (byte)(targetPower >> 8) });
        }

        /// <summary>
        /// Basic resistance, page 48: resistance in percent (0-100), sent in 0.5% units.
        /// </summary>
        public void SetResistanceMode(double resistance)
        {
            SendAcknowledged(new byte[] { 0x30, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)Math.Round(resistance * 2) });
        }

        /// <summary>
        /// Wind resistance, page 50: the trainer's default coefficient, no wind, no drafting.
        /// </summary>
        public void SetWindResistance()
        {
            SendAcknowledged(new byte[] { 0x32, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 127, 100 });
        }

        /// <summary>
        /// Track resistance, page 51: grade in percent, sent in 0.01% units from -200%; the
        /// trainer's default rolling resistance.
        /// </summary>
        public void SetTrackResistance(double grade)
        {
            var value = (int)Math.Round((grade + 200) * 100);
            SendAcknowledged(new byte[] { 0x33, 0xFF, 0xFF, 0xFF, 0xFF, (byte)value, (byte)(value >> 8), 0xFF });
        }

        /// <summary>
        /// Page 16 (general data): bytes 4-5 speed in 0.001 m/s. Page 25 (trainer data): byte 2
        /// cadence (0xFF: none), bytes 5-6 power in the low 12 bits (0xFFF: none).
        /// </summary>
        protected override void Decode(byte[] page)
        {
            switch (page[0])
            {
                case 0x10:
                    Speed = UInt16(page, 4) * 0.0036;
                    break;
                case 0x19:
                    Cadence = page[2] == 0xFF ? -1 : page[2];
                    var power = UInt16(page, 5) & 0x0FFF;
                    Power = power == 0x0FFF ? -1 : power;
                    break;
            }
        }

        protected override void ClearReadings()
        {
            Speed = 0;
            Power = -1;
            Cadence = -1;
        }
    }
}
