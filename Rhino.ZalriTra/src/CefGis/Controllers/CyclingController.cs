/*
 * Runs a single ride window. Init builds the route and the ride-mode object for the chosen mode,
 * and StartPlan checks the ANT setup and starts a one-second timer. Each tick reads the connected
 * speed, heart-rate, power and cadence devices, adds to the distance, and hands the samples to the
 * mode object's RunMain. The page calls SetCyClingModelData to switch between free riding, fixed
 * resistance and route slope, which are forwarded to the trainer chosen by CheckAnt. Saving,
 * closing or the shared exit flag end the ride: the timer stops, the trainer is flattened and the
 * mode object is disposed.
 */
using CefSharp.WinForms;
using Rhino.ZalriTra.CefGis.Model;
using Rhino.ZalriTra.CefGis.Model.CyclingModels;
using Rhino.ZalriTra.CefGis.Model.RiderModels;
using Rhino.ZalriTra.CefGis.Model.RouteModels;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Helper.Extensions;
using Rhino.ZalriTra.Services.Helper;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Timers;

namespace Rhino.ZalriTra.CefGis.Controllers
{
    /// <summary>
    /// Drives one ride window: picks the ride mode object, polls connected sensors on a timer once a
    /// second, and forwards trainer resistance commands to the controlling ANT device.
    /// </summary>
    class CyclingController : BaseController
    {
        /// <summary>
        /// A new timer is created by every Start call. Init and Dispose close the existing one so
        /// that an old timer does not keep feeding a mode object.
        /// </summary>
        protected Timer _mainTimer;
        /// <summary>
        /// Kept from Init and passed back to the mode object when the ride is saved.
        /// </summary>
        SelectParamModel SelectParam;

        /// <summary>
        /// 该模式中坡度影响的敏感程度
        /// </summary>
        int _sensitivity = PubCommData.CurrentUser.Sensitivity;

        ChromiumWebBrowser _webBrowser;
        public CyclingController(ChromiumWebBrowser webBrowser)
        {
            this._webBrowser = webBrowser;
            // The browser's main frame is registered under BrowserWindow.Cycling in
            // CefBrowserPool, and that window is marked current.
            CefSharp.IFrame frame = webBrowser.GetBrowser().MainFrame;
            CefBrowserPool.SetFrame(BrowserWindow.Cycling, frame);
            CefBrowserPool.currentBrowser = BrowserWindow.Cycling;
        }


        public void SetCyclingStatus()
        {
            recorderData.CyclingState = CyclingStateEnum.Cycling;
        }


        #region 获取设备.

        /// <summary>
        /// Each device getter queries the discovered list again on every access, so a device that
        /// connects or drops mid-ride is picked up on the next timer tick.
        /// </summary>
        ISpeedDevice SpeedDevice
        {
            get
            {
                // The connector is only assigned once CheckAnt passes its configuration check.
                // Until then every device getter returns null and the matching reading falls back.
                if (_antConnector == null)
                {
                    return null;
                }

                // Only connected devices count; when several match, the first in discovery order is
                // used.
                var device = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && d is ISpeedDevice)
                    .FirstOrDefault();
                if (device != null)
                {
                    return device as ISpeedDevice;
                }


                return null;
            }
        }

