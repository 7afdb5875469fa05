using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.Views
{
    public partial class xmItem : View
    {
        TrainingPlanData currDataModel;
        private readonly PlanRecordService _planRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordService _workoutRecordService;
        /// <summary>
        /// Raised with the tile's DataContext, its TrainingPlanData, as sender.
        /// </summary>
        public event EventHandler SelectOK;
        public xmItem(TrainingPlanData model)
        {
            InitializeComponent();
            _planRecordService = new PlanRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordService = new WorkoutRecordService();

            currDataModel = model;
            this.DataContext = currDataModel;
            this.Loaded += XmItem_Loaded;

        }

        private void XmItem_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
        }

        private void Load()
        {
            if (!string.IsNullOrWhiteSpace(currDataModel.ThumbnailLocal))
            {
                // The image loads only when a local thumbnail path exists, though it is fetched by
                // id.
                img.Source = GetImage(currDataModel.id);
            }

            // The start label is set first so a tile with no plan record keeps it; the popup's
            // TextBlock binds to this string.
            startPlan.DataContext = GetLang("XmItem.StartTrain");

            var _planRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            if (_planRecord != null)
            {
                var model = _planWorkoutRecordService.Get(_planRecord.Id, currDataModel.id, currDataModel.Week, currDataModel.DayOfWeek);
                if (model != null)
                {
                    // A skipped session looks the same as a trained one: trained mark, Retrain
                    // label, no Skip. Nothing here collapses them again.
                    if (!string.IsNullOrWhiteSpace(model.WorkoutRecordId)||model.Skipped)
                    {
                        trained.Visibility = Visibility.Visible;
                        startPlan.DataContext = GetLang("XmItem.Retrain");
                        skip.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SelectOK != null)
            {
                SelectOK(DataContext, e);
            }
        }

        public void BindData()
        {
        }


        #region 绘图

        public void DrawPoint(List<CourseData> list)
        {

        }

        /// <summary>
        /// 获取课程某一秒的详细数据
        /// </summary>
        /// <returns></returns>
        public List<CourseDataVerbose> TargetPowerPercent(int ticks)
        {
            // Builds per-second rows between the last point before ticks and the point at ticks.
            // Whenever rows are filled, a point at exactly ticks is required; otherwise dNext
            // stays null and the fill throws.
            List<CourseDataVerbose> lstCdv = new List<CourseDataVerbose>();

            CourseDataVerbose dNext = null;
            // 当前区间
            var cdNexts = currDataModel.cdlist.Where(a => a.Seconds == ticks);
            if (cdNexts.ToList().Count > 0)
            {
                dNext = new CourseDataVerbose()
                {
                    Seconds = cdNexts.ToList()[0].Seconds,
                    FtpPercent = cdNexts.ToList()[0].FtpPercent
                };
            }

            var cd = currDataModel.cdlist.Where(a => a.Seconds < ticks);
            int biancha = 0;
            if (cd == null || cd.ToList().Count == 0)
            {
                // ticks 0 with no earlier point yields no rows.
                if (ticks == 0)
                {
                    return lstCdv;
                }
                // With a point at 5 of 60%, seconds 1 to 4 each get 60%.
                TimeSpan ts = new TimeSpan(0, 0, ticks);
                biancha = (int)ts.TotalSeconds - 1;
                for (int i = biancha; i > 0; i--)
                {
                    int fillSecond = (int)ts.TotalSeconds - i;
                    var cdv = new CourseDataVerbose();
                    cdv.FtpPercent = dNext.FtpPercent;
                    cdv.Seconds = fillSecond;
                    lstCdv.Add(cdv);
                }
            }
            else
            {
                // Takes the last earlier point in cdlist order, so cdlist must be ascending by
                // Seconds.
                var preCd = cd.ToList()[cd.ToList().Count - 1];
                TimeSpan nextTs = new TimeSpan(0, 0, dNext.Seconds);
                TimeSpan preTs = new TimeSpan(0, 0, preCd.Seconds);

                biancha = (int)(nextTs.TotalSeconds - preTs.TotalSeconds) - 1;
                // Example: previous point at 0 with 50%, next at 10 with 100%. biancha is 9 and
                // the slope 50/9, so seconds 1 to 9 get 55.6 up to 100. The slope multiplies the
                // offset from preCd.
                double xielu = (dNext.FtpPercent - preCd.FtpPercent) / biancha;
                for (int i = biancha; i > 0; i--)
                {
                    int fillSecond = (int)nextTs.TotalSeconds - i;
                    double baifenbi = preCd.FtpPercent + xielu * (fillSecond - preCd.Seconds);
                    var cdv = new CourseDataVerbose();
                    cdv.FtpPercent = (float)baifenbi;
                    cdv.Seconds = fillSecond;
                    lstCdv.Add(cdv);
                }
            }
            return lstCdv;
        }

        #endregion


        private void handle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled stops the click bubbling to the tile grid, which would raise SelectOK.
            e.Handled = true;
            Popup1.IsOpen = true;
        }

        private void startPlan_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Popup content routes events to the tile as well, so this also keeps SelectOK from
            // firing.
            e.Handled = true;
            Popup1.IsOpen = false;
            StartTrain(currDataModel);
        }

        private void skip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Popup1.IsOpen = false;
            var _planRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            if (_planRecord != null)
            {
                var model = _planWorkoutRecordService.Get(_planRecord.Id, currDataModel.id, currDataModel.Week, currDataModel.DayOfWeek);
                // Skip only updates an existing plan workout record; without one nothing changes.
                if (model == null)
                {
                    return;
                }
                // MyPlanView counts skipped records as done, but it recomputes progress only in
                // its BindData.
                model.Skipped = true;
                model.SyncState = SyncState.WaitUpload;
                _planWorkoutRecordService.Update(model);
                // Reloading shows the trained mark and hides Skip.
                Load();
            }
        }
    }
}
