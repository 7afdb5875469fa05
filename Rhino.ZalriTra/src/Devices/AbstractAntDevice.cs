using AntStick;
using Rhino.ZalriTra.Model.Enum;

namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// What the channel of a device searches for: the ANT+ device type and the device number.
    /// </summary>
    public class SearchProfile
    {
        public byte deviceType;
        public ushort deviceNumber;
    }

    /// <summary>
    /// An ANT+ sensor found by the AntConnector. Connect opens a channel of its own on the stick;
    /// the broadcast pages that arrive on it are decoded into the values of the device interfaces.
    /// </summary>
    public abstract class AbstractAntDevice
    {
        private readonly AntUsbStick _stick;
        private AntChannel _channel;
        private int _swRevisionMain = 0xFF;
        private int _swRevisionSupplemental = 0xFF;
        private uint _serialNumber = 0xFFFFFFFF;

        protected AbstractAntDevice(AntUsbStick stick, byte deviceType, ushort deviceNumber, SensorType sensor, string name)
        {
            _stick = stick;
            searchProfile = new SearchProfile { deviceType = deviceType, deviceNumber = deviceNumber };
            Sensor = sensor;
            Name = name;
        }

        public string Name { get; }
        public DeviceState State { get; protected set; } = DeviceState.Disconnected;
        public SensorType Sensor { get; }
        public SearchProfile searchProfile { get; }
        public ushort DeviceNumber => searchProfile.deviceNumber;
        public byte DeviceType => searchProfile.deviceType;
        /// <summary>
        /// From common page 80; 0 until it arrives.
        /// </summary>
        public int ManufacturerId { get; private set; }
        /// <summary>
        /// The model number of common page 80; null until it arrives.
        /// </summary>
        public int? AntModelId { get; private set; }

        public virtual void Connect()
        {
            _channel?.Close();
            ClearReadings();
            State = DeviceState.Connecting;
            _channel = _stick.OpenChannel(DeviceType, DeviceNumber);
            _channel.Received += (number, page) => Receive(page);
            _channel.Lost += () => Disconnect(false);
        }

        /// <summary>
        /// closeChannel false keeps the channel open to search for the sensor again.
        /// </summary>
        public virtual void Disconnect(bool closeChannel)
        {
            ClearReadings();
            if (closeChannel)
            {
                _channel?.Close();
                _channel = null;
                State = DeviceState.Disconnected;
            }
            else
            {
                State = DeviceState.Searching;
            }
        }

        public string GetProductionInformation()
        {
            var software = _swRevisionMain == 0xFF ? "?" : _swRevisionSupplemental == 0xFF
                ? $"{_swRevisionMain}" : $"{_swRevisionMain}.{_swRevisionSupplemental}";
            var serial = _serialNumber == 0xFFFFFFFF ? "?" : $"{_serialNumber}";
            return $"{Name} {DeviceNumber}: manufacturer {ManufacturerId}, model {AntModelId?.ToString() ?? "?"}, software {software}, serial {serial}";
        }

        /// <summary>
        /// Sends a control page to the sensor as an acknowledged message; nothing while it has no channel.
        /// </summary>
        protected void SendAcknowledged(byte[] page)
        {
            _channel?.SendAcknowledged(page);
        }

        /// <summary>
        /// The data page number of a page. Heart rate and bike cadence pages keep a toggle bit in
        /// bit 7; combined speed and cadence pages carry none (-1).
        /// </summary>
        private int PageNumber(byte[] page)
        {
            switch (DeviceType)
            {
                case ds_AntPlus_BikeSpeedCadence.AntDeviceType:
                    return -1;
                case ds_AntPlus_HeartRate.AntDeviceType:
                case ds_AntPlus_BikeCadence.AntDeviceType:
                    return page[0] & 0x7F;
                default:
                    return page[0];
            }
        }

        protected abstract void Decode(byte[] page);

        /// <summary>
        /// Sets every value to "no reading".
        /// </summary>
        protected abstract void ClearReadings();

        private void Receive(byte[] page)
        {
            State = DeviceState.Connected;
            switch (PageNumber(page))
            {
                case 80: // Manufacturer's Information
                    ManufacturerId = page[4] | page[5] << 8;
                    AntModelId = page[6] | page[7] << 8;
                    break;
                case 81: // Product Information
                    _swRevisionSupplemental = page[2];
                    _swRevisionMain = page[3];
                    _serialNumber = (uint)(page[4] | page[5] << 8 | page[6] << 16 | page[7] << 24);
                    break;
                default:
                    Decode(page);
                    break;
            }
        }

        protected static int UInt16(byte[] page, int index)
        {
            return page[index] | page[index + 1] << 8;
        }
    }

    /// <summary>
    /// Cumulative revolutions stamped with an event time in 1/1024 s, as bike sensors send them;
    /// both counters roll over at 65536.
    /// </summary>
    internal class RevolutionCounter
    {
        private int? _lastTime;
        private int _lastRevolutions;
        private int _stalePages;
        /// <summary>
        /// About 4 s of pages, at 4 a second, with no new event: the sensor has stopped.
        /// </summary>
        private const int StopPages = 16;

        /// <summary>
        /// Revolutions per second since the previous event; false on the first page and while the
        /// event time has not changed, until StopPages such pages report 0.
        /// </summary>
        public bool Update(int eventTime, int revolutions, out double perSecond)
        {
            perSecond = 0;
            var elapsed = (eventTime - _lastTime.GetValueOrDefault()) & 0xFFFF;
            var counted = (revolutions - _lastRevolutions) & 0xFFFF;
            var isNew = _lastTime != null && elapsed != 0;
            _stalePages = isNew || _lastTime == null ? 0 : _stalePages + 1;
            if (isNew)
            {
                perSecond = counted * 1024.0 / elapsed;
            }
            _lastTime = eventTime;
            _lastRevolutions = revolutions;
            return isNew || _stalePages >= StopPages;
        }

        public void Clear()
        {
            _lastTime = null;
        }
    }
}
