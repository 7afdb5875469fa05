/*
 * Runs one guided training session in a WPF view: on load it checks for a connected trainer or
 * power meter and a usable FTP, reads the workout file, and draws the target power profile on a
 * DevExpress chart. Start plays a countdown storyboard, and when it completes a background loop
 * marshals UpdateData onto the UI thread about once per interval. While State is 运行中, each tick
 * reads the ANT devices, appends one WorkoutData sample, moves the chart cursor, updates hints and
 * rate bars, and sends the trainer command for the chosen mode. Reaching TotalTicks, or choosing
 * save on leaving, writes a chart image, a text data file and database records, then starts a
 * background sync. Loop and UI share _TimeCount, _PlanWorkoutRecordList, Distance and the latest
 * _Power and _Cadence, and the State setter drives which controls are visible.
 */
using DevExpress.Xpf.Charts;
using Prism.Events;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Devices.Interfaces;
using Rhino.ZalriTra.Helper;
using static Rhino.ZalriTra.Helper.WorkoutDataHelper;
using Rhino.ZalriTra.Manager;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Timer = System.Timers.Timer;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// StartPlan.xaml 的交互逻辑
    /// </summary>
    public partial class StartPlan
    {
        /// <summary>
        /// Countdown storyboard taken from resources in StartTrain_Loaded; Start begins it, and its
        /// Completed handler launches the tick loop.
        /// </summary>
        private Storyboard _sb = null;
        /// <summary>
        /// Per-second course rows from the workout file; UpdateData only refreshes the target power
        /// when a row exists with Seconds equal to _TimeCount - 1.
        /// </summary>
        private List<CourseDataVerbose> AllCourseDataList = new List<CourseDataVerbose>();
        /// <summary>
        /// The plan passed to the constructor; ReadData fills its cdlist, and its TotalTicks, video
        /// fields and week/day values steer UpdateData and SaveData.
        /// </summary>
        private TrainingPlanData _currDataModel;

        private WorkoutFileReader _workoutFileReader;
        /// <summary>
        /// Seconds recorded so far; incremented only by UpdateData while State is 运行中, so it is the
        /// Ticks of each sample, the chart X offset and the value compared with TotalTicks.
        /// </summary>
        private int _TimeCount = 0;
        /// <summary>
        /// Last speed read from a speed device; not reset per tick, so a missing reading repeats
        /// the previous value.
        /// </summary>
        private double _Speed = 0;

        /// <summary>
        /// null means no usable cadence reading; UpdateCadence leaves it unchanged when no
        /// cadence-capable device is connected.
        /// </summary>
        private double? _Cadence = default;
        /// <summary>
        /// Latest power in watts, or null when the device reports -1 or less or no power device is
        /// connected.
        /// </summary>
        private double? _Power = 0;
        /// <summary>
        /// The connected Trainer chosen in StartTrain_Loaded; ERG, resistance and wind commands are
        /// only sent when it is a ds_AntPlus_Fit.
        /// </summary>
        private AbstractAntDevice _device;

        private Timer _mainTimer { get; set; }
        /// <summary>
        /// One-shot timer that hides the gdC control panel 5 seconds after ShowControlPanel last
        /// restarted it.
        /// </summary>
        private Timer _controlTimer = new Timer();
        private AntConnector _antConnector;
        /// <summary>
        /// One sample per running second; whether it has any entries decides if leaving asks for
        /// confirmation and if SaveWorkoutData writes anything.
        /// </summary>
        private List<WorkoutData> _PlanWorkoutRecordList = new List<WorkoutData>();

        private readonly WorkoutRecordService _workoutRecordService;
        private readonly PlanRecordService _planRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordRankingService _workoutRecordRankingService;

        private readonly PowerMatchHelper _powerMatchHelper;
        /// <summary>
        /// Intensity scale from 0 to 100, changed one step at a time by the add/sub buttons;
        /// DrawPoint and GetTargetPower both multiply by _Percent / 100, so at FTP 250 an 80
        /// percent segment drawn at _Percent 90 becomes 180.
        /// </summary>
        private int _Percent = 100;

        /// <summary>
        /// Set once by the first SetTimerParam call and saved as the record's DateTime.
        /// </summary>
        private DateTime? _StartTime = null;
        /// <summary>
        /// Preview video window opened by UpdateData at the configured tick; the State setter
        /// pauses and plays it and Close closes it.
        /// </summary>
        private PlayVideoWindow _playVideoWindow = null;

        private StateEnum _state;

        /// <summary>
        /// Constant lines drawn behind the series on the Y axis; StartTrain_Loaded adds the FTP
        /// line here.
        /// </summary>
        private ConstantLineCollection ConstantLines
        {
            get { return ((XYDiagram2D)radChart.Diagram).AxisY.ConstantLinesBehind; }
        }

        /// <summary>
        /// 需要立即启动计时器时，该线程赋值为为真
        /// </summary>
        private int _tickState { get; set; }

        /// <summary>
        /// 取消令牌
        /// </summary>
        private CancellationTokenSource source { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// 主线程
        /// </summary>
        private Task _mainTask { get; set; }

        /// <summary>
        /// Only idles the loop: the task keeps running and polling until DisposeNewTimer cancels
        /// it.
        /// </summary>
        private void StopNewTimer()
        {
            _tickState = 0;
        }

        /// <summary>
        /// Ends the tick loop for good. Returns at once when Start never got as far as the
        /// storyboard completing, since no task exists then. Runs on the UI thread from Unloaded
        /// and blocks until the loop thread returns.
        /// </summary>
        private void DisposeNewTimer()
        {
            if (_mainTask == null)
            {
                return;
            }
            // 取消资源
            source.Cancel();
            // Wait can throw AggregateException when the task was cancelled or failed, including a
            // rethrow from Tick; it is swallowed so the finally block still disposes the task and
            // the token source.
            try
            {
                //等待主线程结束
                _mainTask.Wait();
            }
            catch (AggregateException)
            {
            }
            finally
            {
                _mainTask.Dispose();
                source.Dispose();
            }
        }

        /// <summary>
        /// 电源匹配计算
        /// </summary>
        private int CalculatePowerMatchOffset(int targetPower, double targetPercent)
        {
            // _Power is boxed into Convert.ToInt32, so a null reading is passed as 0 and a value
            // is rounded to the nearest integer.
            return _powerMatchHelper.GetOffsetNew(Convert.ToInt32(_Power), targetPower, targetPercent);
        }

        /// <summary>
        /// Only wiring happens here; device lookup, the FTP check and reading the workout file wait
        /// for the Loaded event.
        /// </summary>
        public StartPlan(TrainingPlanData model)
        {
            InitializeComponent();

            // Lets the minimize command act on the main window; OnCanMinimizeWindow disables it
            // when the main window has ResizeMode NoResize.
            CommandBindings.Add(new CommandBinding(
               SystemCommands.MinimizeWindowCommand,
               OnMinimizeWindow,
               OnCanMinimizeWindow));

            _workoutRecordService = new WorkoutRecordService();
            _planRecordService = new PlanRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordRankingService = new WorkoutRecordRankingService();
            _powerMatchHelper = new PowerMatchHelper();

            _currDataModel = model;

            //5秒控制器显示计时器
            _controlTimer.AutoReset = false;
            // With AutoReset false the timer fires once per Start; ShowControlPanel stops and
            // restarts it to push the hide back another 5 seconds.
            _controlTimer.Interval = 5000;
            _controlTimer.Elapsed += ControlTimer_Elapsed;
            Loaded += StartTrain_Loaded;
            Unloaded += StartPlan_Unloaded;
            // The logo panel stays hidden for the whole session; Close makes it visible again.
            MainWindow.getInstance().logoPanel.Visibility = Visibility.Collapsed;
            this.bdstart.Focus();
            // Keys are taken from the main window, not from this view, so the handler must be
            // removed in StartPlan_Unloaded or the main window would keep calling into a closed
            // session.
            MainWindow.getInstance().KeyUp += MainWindow_KeyUp;
        }

        /// <summary>
        /// Return and Space act as a start/pause toggle: 未运行 calls Start, 运行中 becomes 已暂停 and shows
        /// the panel, 已暂停 becomes 已恢复, which the setter turns back into 运行中. During the 准备运行
        /// countdown the key is ignored. The last branch covers 已恢复, which the setter never leaves
        /// in place.
        /// </summary>
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                if (State == StateEnum.准备运行)
                {
                    return;
                }
                if (State == StateEnum.未运行)
                {
                    Start();
                }
                else
                {
                    if (State == StateEnum.运行中)
                    {
                        State = StateEnum.已暂停;
                        ShowControlPanel();
                    }
                    else
                    {
                        if (State == StateEnum.已暂停)
                        {
                            State = StateEnum.已恢复;
                        }
                        else
                        {
                            State = StateEnum.运行中;
                            ShowControlPanel();
                        }
                    }
                }
            }
        }

        #region EVENTS

        private void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(MainWindow.getInstance());
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MainWindow.getInstance().ResizeMode != ResizeMode.NoResize;
        }


        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the hide has to be marshalled to the UI thread
        /// through the Dispatcher.
        /// </summary>
        private void ControlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                gdC.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// Unhooks the main window key handler first, then cancels and waits for the tick loop.
        /// </summary>
        private void StartPlan_Unloaded(object sender, RoutedEventArgs e)
        {
            MainWindow.getInstance().KeyUp -= MainWindow_KeyUp;
            DisposeNewTimer();
        }
        #endregion

        private System.Collections.Generic.Queue<double> cadences = new Queue<double>();

        /// <summary>
        /// Running total, increased each running tick by Speed / 3600 rounded to four decimals; a
        /// Speed of 36 adds 0.01 per tick.
        /// </summary>
        private double Distance;
        /// <summary>
        /// 创建新计时器
        /// </summary>
        private void SetTimerParam()
        {
            // Tick loop. _tickState below 1 idles. _tickState 1 is a fresh start: it is bumped to 2
            // and the timer is restarted, so the first tick comes one full interval after starting.
            // Each timeout runs one UI update and rearms the timer.
            Action taskAction = new Action(() =>
            {

                // DeviceTimer is driven by polling: Start or Restart is given 1000, and the loop
                // checks IsTimeout on each pass.
                DeviceTimer deviceTimer = new DeviceTimer(); //距离下次控制计时器
                deviceTimer.Start((1000));

                //开始主程序
                while (true)
                {
                    //如果取消，则结束
                    if (source.IsCancellationRequested)
                    {
                        // Returning completes the task, which is what DisposeNewTimer waits for.
                        return;
                    }

                    //线程发送停止指令时不做处理
                    if (_tickState < 1)
                    {
                        continue;
                    }

                    //线程发送开始指令，且线程状态第一次被改为开始状态时
                    if (_tickState == 1)
                    {
                        // Moving to 2 makes the restart happen once per start request; later
                        // passes only check for the timeout.
                        _tickState = _tickState + 1;
                        deviceTimer.Restart((1000));
                    }

                    //到显示器时间执行
                    if (deviceTimer.IsTimeout())
                    {

                        //需要执行的代码段
                        Tick(null, null);

                        // The timer is rearmed only after Tick returns, and Tick waits for
                        // UpdateData on the UI thread, so a slow update delays the next tick
                        // instead of overlapping it.
                        deviceTimer.Start((1000));
                    }


                }
            });


            // _tickState is set before the task starts, so its first pass already sees the start
            // request.
            _tickState = 1; //线程设置为未启动状态

            // The loop runs on a pool thread and is tied to source.Token, the same token Tick
            // passes to Dispatcher.Invoke.
            _mainTask = Task.Factory.StartNew(taskAction, source.Token);

            // Only the first start records a start time.
            if (_StartTime == null)
            {
                _StartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the loop thread until UpdateData returns, so ticks never
        /// overlap. The token drops a pending call once the view unloads, as Unloaded waits for
        /// this thread on the UI thread. A TaskCanceledException from Invoke is ignored. Any other
        /// exception is rethrown and ends the loop task.
        /// </summary>
        private void Tick(object source, ElapsedEventArgs e) //主函数
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    UpdateData();
                }), System.Windows.Threading.DispatcherPriority.Normal, this.source.Token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
                 throw;
            }
        }

        /// <summary>
        /// Marshals RealData onto the UI thread with a plain Invoke, without the cancellation token
        /// that Tick uses.
        /// </summary>
        private void DataCall(object source, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                RealData();
            }));
        }

        /// <summary>
        /// Maps the current _Power to display and state: null shows ---, exactly 0 shows 0 and sets
        /// 已暂停, and any other value turns 已暂停 into 已恢复, which the setter resolves to 运行中. Any
        /// exception is swallowed.
        /// </summary>
        private void RealData()
        {
            try
            {
                if (_Power == null)
                {
                    txtPower.Text = "---";
                }
                else if (_Power == 0)
                {
                    txtPower.Text = "0";
                    State = StateEnum.已暂停;
                }
                else
                {
                    if (State == StateEnum.已暂停)
                    {
                        State = StateEnum.已恢复;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdatePower()
        {
            // A connected device whose Sensor is Power is preferred; otherwise the first
            // power-capable one, such as a trainer. SingleOrDefault throws if two Power devices
            // are connected. Power of -1 or less means no reading and becomes null, shown as ---.
            var devices = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && d is IPowerDevice);
            var dev = devices.SingleOrDefault(p => p.Sensor == SensorType.Power);
            if (dev != null)
            {
                var powerDevice = dev as IPowerDevice;
                // Power comes from the IPowerDevice interface of the chosen device.
                int power = powerDevice.Power;
                if (power <= -1)
                {
                    _Power = null;
                    return;
                }
                _Power = power;

            }
            else
            {
                // devices is a deferred query, so FirstOrDefault filters the discovered list again
                // here.
                var device = devices.FirstOrDefault();
                if (device == null)
                {
                    _Power = null;
                    return;
                }
                var powerDevice = device as IPowerDevice;
                int power = powerDevice.Power;
                if (power <= -1)
                {
                    _Power = null;
                    return;
                }
                _Power = power;
            }

        }

        /// <summary>
        /// Mirrors UpdatePower for cadence: a connected device whose Sensor is Cadence is
        /// preferred, otherwise the first ICadenceDevice, such as a power meter. A reading of -1 or
        /// less becomes null. Each path writes the value to the console.
        /// </summary>
        private void UpdateCadence()
        {
            var devices = _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected && d is ICadenceDevice);
            var dev = devices.SingleOrDefault(p => p.Sensor == SensorType.Cadence);

            if (dev != null)
            {
                var cadDevice = dev as ICadenceDevice;
                var cad = cadDevice.Cadence;
                if (cad <= -1)
                {
                    _Cadence = null;
                }
                else
                {
                    _Cadence = cad;
                }
                Console.WriteLine("踏频计：" + _Cadence);
            }
            else
            {
                if (devices.Any())
                {
                    var cadDevice = devices.First() as ICadenceDevice;
                    var cad = cadDevice.Cadence;
                    if (cad <= -1)
                    {
                        _Cadence = null;
                    }
                    else
                    {
                        _Cadence = cad;
                    }
                    Console.WriteLine("功率计：" + _Cadence);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for every tick, whatever the state. Power, cadence and heart rate
        /// readouts always refresh; samples, the clock, the chart, hints, rate bars and trainer
        /// commands only advance while State is 運行中.
        /// </summary>
        private void UpdateData() //ui 事件
        {
            _Power = 0;
            UpdatePower();

            // Heart rate comes from the last connected IHeartRateDevice in enumeration order; the
            // continue means a device that is both heart rate and speed counts only for heart
            // rate.
            int? heartRate = null;
            var devices =
                _antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected);
            foreach (var device in devices)
            {
                if (device is IHeartRateDevice)
                {
                    heartRate = (device as IHeartRateDevice).HeartRate;
                    continue;
                }

                // The last connected ISpeedDevice wins; calculatedSpeed is only written to the
                // console next to the device speed.
                if (device is ISpeedDevice)
                {
                    _Speed = (device as ISpeedDevice).Speed;
                    var calculatedSpeed = CalculateSpeedHelper.CalculateSpeed(100, 0, _Power.GetValueOrDefault(0));
                    Console.WriteLine(string.Format("{0}, {1}", _Speed, calculatedSpeed));
                }
            }
            UpdateCadence();

            // Cadence shows 0 when there is no reading, while power shows ---.
            txtcalculatedCadence.Text = (_Cadence.GetValueOrDefault(0)).ToString("0");
            if (_Power == null)
            {
                txtPower.Text = "---";
            }
            else
            {
                txtPower.Text = Math.Floor(_Power.Value).ToString();
            }
            txtHEARTRATE.Text = (heartRate.GetValueOrDefault(0)).ToString();
            // In 准备运行, 已暂停 and 未运行 the method stops here, so no time passes, no sample is stored
            // and no trainer command is sent.
            if (State != StateEnum.运行中)
            {
                return;
            }
            _TimeCount++;

            // One sample per running second; a missing power reading is stored as 0, while heart
            // rate and cadence keep null.
            WorkoutData part = new WorkoutData();
            part.Ticks = _TimeCount;
            part.Power = _Power.GetValueOrDefault(0);
            part.HeartRate = heartRate;
            part.Cadence = _Cadence;
            part.Speed = _Speed;
            Distance += Math.Round(part.Speed.GetValueOrDefault() / 3600, 4);
            part.Distance = Distance;
            _PlanWorkoutRecordList.Add(part);

            #region 计算当前值与NP
            // Every 30th sample GetNP from WorkoutDataHelper is run over the whole list.
            if (_TimeCount % 30 == 0)
            {
                GetNP(_PlanWorkoutRecordList);
            }
            #endregion


            // The clock is built from _TimeCount seconds; 3725 shows as 01:02:05.
            TimeSpan ts = new TimeSpan(0, 0, _TimeCount);
            txtXLSJ.Text = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
            // Chart X values are DateTimes built as one fixed base plus seconds, the same base
            // DrawPoint and StartTrain_Loaded use, so the recorded line and the target area share
            // one axis.
            var dt = new DateTime(2018, 1, 1).AddSeconds(_TimeCount); //从1月1号开始每秒加1
            if (_Power != null)
            {
                // The plotted value is the displayed, floored power parsed back from
                // txtPower.Text, plus 1.
                SeriesPoint points = new SeriesPoint();
                points.Argument = dt.ToString();
                points.Value = Convert.ToDouble(txtPower.Text) + 1;
                dxcLs.Points.Add(points);
                #region 曲线图(竖线)
            }
            // Moves the vertical cursor, the first in-front constant line on the X axis, to the
            // current second; the chart must define that line, and SaveToImage clears these lines
            // before rendering.
            var constantLine = ((XYDiagram2D)radChart.Diagram).AxisX.ConstantLinesInFront[0];
            var cValue = Convert.ToDateTime(constantLine.Value);
            constantLine.Value = dt;
            #endregion

            // Target watts for this second. It stays 0 when the course has no row for the previous
            // second, and then txtsdpower keeps its last text.
            double _zhixing = 0;
            //************************************
            //***  曲线图时间的控制
            //************************************  
            var cdata =
                AllCourseDataList.Where(a => a.Seconds == _TimeCount - 1).ToList();
            if (cdata.Count > 0)
            {
                // GetTargetPower can return several values for one tick; the last one is used, and
                // an empty result gives 0.
                _zhixing = GetTargetPower(_TimeCount).LastOrDefault();
                txtsdpower.Text = Math.Floor(_zhixing).ToString("0");
            }

            part.TargetPower = _zhixing;


            //************************************ 训练提示
            CourseIntervalData courseIntervalData = _workoutFileReader.IntervalData().LastOrDefault(s =>
                s.Start <= _TimeCount + 5 && s.End >= _TimeCount);
            if (courseIntervalData != null && !string.IsNullOrWhiteSpace(courseIntervalData.Hint) &&
                (courseIntervalData.Start == 0 && _TimeCount <= 15 ||
                (courseIntervalData.Start - 5 <= _TimeCount && courseIntervalData.Start + 10 > _TimeCount)))
            {
                txtHint.Text = courseIntervalData.Hint;
                txtHint.Visibility = Visibility.Visible;
            }
            else
            {
                txtHint.Visibility = Visibility.Collapsed;
            }

            //************************************ 更新功率完成率
            var powerRate = (int)Math.Round(part.Power / _zhixing * 100);

            // Above 100 the bar's Maximum is raised to the value so the bar reads full; otherwise
            // the scale is fixed at 100.
            if (powerRate > 100)
            {
                pbPowerRate.Maximum = pbPowerRate.Value = powerRate;
            }
            else
            {
                pbPowerRate.Maximum = 100;
                pbPowerRate.Value = powerRate;
            }

            // Power within 10 points of 100 gets one brush, lower values a second and higher
            // values a third; the heart rate and cadence bars use the same brushes with a 5 point
            // band.
            if (Math.Abs(powerRate - 100) <= 10)
            {
                var Converter = new BrushConverter();
                pbPowerRate.Foreground =
                    (System.Windows.Media.Brush)Converter.ConvertFrom("#abfc01");
            }
            else
            {
                var Converter = new BrushConverter();
                if (powerRate < 100)
                {
                    pbPowerRate.Foreground =
                       (System.Windows.Media.Brush)Converter.ConvertFrom("#dbdbdb");
                }
                else
                {
                    pbPowerRate.Foreground =
                       (System.Windows.Media.Brush)Converter.ConvertFrom("#de6458");
                }
            }

            //************************************ 更新心率完成率
            if (courseIntervalData != null && PubCommData.CurrentUser.MaxHeartRate > 0)
            {
                if (part.HeartRate != null)
                {
                    var heartRateRate = (int)Math.Round((double)part.HeartRate.Value / PubCommData.CurrentUser.MaxHeartRate * 100);

                    if (heartRateRate > 100)
                    {
                        pbHeartRate.Maximum = pbHeartRate.Value = heartRateRate;
                    }
                    else
                    {
                        pbHeartRate.Maximum = 100;
                        pbHeartRate.Value = heartRateRate;
                    }

                    if (Math.Abs(heartRateRate - 100) <= 5)
                    {
                        var Converter = new BrushConverter();
                        pbHeartRate.Foreground =
                            (System.Windows.Media.Brush)Converter.ConvertFrom("#abfc01");
                    }
                    else
                    {
                        var Converter = new BrushConverter();
                        if (heartRateRate < 100)
                        {
                            pbHeartRate.Foreground =
                                (System.Windows.Media.Brush)Converter.ConvertFrom("#dbdbdb");
                        }
                        else
                        {
                            pbHeartRate.Foreground =
                               (System.Windows.Media.Brush)Converter.ConvertFrom("#de6458");
                        }
                    }
                }
            }


            ////************************************ 更新踏频完成率
            if (courseIntervalData != null && courseIntervalData.TargetCad > 0)
            {
                // Cadence is measured against the current interval's TargetCad; 85 against 90 is
                // 94.4 and rounds to 94.
                if (part.Cadence != null)
                {
                    var cadenceRate = (int)Math.Round(part.Cadence.Value / courseIntervalData.TargetCad * 100);

                    if (cadenceRate > 100)
                    {
                        pbCadRate.Maximum = pbCadRate.Value = cadenceRate;
                    }
                    else
                    {
                        pbCadRate.Maximum = 100;
                        pbCadRate.Value = cadenceRate;
                    }

                    if (Math.Abs(cadenceRate - 100) <= 5)
                    {
                        var Converter = new BrushConverter();
                        pbCadRate.Foreground =
                            (System.Windows.Media.Brush)Converter.ConvertFrom("#abfc01");
                    }
                    else
                    {
                        var Converter = new BrushConverter();
                        if (cadenceRate < 100)
                        {
                            pbCadRate.Foreground =
                                (System.Windows.Media.Brush)Converter.ConvertFrom("#dbdbdb");
                        }
                        else
                        {
                            pbCadRate.Foreground =
                                (System.Windows.Media.Brush)Converter.ConvertFrom("#de6458");
                        }
                    }
                }
            }


            ////************ 更新间隔剩余时间
            var timeToNewInterval = _workoutFileReader.TimeToNextInterval(_TimeCount);
            txtInterval.Text = string.Format("{0:00}:{1:00}:{2:00}", timeToNewInterval.Hours, timeToNewInterval.Minutes, timeToNewInterval.Seconds); ;

            // cbMode's value picks the trainer command sent every running second: 0 sends ERG with
            // the current target, 1 sends resistance from the slider, 2 sends wind resistance to a
            // ds_AntPlus_Fit trainer.
            int mode = Convert.ToInt32(cbMode.SelectedValue);
            switch (mode)
            {
                case 0: //ErgMode
                    {
                        SendFecErg(_zhixing);
                        break;
                    }
                case 1:
                    SendFecResistance();
                    break;
                case 2:
                    if (_device is ds_AntPlus_Fit)
                    {
                        ds_AntPlus_Fit fit = _device as ds_AntPlus_Fit;
                        fit.SetWindResistance();
                    }
                    break;
            }

            if (!string.IsNullOrWhiteSpace(_currDataModel.VideoPreviewLink))
            {
                // A start time of 0 opens the preview on the first tick.
                if (_currDataModel.VideoStartPlayTime == 0 && _TimeCount == 1 || _currDataModel.VideoStartPlayTime == _TimeCount)
                {
                    //播放视频水印
                    _playVideoWindow = new PlayVideoWindow(_currDataModel.VideoPreviewLink);
                    _playVideoWindow.Owner = MainWindow.getInstance();
                    _playVideoWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    // The video window opens aligned with the owner's top-right corner; at tick
                    // TotalTicks / 2, by integer division 1800 for both 3600 and 3601, it moves to
                    // the owner's left edge.
                    _playVideoWindow.Left = _playVideoWindow.Owner.Left + _playVideoWindow.Owner.Width - _playVideoWindow.Width;
                    _playVideoWindow.Top = _playVideoWindow.Owner.Top;
                    _playVideoWindow.Show();
                }
                if (_playVideoWindow != null && _TimeCount == _currDataModel.TotalTicks / 2)
                {
                    _playVideoWindow.Left = _playVideoWindow.Owner.Left;
                }
            }

            // At the plan's last second the loop is idled and the session saved; SaveWorkoutData
            // also closes the view.
            if (_TimeCount == _currDataModel.TotalTicks)
            {
                StopNewTimer();
                SaveWorkoutData();
            }
        }


        /// <summary>
        /// Only a ds_AntPlus_Fit trainer gets the command; the target watts are multiplied by 4 and
        /// rounded by Convert.ToInt32, so 180 W is sent as 720.
        /// </summary>
        public void SendFecErg(double targetPower)
        {
            if (_device == null) return;
            if (_device is ds_AntPlus_Fit)
            {
                ds_AntPlus_Fit fit = _device as ds_AntPlus_Fit;
                fit.SetErgMode(Convert.ToInt32(targetPower * 4));
            }
        }

        /// <summary>
        /// Uses an explicit value when one is given, otherwise the slider, which ReadData sets to
        /// 36; any device other than a ds_AntPlus_Fit is skipped.
        /// </summary>
        public void SendFecResistance(int? value = null)
        {
            if (_device == null || !(_device is ds_AntPlus_Fit)) return;
            if (value != null)
            {
                ds_AntPlus_Fit fit = _device as ds_AntPlus_Fit;
                fit.SetResistanceMode(value.GetValueOrDefault(0));
            }
            else
            {
                ds_AntPlus_Fit fit = _device as ds_AntPlus_Fit;
                fit.SetResistanceMode(txtSlider.Value);
            }
        }

        public void GetTime()
        {
        }

        /// <summary>
        /// Setup order matters: the device and FTP checks can close the view before anything else
        /// is built, then the chart is configured, ReadData loads the workout, and the FTP line is
        /// added last.
        /// </summary>
        private void StartTrain_Loaded(object sender, RoutedEventArgs e)
        {
            _antConnector = AntConnector.Instance();
            // Either a connected trainer or a power meter lets the view open, but _device is only
            // ever a Trainer. With a power meter alone, _device stays null and no trainer
            // commands are sent.
            var devices = _antConnector.discoveredDevices.Where(d => (d.State == DeviceState.Connected) && (d.Sensor == SensorType.Trainer || d.Sensor == SensorType.Power));
            if (devices.Count() > 0)
            {
                _device = devices.FirstOrDefault(d => d.Sensor == SensorType.Trainer);
                // A trainer that takes rider weight gets the current user's Weight before any
                // command is sent.
                if (_device != null && _device is IRequiresRiderWeight)
                {
                    (_device as IRequiresRiderWeight).RiderWeight = PubCommData.CurrentUser.Weight;
                }
            }
            else
            {
                ShowConfirmMsg(GetLang("Common.ConnectDeviceMsg"), ""); //请连接设备
                Close();
                return;
            }


            // FTP test workouts may start without an FTP, because GetFtp gives them a fallback
            // value; every other workout needs a positive FTP.
            if (!ConfigHelper.FtpTest.Contains(_currDataModel.id) && PubCommData.CurrentUser.FTP <= 0)
            {
                ShowMsg(GetLang("StartPlan.SetFtpMsg")); //请先设置FTP值
                Close();
                return;
            }

            cbMode.SelectedIndex = 0;
            // Y-axis grid spacing is 300 per started hour of the plan: 3600 ticks gives 300, 5400
            // gives 300 + 300 = 600.
            int gridSpacing = _currDataModel.TotalTicks / 3600 * 300;
            if (_currDataModel.TotalTicks % 3600 > 0)
            {
                gridSpacing += 300;
            }

            dxcAreaY.GridSpacing = gridSpacing;

            radChart.Animate();

            _sb = FindResource("Storyboard1") as System.Windows.Media.Animation.Storyboard;
            _sb.Completed += Sb_Completed;

            // A first point at second 0 with value 0 makes the recorded line start at the origin.
            SeriesPoint point = new SeriesPoint();
            var dt = new DateTime(2018, 1, 1).AddSeconds(0);
            point.Argument = dt.ToString();
            point.Value = 0;
            dxcLs.Points.Add(point);

            ReadData();

            //添加FTP曲线
            var constantline = new ConstantLine(GetFtp(), "FTP");
            constantline.Title.Foreground = new SolidColorBrush(Colors.Yellow);
            var Converter = new BrushConverter();
            constantline.Brush = (SolidColorBrush)Converter.ConvertFrom("#f93086");
            constantline.ToolTip = "FTP";
            ConstantLines.Add(constantline);

            // Aligns every constant line title, including any defined in XAML, not only the FTP
            // line.
            foreach (var l in ConstantLines)
            {
                l.Title.Alignment = ConstantLineTitleAlignment.Near;
            }
        }

        /// <summary>
        /// Loads the workout by plan id: per-second rows for target lookup, segments for the drawn
        /// profile. The Y axis is set 60 above the highest segment in watts, so a 120 percent peak
        /// at FTP 250 gives 300 + 60 = 360. A workout whose segments are all 0 percent is switched
        /// to mode value 2 and the mode box is locked.
        /// </summary>
        private void ReadData()
        {
            _workoutFileReader = new WorkoutFileReader(_currDataModel.id);
            AllCourseDataList = _workoutFileReader.GetCourseDataList();
            _currDataModel.cdlist = _workoutFileReader.CourseData();
            var maxPercent = _currDataModel.cdlist.Max(s => s.FtpPercent) / 100d * GetFtp();
            dcAxisRange.MaxValue = maxPercent + 60;
            DrawPoint(_currDataModel.cdlist);
            txtName.Text = _currDataModel.name;
            txtSlider.Value = 36;
            if (_currDataModel.cdlist.All(i => i.FtpPercent == 0))
            {
                cbMode.SelectedValue = "2";
                cbMode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Redraws the target area from scratch; it runs on load and whenever _Percent changes, and
        /// the Clear keeps repeated calls from stacking points. A 75 percent segment at FTP 200 and
        /// _Percent 100 plots at 150.
        /// </summary>
        private void DrawPoint(List<CourseData> list)
        {
            dxcAreaX.Points.Clear();
            foreach (var t in list)
            {
                SeriesPoint point = new SeriesPoint();
                var dt = new DateTime(2018, 1, 1).AddSeconds(t.Seconds);
                point.Argument = dt.ToString("yyyy/MM/dd HH:mm:ss");
                point.Value = t.FtpPercent / 100d * GetFtp() * _Percent / 100d;
                dxcAreaX.Points.Add(point);
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        private void Sb_Completed(object sender, EventArgs e)
        {
            // The loop starts before State becomes 运行中, and the first tick arrives one interval
            // later, so no second is lost.
            SetTimerParam();
            State = StateEnum.运行中;
        }

        #region ClosedImg
        private void ImgZXH_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides gdControl by setting its height to 0.
            gdControl.Height = 0;
        }
        #endregion

        #region 开始暂停

        private void imgControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void imgStart_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            Start();
        }
        private void gdC_MouseMove(object sender, MouseEventArgs e)
        {
            ShowControlPanel();
        }

        private void gdC_MouseLeave(object sender, MouseEventArgs e)
        {
            if (bdstart.Visibility == Visibility.Visible)
            {
                return;
            }
            if (spresum.Visibility == Visibility.Visible)
            {
                return;
            }
        }

        /// <summary>
        /// Does nothing before the session starts, while bdstart is visible; otherwise it shows gdC
        /// and restarts the 5 second hide timer, so repeated mouse moves keep the panel open.
        /// </summary>
        private void ShowControlPanel()
        {
            if (bdstart.Visibility == Visibility.Visible)
            {
                return;
            }
            if (gdC.Visibility == Visibility.Visible)
            {
                _controlTimer.Stop();
                _controlTimer.Start();
                return;
            }
            gdC.Visibility = Visibility.Visible;
            _controlTimer.Stop();
            _controlTimer.Start();
        }

        private void imgPause_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            State = StateEnum.已暂停;
        }

        private void imgResum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            State = StateEnum.已恢复;
        }

        /// <summary>
        /// Only runs from 未运行, so further clicks or keys during the countdown or a session are
        /// ignored. It sets 准备运行, shows the hint of an interval starting at 0 if there is one, and
        /// starts the countdown storyboard.
        /// </summary>
        private void Start()
        {
            if (State != StateEnum.未运行)
            {
                return;
            }
            State = StateEnum.准备运行;
            var firstInterval = _workoutFileReader.IntervalData().FirstOrDefault(s => s.Start == 0);
            if (firstInterval != null)
            {
                txtHint.Text = firstInterval.Hint;
                txtHint.Visibility = Visibility.Visible;
            }

            if (_sb != null)
            {
                _sb.Begin();
            }
        }
        #endregion

        /// <summary>
        /// With no samples recorded the view just closes; otherwise the user is asked first.
        /// </summary>
        private void bdStop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_PlanWorkoutRecordList.Any())
            {
                ShowLeaveConfirm(false);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Pauses before showing WindowsOne, then reads its cindex: 0 leaves the session paused, 1
        /// closes the view and, when closeWindow is set, shuts down the application, 2 saves the
        /// session.
        /// </summary>
        private void ShowLeaveConfirm(bool closeWindow = false)
        {
            State = StateEnum.已暂停;
            WindowsOne.Show();
            switch (WindowsOne.cindex)
            {
                case 0:
                    break;
                case 1:
                    //登出 退出
                    this.Close();
                    if (closeWindow)
                    {
                        Application.Current.Shutdown();
                    }
                    break;
                case 2:
                    //保存数据
                    SaveWorkoutData();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 保存计划锻炼记录
        /// </summary>
        private void SaveWorkoutData()
        {
            if (_PlanWorkoutRecordList.Any())
            {
                // One new GUID names the image, the data file and the database records. The image
                // is rendered before Close clears the view, and the record view is loaded by that
                // id after saving.
                var id = Guid.NewGuid().ToString();

                //去掉建议框
                txtHint.Visibility = Visibility.Collapsed;

                SaveToImage(gdChart, id);
                SaveFileData(id);
                SaveData(id);
                Close();
                var wrView = new WorkoutRecordView(_workoutRecordService.GetById(id));
                OpenRight(wrView);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// 保存锻炼数据
        /// </summary>
        /// <param name="guid"></param>
        private void SaveData(string guid)
        {
            var currentTime = DateTime.Now;
            var np = GetNP(_PlanWorkoutRecordList);
            var intensityFactor = np / GetFtp();
            //TSS（训练质量）=(s x NP x IF ) / ( FTP x 3600) x 100
            var tss = _TimeCount * np * intensityFactor / (GetFtp() * 3600) * 100;

            WorkoutRecord record = new WorkoutRecord();
            record.Id = guid;
            record.NormalizedPower = Math.Floor(np);
            // Only samples with Power above -1 count toward the average.
            record.AveragePower = Math.Floor(_PlanWorkoutRecordList.Where(p => p.Power > -1).Average(a => a.Power));
            record.MaxPower = _PlanWorkoutRecordList.Max(a => a.Power);
            record.DataLocal = string.Format("{0}.txt", guid);
            record.ImageLocal = string.Format("{0}.png", guid);
            record.Ftp = GetFtp();
            record.IntensityFactor = intensityFactor;
            // With one sample per second the sum of watts is joules, so dividing by 1000 gives kJ.
            record.Kj = _PlanWorkoutRecordList.Sum(a => a.Power) / 1000;
            record.Tss = tss;
            // Average power over all samples divided by the user's Weight; 200 W at 80 gives 2.5.
            record.WeightKg = _PlanWorkoutRecordList.Average(a => a.Power) / PubCommData.CurrentUser.Weight;
            record.MemberId = PubCommData.CurrentUser.Id;
            record.WorkoutId = _currDataModel.id;
            record.TotalTicks = _TimeCount;
            record.DateTime = _StartTime.Value;
            record.Updated = currentTime;
            record.SyncState = SyncState.WaitUpload;
            record.InitMaxHeartRate = PubCommData.CurrentUser.MaxHeartRate;
            record.Distance = Distance;
            if (_currDataModel.Source == "room" && _currDataModel.SourceId > 0)
            {
                record.RoomId = _currDataModel.SourceId;
            }
            record.RoomComment = "";
            _workoutRecordService.Add(record);

            // GetMaxAP from WorkoutDataHelper is called with window lengths of 20 * 60, 5, 10, 60
            // and 5 * 60, and the Value of each result is stored.
            var workoutRecordRanking = new WorkoutRecordRanking()
            {
                WorkoutRecordId = record.Id,
                WorkoutId = record.WorkoutId,
                AveragePower = record.AveragePower,
                NormalizedPower = record.NormalizedPower,
                TwentyMinutesMaxAP = GetMaxAP(_PlanWorkoutRecordList, 20 * 60).Value,
                FiveSecondsMaxAP = GetMaxAP(_PlanWorkoutRecordList, 5).Value,
                TenSecondsMaxAP = GetMaxAP(_PlanWorkoutRecordList, 10).Value,
                OneMinuteMaxAP = GetMaxAP(_PlanWorkoutRecordList, 60).Value,
                FiveMinutesMaxAp = GetMaxAP(_PlanWorkoutRecordList, 5 * 60).Value,
                CreateTime = record.DateTime,
                MemberId = record.MemberId
            };

            // Average cadence leaves out missing and zero readings and is left unset when there
            // are none; max cadence and both heart rate figures count a missing reading as 0.
            var pedallingSamples = _PlanWorkoutRecordList.Where(a => a.Cadence.HasValue && a.Cadence.Value > 0);
            if (pedallingSamples.Any())
            {
                workoutRecordRanking.AverageCadence = Math.Floor(pedallingSamples.Average(a => a.Cadence.GetValueOrDefault(0)));
            }
            workoutRecordRanking.MaxCadence =
                Math.Floor(_PlanWorkoutRecordList.Max(a => a.Cadence.GetValueOrDefault(0)));

            workoutRecordRanking.AverageHeartRate =
                Math.Floor(_PlanWorkoutRecordList.Average(a => a.HeartRate.GetValueOrDefault(0)));
            workoutRecordRanking.MaxHeartRate = _PlanWorkoutRecordList.Max(a => a.HeartRate.GetValueOrDefault(0));
            _workoutRecordRankingService.Add(workoutRecordRanking);

            PlanWorkoutRecord waitAsyncPlanWorkoutRecord = null;
            // Only when the plan carries a week and day is the matching workout of the member's
            // active plan marked completed and linked to this record.
            if (_currDataModel.DayOfWeek >= 0 && _currDataModel.Week >= 0)
            {
                var recordPlan = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
                if (recordPlan != null)
                {
                    var planWorkoutRecord = _planWorkoutRecordService.Get(recordPlan.Id, _currDataModel.id, _currDataModel.Week, _currDataModel.DayOfWeek);
                    if (planWorkoutRecord != null)
                    {
                        planWorkoutRecord.WorkoutRecordId = record.Id;
                        planWorkoutRecord.Completed = currentTime;
                        planWorkoutRecord.SyncState = SyncState.WaitUpload;
                        _planWorkoutRecordService.Update(planWorkoutRecord);
                        waitAsyncPlanWorkoutRecord = planWorkoutRecord;
                    }
                }
            }

            // For an FTP test workout a positive 20-minute value is rounded and published through
            // SettingFtp.
            if (ConfigHelper.FtpTest.Contains(_currDataModel.id) && _PlanWorkoutRecordList.Count >= _TimeCount)
            {
                //FTP测试后功率最大值
                if (workoutRecordRanking.TwentyMinutesMaxAP.GetValueOrDefault(0) > 0)
                {
                    EventAggregator.GetEvent<SettingFtp>()
                         .Publish((int)Math.Round(workoutRecordRanking.TwentyMinutesMaxAP.Value));
                }
            }
            // Syncing runs in the background after the local writes, so SaveData returns before
            // the upload. The order is record, ranking, then the plan workout if one was linked,
            // and finally a room update event when the record belongs to a room.
            Task.Run(async () =>
            {
                await _workoutRecordService.Sync(record);
                await  _workoutRecordRankingService.Sync(workoutRecordRanking);
                if(waitAsyncPlanWorkoutRecord!=null)
                await _planWorkoutRecordService.Sync(waitAsyncPlanWorkoutRecord);

                if (record.RoomId > 0)
                {
                    MainWindow.getInstance()._ea.GetEvent<RoomUpdateEvent>().Publish(record.RoomId);
                }
            });
        }

        /// <summary>
        /// 数据写入文件
        /// </summary>
        /// <param name="id"></param>
        private void SaveFileData(string id)
        {
            if (_PlanWorkoutRecordList.Count > 0)
            {
                var fileInfo = new FileInfo(GetDataDire("WorkoutRecords") + "/" + id + ".txt");
                // OpenWrite does not truncate an existing file, so a non-empty file is deleted
                // first to keep only the new content.
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    fileInfo.Delete();
                }
                using (var fs = fileInfo.OpenWrite())
                {
                    StreamWriter sw = new StreamWriter(fs);
                    sw.BaseStream.Seek(0, SeekOrigin.End);
                    //header
                    sw.Write("[WORKOUT DATA]\r\n" + _workoutFileReader.SourceTxt + "\r\n[END WORKOUT DATA]\r\n");
                    foreach (var d in _PlanWorkoutRecordList)
                    {
                        sw.Write(d.Write() + "\r\n");
                    }
                    foreach (var item in _workoutFileReader.IntervalData())
                    {
                        // Both interval ends are inclusive, so a tick on a shared boundary counts
                        // in both neighbouring intervals.
                        var list = _PlanWorkoutRecordList.Where(w => w.Ticks >= item.Start && w.Ticks <= item.End).ToList();
                        var np = GetNP(list);
                        var avgPower = list.Any() ? list.Average(w => w.Power) : 0;
                        double targetPower = 0;
                        // Sample ticks start at 1, so an interval starting at 0 is checked at tick
                        // 1; the target is only filled in when that tick was recorded, and unlike
                        // GetTargetPower it is not scaled by _Percent.
                        var firstTick = item.Start == 0 ? 1 : item.Start;
                        if (_PlanWorkoutRecordList.Any(w => w.Ticks == firstTick))
                        {
                            targetPower = _workoutFileReader.TargetPowerPercent(item.Start).Last() / 100 * GetFtp();
                        }

                        // Average over nullable values skips nulls and is null when every value is
                        // null, which becomes 0 here.
                        var avgHeartRate = list.Any() ? list.Average(w => w.HeartRate).GetValueOrDefault(0) : 0;
                        var avgCadence = list.Any() ? list.Average(w => w.Cadence).GetValueOrDefault() : 0;
                        var kJoules = list.Sum(w => w.Power) / 1000;
                        var intensityFactor = np / GetFtp();
                        // Interval TSS uses End - Start as the duration in seconds.
                        var tss = (item.End - item.Start) * np * intensityFactor / (GetFtp() * 3600) * 100;
                        string intervalLine = $"{item.Start},{item.End},{item.Name},{Math.Floor(np)},{Math.Floor(avgPower)},{Math.Floor(targetPower)},{Math.Floor(avgHeartRate)},{Math.Floor(avgCadence)},{Math.Floor(kJoules)},{Math.Floor(tss)}";
                        sw.Write(intervalLine + "\r\n");
                    }
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="ui">数据源</param>
        /// <param name="id"></param>
        private void SaveToImage(FrameworkElement ui, string id)
        {
            //begin 去掉竖线
            ((XYDiagram2D)radChart.Diagram).AxisX.ConstantLinesInFront.Clear();

            radChart.CrosshairEnabled = false;
            radChart.CrosshairOptions.ShowCrosshairLabels = false;
            radChart.CrosshairOptions.ShowArgumentLine = false;
            //end

            //创建一个和控件同样大小的画布 
            RenderTargetBitmap render = new RenderTargetBitmap((int)(ui.ActualWidth), (int)(ui.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            //将控件的当前状态转换为图像
            render.Render(ui);
            //创建一个PngBitmapEncoder对象，类似画图时的那个记录面板
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            //创建一帧
            encoder.Frames.Add(BitmapFrame.Create(render));

            //裁剪图片 
            var stream = new MemoryStream();
            encoder.Save(stream);
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                using (var thumbnail = image.GetThumbnailImage(930, 250, null, IntPtr.Zero))
                {
                    string strFilePath = GetDataDire("WorkoutRecords") + "/" + id + ".png";
                    thumbnail.Save(strFilePath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            stream.Dispose();
        }

        #region 自定义控件
        /// <summary>
        /// The resistance slider and its value label are shown only for tag 1; tags 0 and 2 hide
        /// them.
        /// </summary>
        private void cbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectItem = cbMode.SelectedItem as ComboBoxItem;
            if (selectItem == null || selectItem.Tag == null)
            {
                return;
            }
            switch (selectItem.Tag.ToString())
            {
                case "0":
                case "2":
                    txtSlider.Visibility = Visibility.Collapsed;
                    txtValue.Visibility = Visibility.Collapsed;
                    break;
                case "1":
                    txtSlider.Visibility = Visibility.Visible;
                    txtValue.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void txtSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            txtValue.Text = txtSlider.Value.ToString() + "%";
        }
        /// <summary>
        /// Moving over the chart hides the control panel once the session has started, unless the
        /// resume panel is showing.
        /// </summary>
        private void gdChart_MouseMove(object sender, MouseEventArgs e)
        {
            if (bdstart.Visibility == Visibility.Visible)
            {
                return;
            }
            if (spresum.Visibility == Visibility.Visible)
            {
                return;
            }


            gdC.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Steps _Percent up by one to at most 100 and redraws; the next tick's target power picks
        /// up the new value through GetTargetPower.
        /// </summary>
        private void addPercent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_Percent >= 100)
            {
                return;
            }
            _Percent++;
            txtPercent.Text = _Percent.ToString() + "%";
            DrawPoint(_currDataModel.cdlist);
        }

        /// <summary>
        /// Steps _Percent down by one to at least 0 and redraws the target area.
        /// </summary>
        private void subPercent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_Percent <= 0)
            {
                return;
            }
            _Percent--;
            txtPercent.Text = _Percent.ToString() + "%";
            DrawPoint(_currDataModel.cdlist);
        }
        #endregion

        /// <summary>
        /// Turns each target percentage the reader returns for a tick into watts using the FTP and
        /// the current _Percent.
        /// </summary>
        private double[] GetTargetPower(int ticks)
        {
            List<double> list = new List<double>();
            foreach (var item in _workoutFileReader.TargetPowerPercent(ticks))
            {
                list.Add(item / 100 * GetFtp() * _Percent / 100);
            }
            return list.ToArray();
        }


        private void ImgClose_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (_PlanWorkoutRecordList.Any())
            {
                ShowLeaveConfirm(false);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Lets the system sleep again, clears the main window's gdplan host and shows the logo,
        /// publishes AddWorkoutRecordEvent and closes the video window. When gdplan hosted this
        /// view, removing it raises Unloaded, which ends the tick loop.
        /// </summary>
        private void Close()
        {
            BlockSleep(false);
            MainWindow.getInstance().gdplan.Children.Clear();
            MainWindow.getInstance().logoPanel.Visibility = Visibility.Visible;
            EventAggregator.GetEvent<AddWorkoutRecordEvent>().Publish();
            //关闭水印视频
            this._playVideoWindow?.Close();
        }


        /// <summary>
        /// Flow: 未运行, then 准备运行 during the countdown, then 运行中 and 已暂停 in turn; 已恢复 only passes
        /// through the setter.
        /// </summary>
        private enum StateEnum
        {
            未运行,
            准备运行,
            运行中,
            已暂停,
            已恢复
        }

        /// <summary>
        /// Each assignment also updates the UI. 运行中 hides the start and control panels and keeps
        /// the system awake; 已暂停 shows the resume panel and pauses the video; 已恢复 plays the video
        /// and reassigns 运行中, so _state never stays 已恢复. 未运行 changes no controls.
        /// </summary>
        private StateEnum State
        {
            get { return _state; }
            set
            {
                _state = value;
                switch (value)
                {
                    case StateEnum.准备运行:
                        textBlock.Visibility = Visibility.Visible;
                        bdstart.Visibility = Visibility.Hidden;
                        break;
                    case StateEnum.运行中:
                        textBlock.Visibility = Visibility.Hidden;
                        imgPause.Visibility = Visibility.Visible;
                        spresum.Visibility = Visibility.Collapsed;
                        bdPause.Visibility = Visibility.Visible;
                        bdstart.Visibility = Visibility.Hidden;
                        gdC.Visibility = Visibility.Hidden;
                        BlockSleep(true);
                        break;
                    case StateEnum.已暂停:
                        spresum.Visibility = Visibility.Visible;
                        imgPause.Visibility = Visibility.Collapsed;
                        _playVideoWindow?.Pause();
                        break;
                    case StateEnum.已恢复:
                        _playVideoWindow?.Play();
                        State = StateEnum.运行中;
                        break;
                }
            }
        }
        /// <summary>
        /// Handles the window buttons by RadioButton name; closing with recorded samples goes
        /// through the leave prompt with closeWindow set.
        /// </summary>
        private void rbMin_Checked(object sender, RoutedEventArgs e)
        {
            switch ((sender as RadioButton).Name)
            {
                case "rbClose":
                    if (_PlanWorkoutRecordList.Any())
                    {
                        ShowLeaveConfirm(true);
                    }
                    else
                    {
                        Close();
                        Application.Current.Shutdown();
                    }
                    break;
                case "rbMax":
                    MainWindow.getInstance().WindowState = MainWindow.getInstance().WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                    break;
                case "rbMin":
                    MainWindow.getInstance().WindowState = WindowState.Minimized;
                    break;
            }
        }


        /// <summary>
        /// Win32 SetThreadExecutionState: ES_CONTINUOUS with the system and display flags keeps
        /// both awake until a later call with ES_CONTINUOUS alone clears the request.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);
        const uint ES_SYSTEM_REQUIRED = 0x00000001;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const uint ES_CONTINUOUS = (0x80000000);
        private void BlockSleep(bool block)
        {
            if (block)
            {
                SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED);
            }
            else
            {
                SetThreadExecutionState(ES_CONTINUOUS);
            }
        }

        /// <summary>
        /// Returns the user's FTP; only an FTP test workout with no positive FTP falls back to 200.
        /// </summary>
        private int GetFtp()
        {
            if (PubCommData.CurrentUser.FTP <= 0 && ConfigHelper.FtpTest.Contains(_currDataModel.id))
            {
                return 200;
            }
            return PubCommData.CurrentUser.FTP;
        }
    }
}
