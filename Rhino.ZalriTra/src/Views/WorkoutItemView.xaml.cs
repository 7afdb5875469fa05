/*
 * Renders one TrainingPlanData workout as a list card and decides what a click opens. When the
 * DataContext changes, Load sets the favorite control's Id, the video icon, the thumbnail and the
 * recommend tag. A click first looks for an active plan record of the current user. If that plan
 * holds an uploaded workout record for this workout's week and day, the record detail opens.
 * Otherwise WorkoutView opens, after the Source and SourceId properties are copied onto the
 * workout.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using Visibility = System.Windows.Visibility;
namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// WorkoutItemView.xaml 的交互逻辑
    /// </summary>
    public partial class WorkoutItemView : View
    {
        Model.TrainingPlanData currDataModel;
        PlanRecordService _planRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordService _workoutRecordService;
        public WorkoutItemView()
        {
            InitializeComponent();
            _planRecordService = new PlanRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordService = new WorkoutRecordService();
            this.DataContextChanged += KCitem_DataContextChanged;
        }

        private void KCitem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Any other DataContext leaves currDataModel null and skips Load, so the controls keep
            // their earlier state.
            currDataModel = this.DataContext as Model.TrainingPlanData;
            if (currDataModel == null) return;
            Load();
        }

        private void Load()
        {
            collect.Id = currDataModel.id;
            //视频标识
            videoIco.Visibility = string.IsNullOrWhiteSpace(currDataModel.VideoPreviewLink) ? Visibility.Collapsed : Visibility.Visible;

            if (!string.IsNullOrEmpty(currDataModel.ThumbnailLocal))
            {
                // The image is looked up by workout id and only when a local thumbnail name
                // exists; otherwise img keeps its current source.
                img.Source = GetImage(currDataModel.id);
            }

            // 推荐
            if (currDataModel.IsRecommend)
            {
                // The tag is only ever made visible here and never collapsed again.
                tbRecommend.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Set by the parent list and written onto the workout when WorkoutView opens.
        /// </summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set
            {
                SetValue(SourceProperty, value);
            }
        }
        public int SourceId
        {
            get { return (int)GetValue(SourceIdProperty); }
            set
            {
                SetValue(SourceIdProperty, value);
            }
        }
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(WorkoutItemView), new PropertyMetadata(""));
        public static readonly DependencyProperty SourceIdProperty = DependencyProperty.Register("SourceId", typeof(int), typeof(WorkoutItemView), new PropertyMetadata(0));
        private void StackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            BrushConverter brushConverter = new BrushConverter();
            // Every mouse move sets the hover brush again, and MouseLeave restores the other
            // brush.
            sp1.Background = (Brush)brushConverter.ConvertFrom("#3d3e4d");

        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            BrushConverter brushConverter = new BrushConverter();
            sp1.Background = (Brush)brushConverter.ConvertFrom("#353543");
        }

        private void gd2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Xlkc_SelectOK();
        }

        private void Xlkc_SelectOK()
        {
            var workout = this.currDataModel;

            // 如果正在进行或暂停中的训练计划动作存在上传训练记录,则跳转训练记录详细
            var planRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
            if (planRecord != null)
            {
                // The lookup is keyed by plan record, workout id, week and day of week, so the
                // same workout on another day has its own entry.
                var planWorkoutRecord = _planWorkoutRecordService.Get(planRecord.Id, workout.id, workout.Week, workout.DayOfWeek);

                if (planWorkoutRecord != null && !string.IsNullOrWhiteSpace(planWorkoutRecord.WorkoutRecordId))
                {
                    var workoutRecordView = new WorkoutRecordView(_workoutRecordService.GetById(planWorkoutRecord.WorkoutRecordId));
                    OpenRight(workoutRecordView);
                    // Returning here skips WorkoutView, so a completed plan entry opens its record
                    // rather than a new session.
                    return;
                }
            }


            var view = new WorkoutView(workout);
            // Source and SourceId are written onto the TrainingPlanData object itself, so they
            // remain on it after the view closes.
            workout.Source = Source;
            workout.SourceId = SourceId;
            OpenRight(view);
        }
    }
}
