/*
 * Shows the detail of one finished workout record: summary figures, a chart image, a per-interval
 * table and averages bound through DataContext. On load it looks up the workout's plan locally,
 * fetching it from the remote service and storing it when absent. It then syncs the record's image
 * and data file and reads the data file's lines into a WorkoutRecordFileReader. BindData needs
 * both that reader and the plan, so it runs at the very end of the load handler. The restart
 * button starts training with the plan, tagged with the source and source id given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Shapes;
using CefSharp;
using Newtonsoft.Json;
using Prism.Ioc;
using Rhino.ZalriTra.CustomControls;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// Interaction logic for WorkoutRecordView.xaml
    /// </summary>
    public partial class WorkoutRecordView : View
    {
        private readonly WorkoutService _workoutService;
        /// <summary>
        /// Null until the load handler finds the plan; BindData and the restart button read it.
        /// </summary>
        private TrainingPlanData currTrainingPlanData;
        private readonly WorkoutRecord _workoutRecord;
        /// <summary>
        /// Built on load from the lines of the record's data file; BindData takes every average and
        /// maximum from it.
        /// </summary>
        private WorkoutRecordFileReader _workoutRecordFileReader;
        /// <summary>
        /// Copied with _sourceId onto the plan as Source and SourceId, so a training started from
        /// this view carries them.
        /// </summary>
        private string _source = "";
        private readonly int _sourceId;
        private readonly WorkoutRecordService _workoutRecordService;

        /// <summary>
        /// model may be null; the load handler then only shows a not-found message and builds
        /// nothing.
        /// </summary>
        public WorkoutRecordView(WorkoutRecord model, string source = "", int sourceId = 0)
        {
            InitializeComponent();
            _workoutService = this.Container.Resolve<WorkoutService>();
            _workoutRecordService = new WorkoutRecordService();
            this._workoutRecord = model;
            this._source = source;
            this._sourceId = sourceId;
            Loaded += UcWorkoutRecord_Loaded;
        }

        private async void UcWorkoutRecord_Loaded(object sender, RoutedEventArgs e)
        {
            if (_workoutRecord == null)
            {
                this.ShowErrMsg(GetLang("Common.NotFound"));
                return;
            }
            currTrainingPlanData = _workoutService.GetTrainingPlanDataDetail(_workoutRecord.WorkoutId);
            // When the plan is not stored locally, the remote service is asked for this one id,
            // the first result is stored, and the plan is read back from the local store.
            if (currTrainingPlanData == null)
            {
                var remoteWorkouts = await _workoutService.GetRemoteWorkouts(new[] { _workoutRecord.WorkoutId });
                if (remoteWorkouts.Any())
                {
                    _workoutService.AddOrUpdate(remoteWorkouts.First());
                    currTrainingPlanData = _workoutService.GetTrainingPlanDataDetail(_workoutRecord.WorkoutId);
                }
                // Reached with an empty remote result or a failed read-back; the load stops with a
                // message but, unlike the data file failure below, the view is not closed.
                if (currTrainingPlanData == null)
                {
                    this.ShowErrMsg(GetLang("Common.NotFound"));
                    return;
                }
            }

            currTrainingPlanData.Source = _source;
            currTrainingPlanData.SourceId = _sourceId;
            txtName.Text = currTrainingPlanData.name;
            // For another member's record the button shows the start-riding label instead of its
            // XAML text.
            if (_workoutRecord.MemberId != PubCommData.CurrentUser.Id)
            {
                restart.Content = GetLang("WorkoutRecord.StartRiding");
            }

            // The chart image is named after the record id in the WorkoutRecords data folder; it
            // is shown only when the sync reports success, otherwise img keeps its current source.
            var imgpath = System.IO.Path.Combine(GetDataDire("WorkoutRecords"), _workoutRecord.Id + ".png");
            if (await _workoutRecordService.SyncRecordDataFile(System.IO.Path.GetFileName(imgpath)))
            {
                this.img.Source = View.BitmapFromUri(new Uri(imgpath ,UriKind.RelativeOrAbsolute));
            }
            // TotalTicks is read as seconds; for example 3725 gives 01:02:05.
            var totalTime = new TimeSpan(0, 0, _workoutRecord.TotalTicks);
            string totalDuration = $"{totalTime.Hours:00}:{totalTime.Minutes:00}:{totalTime.Seconds:00}";
            this.txtDuration.Text = totalDuration;
            this.txtTSS.Text = Convert.ToDouble(_workoutRecord.Tss).ToString("0");
            this.txtIF.Text = Convert.ToDouble(_workoutRecord.IntensityFactor).ToString("0.0");
            this.collect.Id = _workoutRecord.WorkoutId;
            this.txtDate.Text = _workoutRecord.DateTime.ToString("yyyy/MM/dd HH:mm:ss");
            WorkoutFileReader workoutFileReader = new WorkoutFileReader(_workoutRecord.WorkoutId);
            var intervals = workoutFileReader.IntervalData();

            // Without the data file none of the table or averages can be built, so the view
            // reports and closes itself.
            if (!await _workoutRecordService.SyncRecordDataFile(_workoutRecord.DataLocal))
            {
                ShowErrMsg(GetLang("Common.NotFound"));
                CloseRight();
                return;
            }

            var wrLines = System.IO.File.ReadAllLines(System.IO.Path.Combine(GetDataDire("WorkoutRecords"), _workoutRecord.DataLocal));

            _workoutRecordFileReader = new WorkoutRecordFileReader(wrLines);
            // The video icon is shown only when the plan has a non-blank preview link.
            this.videoIco.Visibility = string.IsNullOrWhiteSpace(currTrainingPlanData.VideoPreviewLink) ? Visibility.Collapsed : Visibility.Visible;

            var list = new List<object>();

            // Each interval becomes an anonymous row for the list; Duration is End minus Start in
            // seconds, so Start 60 and End 360 give 00:05:00.
            foreach (var interval in _workoutRecordFileReader.WorkoutRecordIntervals)
            {
                var duration = new TimeSpan(0, 0, 0, interval.End - interval.Start);
                list.Add(new { interval.Name, Duration = duration.ToString(), interval.NP, interval.Power, interval.TargetPower, interval.Heart, interval.Cadence, interval.KJ, interval.TSS });
            }
            IntervalsList.ItemsSource = list;
            // Called last because it reads _workoutRecordFileReader and currTrainingPlanData, both
            // set above.
            BindData();

        }
      
        void KCDetail_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        public void BindData()
        {
            // The averages count only rows with a value; with none they are 0.
            var hearts = _workoutRecordFileReader.WorkoutRecords.Sum(w => w.HeartRate);
            // For example heart rates 120, none and 140 give a sum of 260 over 2 counted rows, so
            // the average is 130.
            var heartCount = _workoutRecordFileReader.WorkoutRecords.Count(w => w.HeartRate != null);
            var averageHeart = heartCount == 0 ? 0 : hearts / heartCount;
            // Max over nullable values skips missing ones and yields null when no row has a value.
            var maxHeart = _workoutRecordFileReader.WorkoutRecords.Max(w => w.HeartRate);
            var cadenceSum = _workoutRecordFileReader.WorkoutRecords.Sum(w => w.Cadence);
            var cadenceCount = _workoutRecordFileReader.WorkoutRecords.Count(w => w.Cadence != null);
            var averageCadence = cadenceCount == 0 ? 0 : cadenceSum / cadenceCount;
            var maxCadence = _workoutRecordFileReader.WorkoutRecords.Max(w => w.Cadence);
            var totalTime = new TimeSpan(0, 0, _workoutRecord.TotalTicks);

            // Each figure is converted to double and formatted: whole numbers for power, TSS, kJ
            // and FTP, one decimal for intensity factor and weight.
            string normalizedPower = Convert.ToDouble(_workoutRecord.NormalizedPower).ToString("0");
            string tss = Convert.ToDouble(_workoutRecord.Tss).ToString("0");
            string intensityFactor = Convert.ToDouble(_workoutRecord.IntensityFactor).ToString("0.0");
            string weightKg = Convert.ToDouble(_workoutRecord.WeightKg).ToString("0.0");
            string kj = Convert.ToDouble(_workoutRecord.Kj).ToString("0");
            string averagePower = Convert.ToDouble(_workoutRecord.AveragePower).ToString("0");
            string ftp = Convert.ToDouble(_workoutRecord.Ftp).ToString("0");
            string totalDuration = $"{totalTime.Hours:00}:{totalTime.Minutes:00}:{totalTime.Seconds:00}";
            string maxPower = Convert.ToDouble(_workoutRecord.MaxPower).ToString("0");
            string averageCadenceText = averageCadence.GetValueOrDefault().ToString("0");
            // Share of the plan's duration actually ridden, truncated to a whole number; 1800 of a
            // 3600-second plan gives 50.
            int percent = (int)(((double)_workoutRecord.TotalTicks / currTrainingPlanData.TotalTicks) * 100);
            // The anonymous object is the binding source for the XAML, so these property names
            // must match the binding paths there.
            this.DataContext = new
            {
                NormalizedPower = normalizedPower,
                TSS = tss,
                IntensityFactor = intensityFactor,
                WeightKg = weightKg,
                KJ = kj,
                AveragePower = averagePower,
                Ftp = ftp,
                TotalDuration = totalDuration,
                MaxPower = maxPower,
                AverageHeart = averageHeart,
                MaxHeart = maxHeart,
                AverageCadence = averageCadenceText,
                MaxCadence = maxCadence,
                Percent = percent.ToString("0")
            };
        }

        public void DrawPoint(List<CourseData> list)
        {
        }

        private void restart_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Uses the plan found on load, which already carries the Source and SourceId set
            // there.
            StartTrain(currTrainingPlanData);
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Opens the download address on ConfigHelper.Host for this record's id.
            OpenUrl(ConfigHelper.Host+"workoutrecord/download?id="+_workoutRecord.Id);
        }
    }
    
}
