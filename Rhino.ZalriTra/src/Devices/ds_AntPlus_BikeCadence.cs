/*
 * Turns the crank pages of an ANT+ cadence sensor into rpm: AbstractAntDevice hands each data page
 * to Decode, a RevolutionCounter gives revolutions per second, and that is scaled by 60.
 */
using AntStick;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// ANT+ bike cadence sensor (device type 122).
    /// </summary>
    public class ds_AntPlus_BikeCadence : AbstractAntDevice, ICadenceDevice
    {
        public const byte AntDeviceType = 122;
        private readonly RevolutionCounter _crank = new RevolutionCounter();

        public ds_AntPlus_BikeCadence(AntUsbStick stick, ushort deviceNumber)
            : base(stick, AntDeviceType, deviceNumber, SensorType.Cadence, "Cadence")
        {
            ClearReadings();
        }

        public int Cadence { get; private set; }

        /// <summary>
        /// Bytes 4-5 are the crank event time, 6-7 the cumulative crank revolutions.
        /// </summary>
        protected override void Decode(byte[] page)
        {
            // Example: event times 1024 then 2048 and revolutions 10 then 11 give 1 rev/s and a
            // Cadence of 60; 16 pages with no new event give 0.
            if (_crank.Update(UInt16(page, 4), UInt16(page, 6), out var perSecond))
            {
                Cadence = (int)System.Math.Round(perSecond * 60);
            }
        }

        protected override void ClearReadings()
        {
            Cadence = -1;
            // A cleared counter treats the next page as a baseline only, so the first reading
            // after a reconnect is not computed from stale times.
            _crank.Clear();
        }
    }
}
