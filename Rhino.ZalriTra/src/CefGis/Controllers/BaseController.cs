/*
 * Shared base for the map-page controllers. The constructor sets up the workout service and the
 * main window. CheckAnt picks the ANT device that will take resistance commands and records its
 * identity for uploads. The other helpers show dialogs on the UI thread, fetch or upload server
 * data, and expose configuration and the current user. The per-ride sample fields are written by
 * subclasses and zeroed by Dispose. The static exit flag and route cache are shared by every
 * controller instance, so a value set through one controller is seen by all of them.
 */
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rhino.ZalriTra.CefGis.Controllers
{
    abstract class BaseController : IDisposable
    {
        /// <summary>
        /// Keyed by URL and filled only for "file" requests. Entries are never removed, so each
        /// route file URL is fetched from the server at most once per process.
        /// </summary>
        static Dictionary<string, string> _routeDataCache = new Dictionary<string, string>();
        /// <summary>
        /// Static and shared across controllers. When true, the cycling timer disposes its
        /// controller on its next tick, and Dispose sets it back to false.
        /// </summary>
        static public bool baseExit { get; set; } = false;
        public MainWindow mainWindow;
        protected AbstractAntDevice _device;
        protected AntConnector _antConnector;
        protected MapWorkoutService service;
        protected int _TimeCount=0    ;
        protected double _Power=0;
        protected double _Speed=0;
        protected double? _Cadence = 0;
        protected int? _HeartRate = 0;
        protected double _Distance=0;
        protected bool _pause=false;
        protected int _totalSeconds=0; 

        /// <summary>
        /// ANT设备相关 获取信息并传递到服务器中
        /// </summary>
        public int ManufacturerId { get; private set; }
        public string DeviceNumber { get; private set; }
        public int? AntModelId { get; private set; }
        public BaseController()
        {  
            service = new MapWorkoutService();
            mainWindow = MainWindow.getInstance();
        }
        public bool CheckAnt()
        {
            // When the configuration needs no device the check passes at once, and _device, the
            // connector and the device identity keep whatever values they had.
            if (!ConfigHelper.IsNeedContectedToDevice)
            {
                return true;
            }

            _antConnector = AntConnector.Instance();

            // Only connected trainer or power sensors can take resistance commands.
            var devices = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && (d.Sensor == SensorType.Trainer || d.Sensor == SensorType.Power));

            if (devices.Count() > 0)
            {
                // A trainer is preferred over a power sensor when both are connected.
                _device = devices.OrderByDescending(d => d.Sensor == SensorType.Trainer).First();

                //atp增加配置当前体重
                if (null != _device && _device is IRequiresRiderWeight fitDevice)
                {
                    fitDevice.RiderWeight = PubCommData.CurrentUser.Weight;
                }

                //骑行启动获取 设备信息
                ManufacturerId = _device.ManufacturerId;

                // For example, device number 12345 of type 17 gives "12345,17".
                DeviceNumber = string.Format("{0},{1}", _device.DeviceNumber, _device.DeviceType);
                AntModelId = _device.AntModelId;
            }
            else
            {
                // Dispatcher.Invoke runs the lambda on the UI thread and waits for it to finish.
                // The device settings window is opened after the tip so the rider can connect a
                // trainer.
                mainWindow.Dispatcher.Invoke(() =>
                {
                    this.ShowTips(View.GetLang("Common.ConnectDeviceMsg"));
                    this.StartConfig();

                });
                return false;
            }

            // Checked only after a device has been found, so a rider without a positive FTP cannot
            // start even with a trainer connected.
            if (PubCommData.CurrentUser.FTP <= 0)
            {

                mainWindow.Dispatcher.Invoke(() =>
                {
                    this.ShowTips(View.GetLang("StartPlan.SetFtpMsg"));
                });
                return false;

            }

            if (null == _device)
            {
                mainWindow.Dispatcher.Invoke(() =>
                {
                    this.ShowTips(View.GetLang("Common.ConnectDeviceMsg"));
                    this.StartConfig();
                });
                return false;
            }
            return true;
        }

        public bool MessageShow(string title, string msg, string btnname, bool hideCancelBtn = false, string cancelText = "")
        {
            // A null dialog result, like false, makes this return false.
            bool? result = false;
            mainWindow.Dispatcher.Invoke(() =>
            {
            result  = MyMessageBox.Show(title, msg, btnname, hideCancelBtn, cancelText);
            });
            return result.HasValue && result.Value;
        }

        public bool ShowTips(string msg)
        {
            // Unlike MessageShow, this does not use the dispatcher itself, so callers off the UI
            // thread wrap it in Dispatcher.Invoke, as CheckAnt does.
            return MyMessageBox.Show(msg).GetValueOrDefault(false);
        }

        public void StartConfig()
        {
            mainWindow.Dispatcher.Invoke(() =>
            {
                DevicesView page = new DevicesView { };
                WhiteBoard window = new WhiteBoard(1040, 639, System.Windows.ResizeMode.CanResize)
                {
                    WhiteBoardGrid = { Children = {page} },
                };
                window.Show();
            });
        }

        public string getResponseFromServer(string url, object request, string type)
        {
            // Only "file" responses are served from or added to the cache; every other request
            // type goes to the server each time.
            if (type == "file" && _routeDataCache.ContainsKey(url))
            {
                 return _routeDataCache[url];
            }
            string rs = service.GetResponseFromServer(url, request, type);
            if (type == "file")
            _routeDataCache.Add(url, rs);
            return rs;
        }

        public string UploadFile(string url, object data, string fileName, string fileData)
        {
            Dictionary<string, Stream> streamFile = new Dictionary<string, Stream>();
            if (!string.IsNullOrWhiteSpace(fileName) && !string.IsNullOrWhiteSpace(fileData))
            {
                // Every "base64," substring is removed before decoding. Text that is still not
                // valid Base64 makes Convert.FromBase64String throw.
                var fileStream = new MemoryStream(Convert.FromBase64String(fileData.Replace("base64,", "")));
                streamFile.Add(fileName, fileStream);
            }
            // With a blank name or blank data the dictionary is passed empty, so only the data
            // object accompanies the request.
            return service.Upload(url, data, streamFile);
        }

        public string GetMapboxAccessToken()
        {
            return ConfigHelper.MapboxAccessToken;
        }

        public t_user GetCurrentUser()
        {
            return PubCommData.CurrentUser;
        }

        public virtual void Dispose()
        {
            // Clears the shared exit flag along with this controller's last sensor samples, so a
            // later ride does not start from stale values.
            baseExit = false;
            _Power = 0;
            _Speed = 0;
            _Cadence = 0;
            _HeartRate = 0;
            _Distance = 0;
            _TimeCount = 0;
            Console.WriteLine("设备被释放");
        }
    }
}