        IHeartRateDevice HeartDevice
        {
            get
            {
                if (_antConnector == null)
                {
                    return null;
                }

                var device = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && d is IHeartRateDevice)
                    .FirstOrDefault();
                if (device != null)
                {
                    return device as IHeartRateDevice;
                }

                return null;
            }
        }

        IPowerDevice PowerDevice
        {
            get
            {
                if (_antConnector == null)
                {
                    return null;
                }

                // A device reporting the Power sensor type is preferred; any other connected device
                // implementing IPowerDevice is the fallback.
                var list = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && d is IPowerDevice).ToList();
                var device = list.FirstOrDefault(d => d.Sensor == SensorType.Power);

                if (device != null)
                {
                    return device as IPowerDevice;
                }
                else if (list.Any())
                {
                    return list.FirstOrDefault() as IPowerDevice;
                }
                return null;
            }
        }

        ICadenceDevice CadenceDevice
        {
            get
            {
                if (_antConnector == null)
                {
                    return null;
                }

                var list = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && d is ICadenceDevice).ToList();
                // Preference order is a dedicated cadence sensor, then a combined cadence and
                // speed sensor, then any connected device implementing ICadenceDevice.
                var device = list.FirstOrDefault(d => d.Sensor == SensorType.Cadence);
                if (null != device)
                {
                    return device as ICadenceDevice;
                }

                device = list.FirstOrDefault(d => d.Sensor == SensorType.SpeedCadence);
                if (null != device)
                {
                    return device as ICadenceDevice;
                }

                if (list.Any())
                {
                    return list.FirstOrDefault() as ICadenceDevice;
                }
                return null;
            }
        }
        #endregion

        RecorderDataModel recorderData
        {
            get
            {
                // Null until Init has created a mode object. SetCyClingModelData and StopPlan
                // check for this before touching it.
                return CyclingModel?.recorderData;
            }
        }
        BaseCycling CyclingModel { get; set; }

        public List<MapRecordRanking> rankings
        {
            get
            {
                // Only the review mode carries rankings of earlier rides. Other modes give null,
                // which ResetMapRankingData treats as no extra riders.
                if (CyclingModel is ReviewModel)
                {
                    return (CyclingModel as ReviewModel).rankings;
                }
                return null;
            }
        }

        Route Route { get; set; }
        public void Init(string model, SelectParamModel param)
        {
            // Closing an earlier ride's timer keeps it from calling RunMain on the mode object
            // that is replaced below.
            if (_mainTimer != null)
            {
                _mainTimer.Close();
            }

            SelectParam = param;
            CyclingModel m = model.ParseEnum<CyclingModel>();

            // Clears an exit request left by an earlier close, so the new ride's first tick does
            // not dispose it at once.
            if (baseExit)
            {
                baseExit = false;
            }

            Route = RouteFactory.GetNewInstance(param.RouteId);
            // A mode with no case below leaves CyclingModel unchanged.
            switch (m)
            {
                case Model.CyclingModel.Single:
                    CyclingModel = new SingleModel(Route, param);
                    break;
                case Model.CyclingModel.Online:
                    CyclingModel = new OnlineModel(Route, param);
                    break;
                case Model.CyclingModel.Review:
                    // A review needs at least one rider to compare against. Returning here leaves
                    // the previous mode object, or null, in place.
                    if (param.RankingsId.Count == 0)
                    {
                        UIHelper.ShowError(View.GetLang("MapboxController.PSelectARider"));
                        return;
                    }
                    CyclingModel = new ReviewModel(Route, param);
                    break;
                case Model.CyclingModel.Competition:
                    CyclingModel = new CompetitionModel(Route, param);
                    break;
                case Model.CyclingModel.GlobalCycling:
                    CyclingModel = new GlobalCyclingModel(Route, param);
                    break;
            }


        }
        public List<BaseRider> GetRiders()
        {
            return CyclingModel.riders;
        }

        public void StartPlan()
        {
            // CheckAnt shows its own message when it fails, so this returns without starting the
            // timer.
            if (!CheckAnt())
            {
                return;
            }
            // The 1000 ms interval matters because UpdateDistance treats each tick as one second
            // of riding.
            Start(1000);
        }



        public MapRoute GetMapRouteData()
        {
            return Route.RouteInstance;
        }



        public MapDataModel GetElevationArray()
        {
            return Route.JsonData;
        }

        /// <summary>
        /// 保存骑行数据
        /// </summary>
        public JsonResult SaveCyclingData(string base64 = "", bool closeAndShow = true)
        {
            // Puts the mode object into its stopped state before saving. The timer keeps ticking
            // until Dispose runs.
            Stop();
            // The manufacturer, device number and model come from the last successful CheckAnt on
            // this controller. Without one they are 0, null and null.
            var r = CyclingModel.SaveData(SelectParam, base64, ManufacturerId, DeviceNumber, AntModelId);
            // On failure the window stays open and the server's error message is handed back to
            // the page.
            if (!r.result)
            {
                return new JsonResult()
                {
                    result = false,
                    errMsg = r.errMsg
                };
                ;
            }

            if (closeAndShow)
            {

                if (r.data != null)
                {
                    // The ranking id returned by the save is passed to gotoReview in the main
                    // window's page.
                    CefBrowserPool.GetFrame(BrowserWindow.Main).EvaluateScriptAsync(string.Format("gotoReview('{0}')", r.data.RankingId.ToString()));
                }
                UIHelper.CloseMapWindow();

                Dispose();
            }

            return new JsonResult() { result = true };
        }

        /// <summary>
        /// 关闭骑行窗口
        /// </summary>
        public void CloseMapWindow()
        {
            BaseController.baseExit = true;
            UIHelper.CloseMapWindow();
            // Dispose also zeroes the trainer slope, stops the timer and disposes the mode object.
            Dispose();
        }
        #region 主流程
        public object GetNearRiderData(int pageIndex, int pageSize = 5, double[] point = null)
        {
            // Without a map point there is nothing to search around, so null goes back to the
            // page.
            if (point == null)
            {
                return null;
            }
            return CefGis.SocketService.MapUDPService.GetNearRiderData(pageIndex, pageSize, point);
        }

        public bool StopPlan()
        {

            // Pausing is refused before Init or when the mode object reports that it cannot pause.
            // The return value tells the page whether the pause was taken.
            if (recorderData != null && CyclingModel.CanPause)
            {
                Stop();
                return true;
            }

            return false;

        }

        void Stop()
        {
            CyclingModel.SetStopState();
        }

        public void SetCyClingModelData(string model, double data)
        {
            if (recorderData == null)
            {
                return;
            }

            // Mode codes arrive from the page as strings: "0" is free riding with wind resistance,
            // "2" is fixed resistance using data, and "3" is route slope. "1" and any other string
            // change nothing.
            switch (model)
            {
                case "0":
                    recorderData.SendDataMode = SendDataMode.Freedom;
                    SeedFecWindResistance();
                    break;
                case "1":
                    break;
                case "2":
                    recorderData.SendDataMode = SendDataMode.Resistance;
                    SeedFecResistance(data);
                    break;
                case "3":
                    recorderData.SendDataMode = SendDataMode.Track;
                    // The slope is taken at the rider's current EndDistance and scaled by the
                    // sensitivity. With sensitivity 50 and a route grade of 6, the trainer gets
                    // 0.5 × 6 = 3, while SlopeGrade keeps the unscaled 6.
                    int index = Route.GetStepIndex(recorderData.EndDistance);
                    var grade = Route.GetPatchByIndex(index, false, recorderData.EndDistance, 5);

                    recorderData.SlopeGrade = grade;
                    double finalGrade = ((_sensitivity) / 100.0) * (grade);
                    TrackResistance(finalGrade);
                    break;
            }
        }


        #region 锻你骑行李的数据方式
        public object ResetMapRankingData()
        {
            // The current user always comes first, followed by any review riders in list order,
            // each starting with a total time of zero.
            List<RankingSortData> sort = new List<RankingSortData>();

            sort.Add(new RankingSortData()
            {
                UserId = PubCommData.CurrentUser.Id,
                WxHeadImg = PubCommData.CurrentUser.WxHeadImg,
                NickName = PubCommData.CurrentUser.Nickname,
                TotalTime = 0
            });

            if (rankings != null)
            {
                rankings.ForEach(m =>
                {
                    sort.Add(new RankingSortData()
                    {
                        UserId = m.UserId,
                        WxHeadImg = m.WxHeadImg,
                        NickName = m.NickName,
                        TotalTime = 0
                    });
                });
            }
            return sort;
        }

        public void Start(int interval)
        {
            // With no synchronizing object set, a System.Timers.Timer raises Elapsed on
            // thread-pool threads, so DataCollection runs off the UI thread.
            _mainTimer = new Timer(interval);


            _mainTimer.Elapsed += DataCollection;
            _mainTimer.AutoReset = true;
            // Setting Enabled already starts the timer; the Start call that follows has the same
            // effect.
            _mainTimer.Enabled = true;

            _mainTimer.Start();
        }

        /// <summary>
        /// 开始定时器采集数据
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void DataCollection(object source, ElapsedEventArgs e)
        {
            // A raised exit flag or a closed browser ends the ride from inside the timer, since
            // Dispose stops this timer and releases the mode object.
            if (baseExit || _webBrowser.IsDisposed)
            {
                Dispose();
                return;
            }
            _Speed = UpdateSpeed();
            _HeartRate = UpdateHeartRate();
            _Power = UpdatePower();
            _Cadence = UpdateCadence();
            // Distance is a running total for this controller and is only zeroed by Dispose.
            _Distance += UpdateDistance(_Speed);
            

            // Each tick copies the readings into a fresh TargetData, so RunMain gets a snapshot
            // that later ticks do not overwrite.
            TargetData target = new TargetData();
            target._Cadence = _Cadence;
            target._Distance = _Distance;
            target._HeartRate = _HeartRate;
            target._Power = _Power;
            target._Speed = _Speed;
            target.Ticks = _totalSeconds;

            CyclingModel.RunMain(target);
        }

        private double UpdateSpeed()
        {
            return SpeedDevice?.Speed ?? 0;
        }

        private int? UpdateHeartRate()
        {
            // Unlike the other readings, heart rate stays null rather than falling back to 0 when
            // no heart-rate monitor is connected.
            return HeartDevice?.HeartRate;
        }

        private double UpdatePower()
        {
            return PowerDevice?.Power ?? 0;

        }

        private int UpdateCadence()
        {
            // Gives 0 when no cadence device is connected.
            return CadenceDevice?.Cadence ?? 0;
        }
        private double UpdateDistance(double speed)
        {
            // Converts a per-hour speed into the distance covered in one second, rounded to four
            // decimals. A speed of 36 adds 0.01 per tick, while a speed of 0.1 rounds to 0 and
            // adds nothing.
            return Math.Round(speed / 3600d, 4);
        }
        #endregion
        #endregion

        #region 硬件反馈
        /// <summary>
        /// atp+ 功率单位 瓦
        /// </summary>
        /// <param name="targetPower"></param>
        public void SeedFecErg(double targetPower)
        {
            if (_device == null)
            {
                return;
            }
            if (_device is ds_AntPlus_Fit df)
            {
                // The target is multiplied by four before conversion, so 200 W becomes 800.
                // Convert.ToInt32 rounds to the nearest integer, with ties to even.
                df.SetErgMode(Convert.ToInt32(targetPower * 4));
            }


        }

        /// <summary>
        /// atp+ 阻力反馈 传入value 时优先使用value
        /// </summary>
        /// <param name="setValue"></param>
        /// <param name="value"></param>
        public void SeedFecResistance(double setValue, int? value = null)
        {
            // Only ds_AntPlus_Fit devices accept these commands. Any other device, or none at all,
            // makes this a no-op.
            if (_device == null || !(_device is ds_AntPlus_Fit dff))
            {
                return;
            }

            // An integer value, when given, takes precedence over setValue.
            if (value.HasValue)
            {
                dff.SetResistanceMode(value.GetValueOrDefault());
            }
            else
            {
                dff.SetResistanceMode(setValue);
            }

        }

        /// <summary>
        /// antplus 风阻反馈
        /// </summary>
        public void SeedFecWindResistance()
        {
            if (_device is ds_AntPlus_Fit dff)
            {
                dff.SetWindResistance();
            }
        }

        /// <summary>
        /// atp+ 模拟坡度
        /// </summary>
        /// <param name="grade"></param>
        public void TrackResistance(double grade)
        {
            // Skipped when the configuration needs no device, the same case in which CheckAnt
            // leaves _device untouched.
            if (!ConfigHelper.IsNeedContectedToDevice)
            {
                return;
            }

            if (_device is ds_AntPlus_Fit df)
            {
                df.SetTrackResistance(grade);
            }
        }



        #endregion

        #region 设置数据
        public object GetData()
        {
            // Only competitions wait for a start. Every other mode can start at once, with no
            // countdown.
            if (CyclingModel is CompetitionModel cm)
            {
                return new { CanStart = cm.CanStart(), Countdown = cm.StartCountdown() };
            }
            return new { CanStart = true, Countdown = 0 };
        }

        public void SetZoom(double zoom, string bounds, string centerPoint)
        {
            if (CyclingModel == null)
            {
                return;
            }

            CyclingModel?.SetZoom(zoom, bounds, centerPoint);
        }

        public void SetSensitivity(string value)
        {
            // A string that does not parse sets the sensitivity to 0, which removes the route
            // slope's effect in track mode.
            int.TryParse(value, out _sensitivity);
        }

        public int GetSensitivity()
        {
            return _sensitivity;
        }
        public override void Dispose()
        {
            // The slope is zeroed first so the trainer is not left holding the last grade after
            // the ride ends.
            TrackResistance(0);

            if (_mainTimer != null)
            {
                // AutoReset and Enabled are cleared before Close so no further ticks are raised
                // for this controller.
                _mainTimer.AutoReset = false;
                _mainTimer.Enabled = false;
                _mainTimer.Stop();
                _mainTimer.Close();
            }

            if(CyclingModel != null)
            {
                CyclingModel.Dispose(); 
            }

            // The base call zeroes the samples and clears the shared exit flag.
            base.Dispose();
        }
        #endregion
    }
}
