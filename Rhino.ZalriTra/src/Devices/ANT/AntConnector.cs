using AntStick;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.ZalriTra.Devices.ANT
{
    /// <summary>
    /// Opens the ANT USB stick once and keeps one scan channel a sensor type open on it. Each
    /// sensor heard on a scan channel is listed once in discoveredDevices, Disconnected until the
    /// user connects it.
    /// </summary>
    public class AntConnector
    {
        private static readonly object locker = new object();
        private static AntConnector instance;
        private readonly AntUsbStick _stick;

        public List<AbstractAntDevice> discoveredDevices { get; } = new List<AbstractAntDevice>();

        /// <summary>
        /// The stick was found and opened.
        /// </summary>
        public bool IsAvailable => _stick != null;

        /// <summary>
        /// The first call opens the stick and starts the scan.
        /// </summary>
        public static AntConnector Instance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new AntConnector();
                }
                return instance;
            }
        }

        private AntConnector()
        {
            _stick = AntUsbStick.Open();
            if (_stick == null)
            {
                return;
            }
            Scan(ds_AntPlus_HeartRate.AntDeviceType, number => new ds_AntPlus_HeartRate(_stick, number));
            Scan(ds_AntPlus_BikeSpeedCadence.AntDeviceType, number => new ds_AntPlus_BikeSpeedCadence(_stick, number));
            Scan(ds_AntPlus_BikeCadence.AntDeviceType, number => new ds_AntPlus_BikeCadence(_stick, number));
            Scan(ds_AntPlus_BikePower.AntDeviceType, number => new ds_AntPlus_BikePower(_stick, number));
            Scan(ds_AntPlus_Fit.AntDeviceType, number => new ds_AntPlus_Fit(_stick, number));
        }

        private void Scan(byte deviceType, Func<ushort, AbstractAntDevice> create)
        {
            _stick.OpenChannel(deviceType, 0).Received += (number, page) =>
            {
                lock (discoveredDevices)
                {
                    if (!discoveredDevices.Any(d => d.DeviceType == deviceType && d.DeviceNumber == number))
                    {
                        discoveredDevices.Add(create(number));
                    }
                }
            };
        }
    }
}
