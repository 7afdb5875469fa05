/*
 * Presents one ANT device in the device list and lets the user connect or disconnect it. Assigning
 * Device starts a one-second timer whose ticks call BindData. BindData reports the device state to
 * the StateChange callback and copies readings, display name, icon path and visibility flags into
 * bindable properties. Readings come through whichever speed, power, cadence and heart-rate
 * interfaces the device implements, while the icon and visibility flag follow its sensor type.
 * Execute, bound through ExecuteDelegateCommand, connects or disconnects depending on the current
 * state.
 */
using System;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.ViewModels
{
    public class DeviceViewModel : BaseViewModel
    {
        private AbstractAntDevice _device;
        /// <summary>
        /// Each set attaches the timer handler again and re-enables it.
        /// </summary>
        public AbstractAntDevice Device
        {
            get { return _device; }
            set
            {
                SetProperty(ref _device, value);
                SetTimerParam();
            }
        }
        /// <summary>
        /// Three dashes is the placeholder while disconnected; a connected device with no valid
        /// reading shows two dashes instead.
        /// </summary>
        private String speed = "---";
        private String power = "---";
        private String cadence = "---";
        private String heartRate = "---";

        private string _deviceId = "";
        private string _name;
        public bool _noConnected = true;
        private string _ico;

        public String Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public String IcoUrl
        {
            get { return _ico; }
            private set { SetProperty(ref _ico, value); }
        }

        public string Speed
        {
            get { return speed; }
            set { SetProperty(ref speed, value); }
        }

        public string Power
        {
            get { return power; }
            set { SetProperty(ref power, value); }
        }

        public string Cadence
        {
            get { return cadence; }
            set { SetProperty(ref cadence, value); }
        }

        public string HeartRate
        {
            get { return heartRate; }
            set { SetProperty(ref heartRate, value); }
        }

        public bool ShowPowerData
        {
            get { return _showPowerData; }
            set { SetProperty(ref _showPowerData, value); }
        }

        public bool ShowCadenceData
        {
            get { return _showCadenceData; }
            set { SetProperty(ref _showCadenceData, value); }
        }

        public bool ShowHeartRateData
        {
            get { return _showHeartRateData; }
            set { SetProperty(ref _showHeartRateData, value); }
        }


        /// <summary>
        /// Called on every timer tick with the device state and without a null check, so it must be
        /// set before the first tick; the constructor assigns it right after Device.
        /// </summary>
        public Action<DeviceState> StateChange;
        private readonly AntManufacturerService antManufacturerService;

        public string DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value); }
        }

        public bool NoConnected
        {
            get { return _noConnected; }
            set { SetProperty(ref _noConnected, value); }
        }

        private bool _showPowerData;
        private bool _showCadenceData;
        private bool _showHeartRateData;
        private bool _showSpeedCadence;

        public bool ShowSpeedCadence
        {
            get { return _showSpeedCadence; }
            set { SetProperty(ref _showSpeedCadence, value); }
        }

        public DelegateCommand ExecuteDelegateCommand { get; private set; }

        /// <summary>
        /// With no synchronizing object, this timer raises Elapsed on a thread-pool thread, so
        /// BindData and the property setters it calls run off the UI thread.
        /// </summary>
        private System.Timers.Timer aTimer = new System.Timers.Timer();

        public DeviceViewModel(AbstractAntDevice device, Action<DeviceState> change)
        {
            // Device is assigned first, which starts the timer; its first Elapsed comes one
            // interval later.
            Device = device;
            StateChange = change;
            ExecuteDelegateCommand = new DelegateCommand(Execute);
            antManufacturerService = new AntManufacturerService();
        }

        private void Execute()
        {
            // Disconnected and Searching both count as not connected, so the command starts a
            // connection.
            if (Device.State == DeviceState.Disconnected || Device.State == DeviceState.Searching)
            {

                // Only power meters and trainers get the check below: a connected or connecting
                // device of the same sensor type blocks another.
                if (Device.Sensor == SensorType.Power || Device.Sensor == SensorType.Trainer)
                {
                    //在设备已连接的情况时，直接强制连接会报500错误，所以先判断是否已经有设备已连接
                    if (AntConnector.Instance().discoveredDevices.Any(d => (d.State == DeviceState.Connected || d.State == DeviceState.Connecting) && d.Sensor == Device.Sensor))
                    {
                        // E.g. with one trainer already Connecting, connecting a second trainer
                        // shows the Device.Msg1 text and returns without calling Connect.
                        ShowMsg(GetLang("Device.Msg1"), "", true);
                        return;
                    }
                }

                Device.Connect();
            }
            else
            {
                // Any state other than disconnected or searching is treated as a request to disconnect.
                Device.Disconnect(true);
            }
        }

        private void SetTimerParam()
        {
            aTimer.Elapsed += ATimer_Elapsed;
            // With AutoReset true the timer keeps raising Elapsed every 1000 ms, and setting
            // Enabled starts it.
            aTimer.Interval = 1000;
            aTimer.AutoReset = true;

            aTimer.Enabled = true;
        }

        private void ATimer_Elapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            BindData();
        }

        public void BindData()
        {
            // The state is reported first, on every tick and in every state, before any property
            // changes.
            StateChange(Device.State);
            // The device number gets an ID prefix, e.g. 12345 becomes "ID: 12345".
            DeviceId = $"ID: {Device.searchProfile.deviceNumber}";

            Name = HandlerName(Device.Name);
            // Connected refreshes readings, icon and data flag; Connecting matches neither branch
            // and keeps every value from the previous tick.
            if (Device.State == DeviceState.Connected)
            {
                NoConnected = false;

                // A device can implement several reading interfaces, and each one it implements is
                // refreshed.
                if (Device is ISpeedDevice)
                {
                    var speedDevice = Device as ISpeedDevice;
                    // One decimal plus a unit suffix, e.g. 25 becomes "25.0kph".
                    Speed = speedDevice.Speed.ToString("0.0") + "kph";
                }

                if (Device is IPowerDevice)
                {
                    var powerDevice = (Device as IPowerDevice);
                    var power = powerDevice.Power;
                    // A value of -1 or lower marks a missing reading and shows two dashes;
                    // otherwise it is rounded to a whole number, e.g. 0 shows "0".
                    if (power <= -1)
                    {
                        Power = "--";
                    }
                    else Power = power.ToString("0");
                }

                if (Device is ICadenceDevice)
                {
                    var cadenceDevice = Device as ICadenceDevice;
                    var cadence = cadenceDevice.Cadence;
                    if (cadence <= -1)
                    {
                        Cadence = "--";
                    }
                    else
                    {
                        Cadence = cadence.ToString("0");
                    }
                }

                if (Device is IHeartRateDevice)
                {
                    var heartRateDevice = Device as IHeartRateDevice;
                    var heartRate = heartRateDevice.HeartRate;
                    if (heartRate <= -1)
                    {
                        HeartRate = "--";
                    }
                    else
                    {
                        // Heart rate keeps one decimal, so 72 shows "72.0".
                        HeartRate = heartRate.ToString("0.0");
                    }
                }

                // Sensor types outside these five leave the icon and flags unchanged.
                switch (Device.Sensor)
                {
                    case SensorType.Trainer:
                        IcoUrl = "/Images/骑行台-已连接.PNG";
                        ShowPowerData = true;
                        break;
                    case SensorType.Cadence:
                        IcoUrl = "/Images/踏频-已连接.PNG";
                        ShowCadenceData = true;
                        break;
                    case SensorType.HeartRate:
                        IcoUrl = "/Images/心率计-已连接.PNG";
                        ShowHeartRateData = true;
                        break;
                    case SensorType.Power:
                        IcoUrl = "/Images/功率计-已连接.PNG";
                        ShowPowerData = true;
                        break;
                    case SensorType.SpeedCadence:
                        IcoUrl = "/Images/速度-踏频-已连接.PNG";
                        ShowSpeedCadence = true;
                        break;

                }

            }
            else if (Device.State != DeviceState.Connecting)
            {
                // Any state other than Connected or Connecting resets all four readings to the
                // placeholder and hides the sensor's data.
                NoConnected = true;

                Speed = "---";
                Power = "---";
                Cadence = "---";
                HeartRate = "---";
                switch (Device.Sensor)
                {
                    case SensorType.Trainer:
                        IcoUrl = "/Images/骑行台-未连接.PNG";
                        ShowPowerData = false;
                        break;
                    case SensorType.Cadence:
                        IcoUrl = "/Images/踏频-未连接.PNG";
                        ShowCadenceData = false;
                        break;
                    case SensorType.HeartRate:
                        IcoUrl = "/Images/心率计-未连接.PNG";
                        ShowHeartRateData = false;
                        break;
                    case SensorType.Power:
                        IcoUrl = "/Images/功率计-未连接.PNG";
                        ShowPowerData = false;
                        break;
                    case SensorType.SpeedCadence:
                        IcoUrl = "/Images/速度-踏频-未连接.PNG";
                        ShowSpeedCadence = false;
                        break;

                }
            }

        }


        /// <summary>
        /// In any language other than en, only the first keyword found, in the order checked, is
        /// replaced, e.g. a name holding both Trainer and Power has only Trainer replaced.
        /// Speed&amp;Cadence is kept out of the Cadence branch, so such a name reaches the last
        /// branch and is replaced whole. With en the name returns unchanged.
        /// </summary>
        private string HandlerName(string name)
        {
            if (PubCommData.Language != "en")
            {

                if (name.Contains("Trainer"))
                {
                    name = name.Replace("Trainer", "骑行台");
                }
                else if (name.Contains("Cadence") && !name.Contains("Speed&Cadence"))
                {
                    name = name.Replace("Cadence", "踏频计");
                }
                else if (name.Contains("HeartRate"))
                {
                    name = name.Replace("HeartRate", "心率带");
                }
                else if (name.Contains("Power"))
                {
                    name = name.Replace("Power", "功率计");
                }
                else if (name.Contains("Speed&Cadence"))
                {
                    name = name.Replace("Speed&Cadence", "速度踏频计");
                }
            }

            return name;
        }
    }
}
