using AntStick;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;
using System;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// ANT+ combined bike speed and cadence sensor (device type 121). Its pages carry no page number.
    /// </summary>
    public class ds_AntPlus_BikeSpeedCadence : AbstractAntDevice, ISpeedDevice, ICadenceDevice
    {
        public const byte AntDeviceType = 121;
        /// <summary>
        /// Metres; a 700x23C wheel.
        /// </summary>
        private const double WheelCircumference = 2.096;
        private readonly RevolutionCounter _crank = new RevolutionCounter();
        private readonly RevolutionCounter _wheel = new RevolutionCounter();

        public ds_AntPlus_BikeSpeedCadence(AntUsbStick stick, ushort deviceNumber)
            : base(stick, AntDeviceType, deviceNumber, SensorType.SpeedCadence, "Speed&Cadence")
        {
            ClearReadings();
        }

        public double Speed { get; private set; }
        public int Cadence { get; private set; }

        /// <summary>
        /// Bytes 0-1 crank event time, 2-3 crank revolutions, 4-5 wheel event time, 6-7 wheel
        /// revolutions.
        /// </summary>
        protected override void Decode(byte[] page)
        {
            if (_crank.Update(UInt16(page, 0), UInt16(page, 2), out var crankPerSecond))
            {
                Cadence = (int)Math.Round(crankPerSecond * 60);
            }
            if (_wheel.Update(UInt16(page, 4), UInt16(page, 6), out var wheelPerSecond))
            {
                Speed = wheelPerSecond * WheelCircumference * 3.6;
            }
        }

        protected override void ClearReadings()
        {
            Speed = 0;
            Cadence = -1;
            _crank.Clear();
            _wheel.Clear();
        }
    }
}
