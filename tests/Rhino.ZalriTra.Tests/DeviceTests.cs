/*
 * Drives the ANT device layer through a test AntUsbStick that can fake broadcasts, drop devices
 * out of range, and record the pages sent. The stick is plugged once per test class, and the
 * connector singleton is created from it. Each test broadcasts pages for its own device numbers so
 * that discoveries from other tests cannot interfere. Devices are then taken from the connector's
 * discovered list, connected, and checked through the states and live values that the pages
 * produce.
 */
using AntStick;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services.Helper;
using System.Linq;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// The connector is the app's singleton, so every test puts its own device numbers in range.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Static, so the stick is plugged and the connector started once, when the class is first
        /// used.
        /// </summary>
        private static readonly AntUsbStick Stick = Plug();

        private static AntUsbStick Plug()
        {
            // The stick is set as Plugged before the connector is first asked for, so the
            // connector opens this stick.
            AntUsbStick.Plugged = new AntUsbStick();
            // As MainWindow.LoginSuccess does: the connector opens the stick and starts its scan.
            AntConnector.Instance();
            return AntUsbStick.Plugged;
        }

        private static readonly byte[] HeartRatePage = { 0x84, 0xFF, 0xFF, 0xFF, 0x00, 0x10, 0x05, 72 };
        private static readonly byte[] TrainerPage = { 0x10, 25, 0, 0, 0, 0, 0xFF, 0x24 };

        /// <summary>
        /// Single throws when the pair is missing or listed twice, so each lookup also checks that
        /// a device is listed exactly once.
        /// </summary>
        private static AbstractAntDevice Listed(byte deviceType, ushort deviceNumber)
        {
            return AntConnector.Instance().discoveredDevices.Single(d => d.DeviceType == deviceType && d.DeviceNumber == deviceNumber);
        }

        /// <summary>
        /// A broadcast is needed first, because a device can only be connected once the connector
        /// has discovered it.
        /// </summary>
        private static T Connected<T>(byte deviceType, ushort deviceNumber, byte[] firstPage) where T : AbstractAntDevice
        {
            Stick.Broadcast(deviceType, deviceNumber, firstPage);
            var device = (T)Listed(deviceType, deviceNumber);
            device.Connect();
            return device;
        }

        [Fact]
        public void SensorsInRangeAreListedOnceWithTheirKind()
        {
            var connector = AntConnector.Instance();
            // The same heart-rate sensor broadcasts twice. Listed(120, 101) would throw if that
            // produced two entries.
            Stick.Broadcast(120, 101, HeartRatePage);
            Stick.Broadcast(120, 101, HeartRatePage);
            // Device number 101 again, with another device type. The connector keys on both, so
            // this is a second, separate sensor.
            Stick.Broadcast(11, 101, 0x10, 1, 0xFF, 90, 0, 0, 0x2C, 0x01);
            Stick.Broadcast(17, 102, TrainerPage);
            Stick.Broadcast(121, 103, 0, 0, 0, 0, 0, 0, 0, 0);
            Stick.Broadcast(122, 104, 0x80, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0);

            Assert.True(connector.IsAvailable);
            Assert.Equal(SensorType.HeartRate, Listed(120, 101).Sensor);
            Assert.Equal(SensorType.Power, Listed(11, 101).Sensor);
            Assert.Equal(SensorType.Trainer, Listed(17, 102).Sensor);
            Assert.Equal(SensorType.SpeedCadence, Listed(121, 103).Sensor);
            Assert.Equal(SensorType.Cadence, Listed(122, 104).Sensor);
            // Discovery alone connects nothing: every sensor in this test's range stays
            // Disconnected.
            Assert.All(connector.discoveredDevices.Where(d => d.DeviceNumber >= 101 && d.DeviceNumber <= 104),
                d => Assert.Equal(DeviceState.Disconnected, d.State));
        }

        [Fact]
        public void ConnectAndDisconnectGoThroughTheStates()
        {
            var trainer = Connected<ds_AntPlus_Fit>(17, 201, TrainerPage);
            // Connect only moves the device to Connecting. It reaches Connected when a page
            // arrives after that.
            Assert.Equal(DeviceState.Connecting, trainer.State);

            Stick.Broadcast(17, 201, 0x19, 1, 80, 0, 0, 200, 0x00, 0x30);
            Assert.Equal(DeviceState.Connected, trainer.State);
            Assert.Equal(200, trainer.Power);

            Stick.OutOfRange(17, 201);
            // Going out of range sends the device back to searching and clears its power to -1,
            // the value used for a missing reading.
            Assert.Equal(DeviceState.Searching, trainer.State);
            Assert.Equal(-1, trainer.Power);

            // A page after out-of-range reconnects without another Connect call.
            Stick.Broadcast(17, 201, TrainerPage);
            Assert.Equal(DeviceState.Connected, trainer.State);

            // After Disconnect(true), further pages from the same sensor do not bring it back.
            trainer.Disconnect(true);
            Stick.Broadcast(17, 201, TrainerPage);
            Assert.Equal(DeviceState.Disconnected, trainer.State);
        }

        [Fact]
        public void LiveValuesAreDecodedFromAntPages()
        {
            // Device number 301 is shared by four device types, each a separate device.
            var heart = Connected<ds_AntPlus_HeartRate>(120, 301, HeartRatePage);
            var power = Connected<ds_AntPlus_BikePower>(11, 301, new byte[] { 0x10, 1, 0xFF, 0xFF, 0, 0, 0, 0 });
            var cadence = Connected<ds_AntPlus_BikeCadence>(122, 301, new byte[] { 0, 0xFF, 0xFF, 0xFF, 0x00, 0xFC, 0xFF, 0xFF });
            var speedCadence = Connected<ds_AntPlus_BikeSpeedCadence>(121, 301, new byte[8]);
            // Right after Connect, no reading has been decoded yet, so the values read -1.
            Assert.Equal(-1, heart.HeartRate);
            Assert.Equal(-1, power.Power);

            Stick.Broadcast(120, 301, HeartRatePage);
            Stick.Broadcast(11, 301, 0x10, 2, 0xFF, 90, 0, 0, 0x2C, 0x01);
            Stick.Broadcast(122, 301, 0x80, 0xFF, 0xFF, 0xFF, 0x00, 0xFC, 0xFF, 0xFF);
            Stick.Broadcast(121, 301, new byte[8]);
            // Cadence needs two crank events to work out a rate, so after one page it is still -1.
            Assert.Equal(-1, cadence.Cadence);
            // 1.5 s and 2 revolutions later, both counters rolled over.
            Stick.Broadcast(122, 301, 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0x02, 0x01, 0x00);
            // 1 s: one crank and five wheel revolutions.
            Stick.Broadcast(121, 301, 0x00, 0x04, 0x01, 0x00, 0x00, 0x04, 0x05, 0x00);

            Assert.Equal(72, heart.HeartRate);
            Assert.Equal(300, power.Power);
            Assert.Equal(90, power.Cadence);
            // 2 crank revolutions in 1.5 s is 2 / 1.5 × 60 = 80 rpm.
            Assert.Equal(80, cadence.Cadence);
            // One crank revolution in 1 s is 60 rpm.
            Assert.Equal(60, speedCadence.Cadence);
            // Five revolutions in one second times 2.096 per revolution, scaled by 3.6 from
            // per-second to km/h. Compared to 6 decimal places.
            Assert.Equal(5 * 2.096 * 3.6, speedCadence.Speed, 6);
            // A stopped crank repeats its last event time: about 4 s of such pages read as 0.
            for (var page = 0; page < 16; page++)
            {
                Stick.Broadcast(122, 301, 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0x02, 0x01, 0x00);
            }
            Assert.Equal(0, cadence.Cadence);

            Stick.Broadcast(120, 301, 0x04, 0xFF, 0xFF, 0xFF, 0x00, 0x14, 0x06, 0);
            Stick.Broadcast(11, 301, 0x10, 3, 0xFF, 0xFF, 0, 0, 0x2C, 0x01);
            // These last pages make both readings report -1 again, the same missing value as
            // before any data.
            Assert.Equal(-1, heart.HeartRate);
            Assert.Equal(-1, power.Cadence);
        }

        [Fact]
        public void TrainerDecodesItsPagesAndCommonPages()
        {
            var trainer = Connected<ds_AntPlus_Fit>(17, 302, TrainerPage);
            Stick.Broadcast(17, 302, 0x10, 25, 0, 0, 0x8D, 0x20, 0xFF, 0x24);
            Stick.Broadcast(17, 302, 0x19, 7, 85, 0, 0, 0xFA, 0x30, 0x00);
            Stick.Broadcast(17, 302, 0x50, 0xFF, 0xFF, 3, 89, 0, 0x3B, 0x0B);
            Stick.Broadcast(17, 302, 0x51, 0xFF, 5, 42, 0x15, 0xCD, 0x5B, 0x07);

            // 8.333 per second times 3.6 converts to km/h.
            Assert.Equal(8.333 * 3.6, trainer.Speed, 6);
            Assert.Equal(85, trainer.Cadence);
            Assert.Equal(250, trainer.Power);
            Assert.Equal(89, trainer.ManufacturerId);
            Assert.Equal(2875, trainer.AntModelId);
            // GetProductionInformation combines the device number with the values from the
            // manufacturer and product pages decoded above.
            Assert.Equal("Trainer 302: manufacturer 89, model 2875, software 42.5, serial 123456789", trainer.GetProductionInformation());
        }

        [Fact]
        public void TrainerSendsTheFecControlPageOfEachMode()
        {
            var trainer = Connected<ds_AntPlus_Fit>(17, 401, TrainerPage);
            // The rider weight is set before any control page is sent.
            trainer.RiderWeight = 75.5;
            trainer.SetErgMode(200 * 4);
            trainer.SetResistanceMode(36);
            trainer.SetWindResistance();
            trainer.SetTrackResistance(5.5);
            trainer.SetTrackResistance(-3);
            trainer.Disconnect(true);
            trainer.SetErgMode(100 * 4);

            // Sent records every page the stick transmitted. Here it is filtered to this trainer.
            var sent = Stick.Sent.Where(p => p.DeviceType == 17 && p.DeviceNumber == 401).Select(p => p.Data).ToList();
            // An exact comparison checks both order and count. Any extra page, including one from
            // the SetErgMode after Disconnect(true), would fail it.
            Assert.Equal(new[]
            {
                new byte[] { 0x37, 0x7E, 0x1D, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF },
                new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x20, 0x03 },
                new byte[] { 0x30, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 72 },
                new byte[] { 0x32, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 127, 100 },
                new byte[] { 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0x46, 0x50, 0xFF },
                new byte[] { 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0xF4, 0x4C, 0xFF },
            }, sent);
        }

        [Fact]
        public void VirtualPowerDeviceLetsARideStartWithoutHardware()
        {
            // TestPower is static configuration. The virtual device reports it as its power.
            ConfigHelper.TestPower = 150;
            var device = new VirtualPowerDevice();
            // StartPlan's gate: a connected trainer or power meter.
            Assert.Equal(DeviceState.Connected, device.State);
            Assert.Equal(SensorType.Power, device.Sensor);
            Assert.Equal(150, ((IPowerDevice)device).Power);
        }
    }
}
