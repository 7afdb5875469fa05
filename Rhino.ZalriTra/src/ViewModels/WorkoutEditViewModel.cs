/*
 * Backs a view for creating, copying or editing a workout as a list of timed segments, each with
 * start and end FTP percentages, cadence, description and hint. OnNavigatedTo fills CourseList
 * from the stored course and interval data through ConvertTo. MinuteChange recomputes each row's
 * start time and keeps one empty row at the end. SaveCommand validates the form, builds interval
 * entries and, for a new workout, adds it so it gets an Id. SaveData then writes an encrypted text
 * file and a PNG graph, fills the derived metrics, updates and syncs the workout. The delete and
 * publish paths also update and sync.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using static Rhino.ZalriTra.Helper.WorkoutDataHelper;

namespace Rhino.ZalriTra.ViewModels
{
    public class WorkoutEditViewModel : BaseViewModel, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Display text shown to the user, built as a localized label, a colon and the workout Id.
        /// </summary>
        private string _No;
        private Workout _workoutEditModel;

        private readonly PlanService _planService;
        private readonly WorkoutService _workoutService;
        private readonly WorkoutTypeService _workoutTypeService;
        /// <summary>
        /// Bound through ObservesCanExecute, so clearing it disables SaveCommand while a save runs;
        /// every exit path of the save handler sets it back to true.
        /// </summary>
        private bool _CanSave = true;
        private bool _IsPublic;
        private ImageSource _ImageSource;
        private bool _IsActive;
        /// <summary>
        /// Kept from the last OnNavigatedTo so ReturnCommand can reach the region that hosts this
        /// view.
        /// </summary>
        private NavigationContext NavigationContext;
        private ObservableCollection<CourseDataViewModel> _CourseList = new ObservableCollection<CourseDataViewModel>();
        /// <summary>
        /// Interval entries rebuilt on each save from the rows that have a duration; they become
        /// the INTERVAL DATA section of the saved file.
        /// </summary>
        ObservableCollection<CourseIntervalData> _IntervalList = new ObservableCollection<CourseIntervalData>();
        /// <summary>
        /// Category choices for the view; index 0 is a "no limit" entry with Id 0, which the save
        /// handler rejects as a category.
        /// </summary>
        ObservableCollection<WorkoutType> _Types = new ObservableCollection<WorkoutType>();

        private bool _CanPublic = true;
        private string _StateStr = "";
        private object _view;

        public bool CanSave
        {
            get => _CanSave;
            set => SetProperty(ref _CanSave, value);
        }

        /// <summary>
        /// 获取或设置 显示的编号：自增Id
        /// </summary>
        public string No
        {
            get => _No;
            set => SetProperty(ref _No, value);
        }

        /// <summary>
        /// Tells Prism to keep this view in its region after navigating away rather than removing
        /// it.
        /// </summary>
        public bool KeepAlive
        {
            get { return true; }
        }
        public ObservableCollection<CourseDataViewModel> CourseList
        {
            get => _CourseList;
            set => SetProperty(ref _CourseList, value);
        }
        private ObservableCollection<CourseIntervalData> IntervalList
        {
            get => _IntervalList;
            set => SetProperty(ref _IntervalList, value);
        }

        public Workout WorkoutEditModel
        {
            get => _workoutEditModel;
            set => SetProperty(ref _workoutEditModel, value);
        }
        public ObservableCollection<WorkoutType> Types
        {
            get => _Types;
            set => SetProperty(ref _Types, value);
        }
        public bool CanPublic
        {
            get => _CanPublic;
            set => SetProperty(ref _CanPublic, value);
        }
        public string StateStr
        {
            get => _StateStr;
            set => SetProperty(ref _StateStr, value);
        }
        public bool IsPublic
        {
            get => _IsPublic;
            set => SetProperty(ref _IsPublic, value);
        }
        public ImageSource ImageSource
        {
            get => _ImageSource;
            set => SetProperty(ref _ImageSource, value);
        }
        public bool IsActive
        {
            get => _IsActive;
            // Deletion is allowed only for inactive workouts, so every change here re-queries
            // DelCommand.
            set
            {
                SetProperty(ref _IsActive, value);
                DelCommand.RaiseCanExecuteChanged();
            }
        }
        public DelegateCommand SaveCommand { private set; get; }
        public ICommand AddCourseCommand { private set; get; }
        public ICommand DelCourseCommand { private set; get; }
        public ICommand ReturnCommand { private set; get; }
        public DelegateCommand DelCommand { private set; get; }
        /// <summary>
        /// Loads the workout types once and wires up every command; the services must be resolved
        /// before GetTypes is called.
        /// </summary>
        public WorkoutEditViewModel(IContainerExtension container) : base(container)
        {
            _planService = new PlanService();
            _workoutService = Container.Resolve<WorkoutService>();
            _workoutTypeService = Container.Resolve<WorkoutTypeService>();
            var list = _workoutService.GetTypes();
            // In English the types are copied into new objects whose Name is the English name, so
            // the picker shows English while the Id stays the same.
            if (PubCommData.Language == "en")
            {
                Types.AddRange(list.Select(d => new WorkoutType
                {
                    Id = d.Id,
                    Name = d.EnglishName
                }));
            }
            else
            {
                Types.AddRange(list);
            }
            Types.Insert(0, new WorkoutType { Id = 0, Name = GetLang("Common.NoLimit") });

            // Inserts an empty row right after the given row. If the row is not in the list,
            // IndexOf returns -1 and the new row goes to position 0.
            AddCourseCommand = new DelegateCommand<CourseDataViewModel>(t =>
            {
                var index = CourseList.IndexOf(t);
                CourseList.Insert(index + 1, new CourseDataViewModel(MinuteChange, 0, 0) { TargetCad = 90 });
            });
            DelCourseCommand = new DelegateCommand<CourseDataViewModel>(t =>
            {
                // At least one row is always kept, so the list never becomes empty through this
                // command.
                if (CourseList.Count <= 1)
                {
                    return;
                }
                if (t != null)
                {
                    CourseList.Remove(t);
                }
            });
            // Validation runs in order (name, lengths, category, at least one timed row) and stops
            // at the first failure. Then it derives TotalTicks, rebuilds IntervalList, adds the
            // workout if it is new, and saves.
            SaveCommand = new DelegateCommand(async () =>
            {
                CanSave = false;
                if (string.IsNullOrWhiteSpace(WorkoutEditModel.Name))
                {
                    ShowErrMsg(GetLang("WorkoutEdit.PInputName"));
                    CanSave = true;
                    return;
                }
                if (WorkoutEditModel.Name.Length > 30)
                {
                    ShowErrMsg(GetLang("WorkoutEdit.NameIsTooLong"));
                    CanSave = true;
                    return;
                }
                WorkoutEditModel.Description = WorkoutEditModel.Description ?? "";
                WorkoutEditModel.IsPublic = IsPublic;
                if (WorkoutEditModel.Description.Length > 1000)
                {
                    ShowErrMsg(GetLang("WorkoutEdit.DescIsTooLong"));
                    CanSave = true;
                    return;
                }
                if (WorkoutEditModel.Type <= 0)
                {
                    ShowErrMsg(GetLang("WorkoutEdit.PSelectCategory"));
                    CanSave = true;
                    return;
                }
                if (!CourseList.Any(c => c.Mins > 0 || c.Secs > 0))
                {
                    ShowErrMsg(GetLang("WorkoutEdit.PInputCourseInfo"));
                    CanSave = true;
                    return;
                }


                WorkoutEditModel.ShortDesc = WorkoutEditModel.ShortDesc ?? "";
                WorkoutEditModel.Goals = WorkoutEditModel.Goals ?? "";
                // Total length in seconds over all rows. For example, rows of 5:00 and 2:30 give
                // (5+2)*60 + (0+30) = 450.
                WorkoutEditModel.TotalTicks = CourseList.Sum(c => c.Mins) * 60 + CourseList.Sum(c => c.Secs);
                IntervalList.Clear();
                DateTime now = DateTime.Now;
                foreach (CourseDataViewModel item in CourseList)
                {
                    if (item.Mins > 0 || item.Secs > 0)
                    {
                        // A negative FTP value on any timed row stops the save, even if earlier
                        // rows already produced interval entries.
                        if (item.Start < 0 || item.End < 0)
                        {
                            ShowErrMsg(GetLang("WorkoutEdit.PInputFtp"));
                            CanSave = true;
                            return;
                        }
                        // A row with neither a description nor a positive cadence produces no
                        // interval entry, but its time still counts in TotalTicks and in the
                        // course data.
                        if (string.IsNullOrWhiteSpace(item.Desc) && item.TargetCad <= 0)
                        {
                            continue;
                        }
                        CourseIntervalData courseIntervalData = new CourseIntervalData
                        {
                            Start = (int)Math.Round(item.StartTime.Value.TotalSeconds),
                            End = (int)Math.Round(item.EndTime.Value.TotalSeconds),
                            Name = item.Desc ?? "",
                            IsFake = false,
                            TestInterval = false,
                            StartTargetPowerPercent = 0.0,
                            TargetCad = item.TargetCad,
                            Hint = item.Hint ?? ""
                        };
                        // The stored name is always the base-language type name. Single requires
                        // exactly one type whose English name equals the row's description, and
                        // that type's Name is stored.
                        if (PubCommData.Language == "en")
                        {
                            var type = _workoutService.GetTypes().Single(s => s.EnglishName == courseIntervalData.Name);
                            courseIntervalData.Name = type.Name;
                        }
                        IntervalList.Add(courseIntervalData);
                    }
                }
                // A workout with no Id yet is added and synced first, because SaveData names its
                // files by workout.Id and No shows that Id.
                if (WorkoutEditModel.Id <= 0)
                {
                    WorkoutEditModel.Created = now;
                    WorkoutEditModel.Updated = now;
                    WorkoutEditModel.MemberId = PubCommData.CurrentUser.Id;
                    WorkoutEditModel.MemberName = PubCommData.CurrentUser.Nickname;
                    JsonResult<Workout> result = await _workoutService.AddAndSync(WorkoutEditModel);
                    if (!result.result)
                    {
                        ShowErrMsg(result.errMsg);
                        CanSave = true;
                        return;
                    }
                    No = GetLang("CustomWorkouts.Id") + ":" + WorkoutEditModel.Id;
                }
                // An already published workout is just saved. Otherwise the user is asked whether
                // to also publish; the data is saved either way before the answer is acted on.
                if (WorkoutEditModel.IsActive == 1)
                {
                    SaveData(WorkoutEditModel, ConvertFrom(CourseList), IntervalList);
                    CanSave = true;
                    ShowMsg(GetLang("Common.UpdateSuccessful"), "", true);
                }
                else
                {
                    var answer = MyMessageBox.Show(GetLang("Common.Tips"), GetLang("WorkoutEdit.PublicToMyCourse"), GetLang("WorkoutEdit.SaveAndPublish"), false, GetLang("Common.Save"));
                    SaveData(WorkoutEditModel, ConvertFrom(CourseList), IntervalList);
                    CanSave = true;
                    if (answer == true)
                    {
                        WorkoutEditModel.IsActive = 1;
                        IsActive = true;
                        Publish(WorkoutEditModel);
                        CanPublic = !IsPublic;
                        // After publishing, the first-level navigation event is raised with a
                        // fixed route string.
                        EventAggregator.GetEvent<FirstNavEvent>().Publish("/xlkc/wdkc");
                    }
                }
            }).ObservesCanExecute(() => CanSave);

            ReturnCommand = new DelegateCommand(() =>
            {
                // Removes every view from the region this view was navigated in, which closes the
                // editor.
                NavigationContext.NavigationService.Region.RemoveAll();
            });
            DelCommand = new DelegateCommand(() =>
            {
                // This is a soft delete: the record is marked IsDeleted, its Updated time is set,
                // and it is stored and synced, not removed.
                if (ShowMsg(GetLang("Common.ConfirmDelete"), GetLang("WorkoutEdit.Delete"), false) == true)
                {
                    WorkoutEditModel.IsDeleted = true;
                    WorkoutEditModel.Updated = DateTime.Now;
                    _workoutService.Update(WorkoutEditModel);
                    _workoutService.Sync(WorkoutEditModel);
                    ReturnCommand.Execute(null);
                }
            }, () => !IsActive);
        }
        /// <summary>
        /// Writes the workout as a sectioned, tab-separated text file named after the Id, then
        /// draws the thumbnail. It also derives intensity factor, TSS and average FTP from the file
        /// just written, stores and syncs the workout, and refreshes the image and state shown in
        /// the view.
        /// </summary>
        private void SaveData(Workout workout, List<CourseData> courseDatas, IList<CourseIntervalData> courseIntervalDatas)
        {
            var id = workout.Id;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[COURSE HEADER]");
            sb.AppendLine("[END COURSE HEADER]");
            sb.AppendLine("");
            sb.AppendLine("[COURSE DATA]");
            foreach (var item in courseDatas)
            {
                // Each course point is written as minutes rounded to two decimals, then FTP
                // percent. For example, 450 seconds becomes 7.5.
                sb.AppendLine(string.Format("{0}\t{1}", Math.Round(item.Seconds / 60.0, 2), item.FtpPercent));
            }
            sb.AppendLine("[END COURSE DATA]");
            sb.AppendLine("");
            sb.AppendLine("[COURSE TEXT]");
            sb.AppendLine("[END COURSE TEXT]");
            sb.AppendLine("");
            sb.AppendLine("[INTERVAL DATA]");
            foreach (CourseIntervalData data in courseIntervalDatas)
            {
                // One line per interval: start seconds, end seconds, name, cadence and hint,
                // separated by tabs.
                sb.AppendLine($"{data.Start}\t{data.End}\t{data.Name}\t{data.TargetCad}\t{data.Hint}");
            }
            sb.AppendLine("[END INTERVAL DATA]");

            string filePath = Path.Combine(Services.Helper.FileHelper.GetDataDire("DataFile"), $"{id}.txt");

            // The file holds the encrypted text; the plain text is kept separately in DataTxt on
            // the workout record.
            using (MemoryStream inStream = new MemoryStream(WorkoutEncryptService.Encrypt(sb.ToString())))
            {
                using (FileStream outStream = File.Create(filePath))
                {
                    inStream.CopyTo(outStream);
                }
            }
            workout.DataTxt = sb.ToString();
            _workoutService.Update(workout);
            // The file is written before the reader is created from the same Id, so the metrics
            // and the graph come from the saved data.
            WorkoutFileReader reader = new WorkoutFileReader(id);
            Draw(id, reader);
            workout.IntensityFactor = (float)CalculateIF(reader);
            // TSS = IF² × seconds / 3600 × 100, rounded. For example, IF 0.8 over 3600 seconds
            // gives 0.64 × 1 × 100 = 64.
            workout.Tss = (float)Math.Round(workout.IntensityFactor * workout.IntensityFactor / 3600f * workout.TotalTicks * 100f);
            workout.AverageFtpPercent = CalculateAverageFtpPercent(reader);
            workout.FileLocal = $"workouts:{id}.txt";
            workout.ThumbnailLocal = $"workouts:{id}.png";
            workout.Updated = DateTime.Now;
            workout.IsPublic = IsPublic;
            _workoutService.Update(workout);
            _workoutService.Sync(workout);
            // ThumbnailLocal has the form "workouts:{id}.png"; the part after the colon is the
            // file name inside the data directory.
            string[] parts = workout.ThumbnailLocal.Split(new char[1] { ':' });
            string thumbnailPath = $"{GetDataDire("DataFile")}/{parts[1]}";
            ImageSource = BitmapFromLocalUri(new Uri(thumbnailPath, UriKind.RelativeOrAbsolute));
            StateStr = _workoutService.GetStateStr(workout);
            CanPublic = !workout.IsPublic;
        }
        private void Publish(Workout workout)
        {
            workout.IsActive = 1;
            workout.Updated = DateTime.Now;
            _workoutService.Update(workout);
            _workoutService.Sync(workout);
        }
        /// <summary>
        /// Renders a 390×260 bar graph of target power per tick and saves it as {id}.png in the
        /// data directory.
        /// </summary>
        private void Draw(int id, WorkoutFileReader reader)
        {
            var maxHeight = 260;
            var maxWidth = 390;
            using (Bitmap bmp = new Bitmap(maxWidth, maxHeight))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Flips the y axis and shifts it down, so y = 0 is the bottom edge and bars grow
                // upward.
                g.ScaleTransform(1, -1);
                g.TranslateTransform(0, -maxHeight);
                g.Clear(System.Drawing.Color.Black);
                // With 200% mapped to the full height, this middle line marks 100% FTP.
                g.DrawLine(Pens.White, new Point(0, maxHeight / 2), new Point(maxWidth, maxHeight / 2));

                // x is pixels per tick and y is pixels per percent. For 450 ticks, x ≈ 0.87, and a
                // 100% tick is drawn 130 pixels high.
                var x = maxWidth / (double)reader.TotalTicks;
                var y = maxHeight / 200d;
                // The pen width is x rounded up, so neighbouring one-pixel-or-wider bars leave no
                // gaps.
                using (var pen = new System.Drawing.Pen(ColorTranslator.FromHtml("#5097ff"), (float)Math.Ceiling(x)))
                for (int i = 0; i < reader.TotalTicks; i += 1)
                {
                    var p = reader.TargetPowerPercent(i);
                    int zeroX = (int)Math.Floor(i * x);
                    int graphY = (int)Math.Floor(p[0] * y);
                    g.DrawLine(pen, new Point(zeroX, 0), new Point(zeroX, graphY));
                }
                var path = Path.Combine(Services.Helper.FileHelper.GetDataDire("DataFile"), $"{id}.png");
                bmp.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Turns pairs of course points back into rows. Points 2k and 2k+1 give one row whose
        /// duration is their time difference and whose start and end FTP are their percentages. For
        /// example, (0 s, 50) and (300 s, 60) become 5:00 at 50→60. The loop reads data[i + 1], so
        /// it expects an even count.
        /// </summary>
        private List<CourseDataViewModel> ConvertTo(IList<CourseData> data)
        {
            List<CourseDataViewModel> list = new List<CourseDataViewModel>();
            for (int i = 0; i < data.Count; i += 2)
            {
                int seconds = data[i + 1].Seconds - data[i].Seconds;
                int mins = seconds / 60;
                int secs = seconds % 60;
                list.Add(new CourseDataViewModel(MinuteChange, mins, secs)
                {
                    Start = Convert.ToInt32(data[i].FtpPercent),
                    End = Convert.ToInt32(data[i + 1].FtpPercent),
                    TargetCad = 90
                });
            }
            return list;
        }
        /// <summary>
        /// Turns rows into course points, two per timed row, with time running on across rows. For
        /// example, 5:00 at 50→60 and 2:30 at 80→80 give (0,50), (300,60), (300,80), (450,80). Rows
        /// with no duration are left out.
        /// </summary>
        private List<CourseData> ConvertFrom(IList<CourseDataViewModel> data)
        {
            int seconds = 0;
            List<CourseData> list = new List<CourseData>();
            foreach (CourseDataViewModel item in data)
            {
                if (item.Mins > 0 || item.Secs > 0)
                {
                    list.Add(new CourseData
                    {
                        Seconds = seconds,
                        FtpPercent = item.Start
                    });
                    seconds += item.Mins * 60 + item.Secs;
                    list.Add(new CourseData
                    {
                        Seconds = seconds,
                        FtpPercent = item.End
                    });
                }
            }
            return list;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Three entry cases: an existing workout to edit, a "from-workout" to copy as a new
            // one, or neither, which starts a blank workout with one empty row.
            NavigationContext = navigationContext;
            Workout workout = navigationContext.Parameters["workout"] as Workout;
            // The "origin" parameter must be present, since ToString is called on it directly.
            string origin = navigationContext.Parameters["origin"].ToString();
            if (workout == null)
            {
                WorkoutEditModel = new Workout();
                Workout fromWorkout = navigationContext.Parameters["from-workout"] as Workout;
                if (fromWorkout != null)
                {
                    WorkoutEditModel = fromWorkout;
                    WorkoutFileReader workoutFileReader = new WorkoutFileReader(WorkoutEditModel.Id);
                    var courseDatas = workoutFileReader.CourseData();
                    CourseList = new ObservableCollection<CourseDataViewModel>(ConvertTo(courseDatas));
                    // Assigns start times to the loaded rows. Interval matching below needs them,
                    // and it also appends the trailing empty row.
                    MinuteChange();
                    var datas = workoutFileReader.IntervalData();
                    foreach (CourseDataViewModel item in CourseList)
                    {
                        if (item.Mins > 0 || item.Secs > 0)
                        {
                            int start = (int)Math.Round(item.StartTime.Value.TotalSeconds);
                            int end = (int)Math.Round(item.EndTime.Value.TotalSeconds);
                            // Intervals are matched to rows by exact rounded start and end
                            // seconds; SingleOrDefault allows at most one match per row.
                            var interval = datas.SingleOrDefault(s => s.Start == start && s.End == end);
                            if (interval != null)
                            {
                                if (PubCommData.Language == "en")
                                {
                                    var type = _workoutService.GetTypes().Single(d => d.Name == interval.Name);
                                    item.Desc = type.EnglishName;
                                }
                                else
                                {
                                    item.Desc = interval.Name;
                                }
                                item.TargetCad = interval.TargetCad;
                                item.Hint = interval.Hint;
                            }
                        }
                    }
                    // Clearing the Id makes the next save add the copy as a new workout instead of
                    // updating the source. The copy also starts private and unpublished.
                    WorkoutEditModel.Id = 0;
                    WorkoutEditModel.IsPublic = false;
                    WorkoutEditModel.IsActive = 0;
                    IsActive = false;
                }
                else
                {
                    CourseList = new ObservableCollection<CourseDataViewModel>();
                    CourseList.Add(new CourseDataViewModel(MinuteChange, 0, 0) { Start = 0, End = 0, TargetCad = 90 });
                }
            }
            else
            {
                WorkoutEditModel = workout;

                WorkoutFileReader workoutFileReader = new WorkoutFileReader(WorkoutEditModel.Id);
                var courseDatas = workoutFileReader.CourseData();
                CourseList = new ObservableCollection<CourseDataViewModel>(ConvertTo(courseDatas));
                // A workout whose file holds no course points still gets one editable empty row.
                if (!CourseList.Any())
                {
                    CourseList.Add(new CourseDataViewModel(MinuteChange, 0, 0) { Start = 0, End = 0, TargetCad = 90 });
                }
                MinuteChange();
                var datas = workoutFileReader.IntervalData();
                foreach (CourseDataViewModel item in CourseList)
                {
                    if (item.Mins > 0 || item.Secs > 0)
                    {
                        int start = (int)Math.Round(item.StartTime.Value.TotalSeconds);
                        int end = (int)Math.Round(item.EndTime.Value.TotalSeconds);
                        var interval = datas.SingleOrDefault(s => s.Start == start && s.End == end);
                        if (interval != null)
                        {
                            if (PubCommData.Language == "en")
                            {
                                var type = _workoutService.GetTypes().Single(d => d.Name == interval.Name);
                                item.Desc = type.EnglishName;
                            }
                            else
                            {
                                item.Desc = interval.Name;
                            }
                            item.TargetCad = interval.TargetCad;
                            item.Hint = interval.Hint;
                        }
                    }
                }
            }
            // IsRoom is set only when the origin equals one fixed string.
            WorkoutEditModel.IsRoom = origin == "功率房课程";

            IsPublic = WorkoutEditModel.IsPublic;
            IsActive = WorkoutEditModel.IsActive == 1;
            StateStr = _workoutService.GetStateStr(WorkoutEditModel);
            CanPublic = !IsPublic;
            No = GetLang("CustomWorkouts.Id") + ":" + WorkoutEditModel.Id;
        }
        /// <summary>
        /// Returning true lets Prism reuse this instance for any navigation to this view, so
        /// OnNavigatedTo reloads all state each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public override void OnLoaded(object view)
        {
            base.OnLoaded(view);
            _view = view;
        }
        /// <summary>
        /// Gives each timed row its start time as the running total of the earlier timed rows, and
        /// sets StartTime to null on rows without a duration. It appends an empty row whenever the
        /// last row has a duration, so the form always ends with a blank row. It is also passed to
        /// every row this class creates.
        /// </summary>
        private void MinuteChange()
        {
            TimeSpan startTime = new TimeSpan(0L);
            {
                foreach (CourseDataViewModel item in CourseList)
                {
                    if (item.Mins <= 0 && item.Secs <= 0)
                    {
                        item.StartTime = null;
                        continue;
                    }
                    item.StartTime = startTime;
                    startTime = startTime.Add(new TimeSpan(0, item.Mins, item.Secs));
                }
            }
            if (!CourseList.Any())
            {
                return;
            }
            if (CourseList.Last().Mins > 0 || CourseList.Last().Secs > 0)
            {
                CourseList.Add(new CourseDataViewModel(MinuteChange, 0, 0) { Start = 0, End = 0, Desc = "", Hint = "", TargetCad = 90 });
            }

        }
        private float CalculateAverageFtpPercent(WorkoutFileReader reader)
        {
            // Sums the FTP percent over every course point and divides by TotalTicks; a reader
            // with zero ticks gives a non-finite float, not an exception.
            return reader.GetCourseDataList().Sum(c => c.FtpPercent) / reader.TotalTicks;
        }
    }
}
