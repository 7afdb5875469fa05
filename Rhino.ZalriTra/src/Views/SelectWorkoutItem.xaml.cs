/*
 * Shows one training plan as a selectable card and reports a click back through the callback
 * passed to the constructor. On load it sets the thumbnail when the plan has a local thumbnail
 * path. It can also expand the plan's sparse list of timed FTP percentages. For a given second it
 * builds per-second entries that fill the gap before that point. It copies the first point's value
 * when nothing comes before it and interpolates from the previous point otherwise.
 */
using CefSharp.DevTools.Debugger;
using CefSharp.DevTools.Network;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// SelectWorkoutItem.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWorkoutItem : View
    {
        private TrainingPlanData currDataModel;

        /// <summary>
        /// Supplied by the creator and invoked with the displayed plan when the card is clicked; a
        /// null callback is skipped.
        /// </summary>
        Action<TrainingPlanData> Selected;

        private PlanRecordService _planRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordService _workoutRecordService;

        public SelectWorkoutItem(TrainingPlanData model,Action<TrainingPlanData> func)
        {
            InitializeComponent();

            _planRecordService = new PlanRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordService = new WorkoutRecordService();
            this.Selected = func;
            this.DataContext = model;
            this.currDataModel = model;

            this.Loaded += KCitem_Loaded;
        }

        private void KCitem_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.currDataModel.ThumbnailLocal))
            {
                // The image is looked up by the plan id, not by the local path that was checked
                // above.
                img.Source = this.GetImage(currDataModel.id);
            }
        }

       
        private void gd2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
          
                // A single left click on the card selects it straight away, with no further
                // confirmation.
                Xlkc_SelectOK();
        }

        /// <summary>
        /// Returns only the filler seconds before the point at ticks; the point itself is not
        /// added. An empty list comes back when ticks is 0 and there are no earlier points.
        /// </summary>
        public List<CourseDataVerbose> TargetPowerPercent(int ticks)
        {
            var crslist = new List<CourseDataVerbose>();
            CourseData currentCd = null;
            //第几秒
            var currCds = this.currDataModel.cdlist.Where(a => a.Seconds == ticks);
            // Takes the first entry whose Seconds equals ticks, and both branches below read its
            // FtpPercent.
            if (currCds.ToList().Count > 0)
            {
                currentCd = currCds.ToList()[0];
            }
            //之前一个
            var lastCds = this.currDataModel.cdlist.Where(a => a.Seconds < ticks);
            var gap = 0;
            if (lastCds == null || lastCds.ToList().Count == 0)
            {
                if (ticks == 0)
                {
                    return crslist;
                }
                //这里是第一个坑位数据
                TimeSpan t1 = new TimeSpan(0, 0, ticks);
                // Before the first point, every earlier second takes that point's percent. For
                // example, ticks 5 gives gap 4 and entries for seconds 1, 2, 3 and 4.
                gap = (int)t1.TotalSeconds - 1;
                for (int i = gap; i > 0; i--)
                {
                    var newTicksPer = (int)t1.TotalSeconds - i;
                    var newcrs = new CourseDataVerbose();
                    newcrs.FtpPercent = currentCd.FtpPercent;
                    newcrs.Seconds = newTicksPer;
                    crslist.Add(newcrs);
                }
            }
            else
            {
                //这里是处理中间非第一个数据段


                CourseData lastCd = lastCds.ToList()[lastCds.ToList().Count - 1];
                TimeSpan t1 = new TimeSpan(0, 0, currentCd.Seconds);
                TimeSpan t2 = new TimeSpan(0, 0, lastCd.Seconds);
                // Counts the whole seconds strictly between the two points; for example, 10s and
                // 15s give 4.
                gap = (int)(t1.TotalSeconds - t2.TotalSeconds) - 1;

                // This is the change per step between the two points. For example, 50% at 10s and
                // 70% at 15s give gap 4 and percentPer 5. Points one second apart give gap 0, and
                // the double division yields infinity or NaN instead of throwing.
                double percentPer = (double)(currentCd.FtpPercent - lastCd.FtpPercent) / (gap);
                for (int i = gap; i > 0; i--)
                {
                    var newTicksPer = (int)t1.TotalSeconds - i;
                    // The previous value plus the step times the distance from the previous point;
                    // with 50% at 10s and 70% at 15s, second 11 gets 55 and second 12 gets 60.
                    var newPer = lastCd.FtpPercent + percentPer * (newTicksPer - lastCd.Seconds);
                    var newcrs = new CourseDataVerbose();
                    newcrs.FtpPercent = (float)newPer;
                    newcrs.Seconds = newTicksPer;
                    crslist.Add(newcrs);

                }
            }

            return crslist;
        }

       

        private void Xlkc_SelectOK()
        {

          
                this.Selected?.Invoke(this.currDataModel);
            
        }
    }
}
