/*
 * Renders one workout record as a card and offers delete, comment and Strava upload on it. The
 * DataContext may be a WorkoutRecord, or a RoomWorkoutRecordItem that also supplies a member
 * nickname. The record is kept in currDataModel and BindRecord copies it into the text, visibility
 * and image controls. An UpdateWorkoutRecordEvent for the same Id replaces the record and binds it
 * again. Deleting publishes DeleteWorkoutRecordEvent so that listeners can drop the card.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Newtonsoft.Json;
using System.Windows.Input;
using Rhino.ZalriTra.ViewModels;
using Visibility = System.Windows.Visibility;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// TrainHistoryItem.xaml 的交互逻辑
    /// </summary>
    public partial class TrainHistoryItem : View
    {
        private readonly WorkoutService _workoutService;
        private readonly WorkoutRecordService _workoutRecordService;
        private readonly PlanWorkoutRecordService _planWorkoutRecordService;
        private readonly WorkoutRecordRankingService _workoutRecordRankingService;
        private readonly CloudService _cloudService;

        /// <summary>
        /// This is the record that every handler acts on. DataContextChanged sets it and the update
        /// subscription may replace it.
        /// </summary>
        private WorkoutRecord currDataModel;

        /// <summary>
        /// Raised with the DataContext as sender, not this control, so handlers receive the record
        /// or room item.
        /// </summary>
        public event EventHandler KCChoose;

        public TrainHistoryItem()
        {
            InitializeComponent();
            _workoutService = Container.Resolve<WorkoutService>();
            _workoutRecordService = new WorkoutRecordService();
            _planWorkoutRecordService = new PlanWorkoutRecordService();
            _workoutRecordRankingService = new WorkoutRecordRankingService();
            _cloudService = Container.Resolve<CloudService>();
            this.DataContextChanged += TrainHistoryItem_DataContextChanged;

            //订阅训练记录更新事件,对数据进行重新赋值
            EventAggregator.GetEvent<UpdateWorkoutRecordEvent>().Subscribe(workoutRecord =>
            {
                // Only an update for the record this card shows is applied. The UIThread option
                // lets BindRecord touch controls.
                if (workoutRecord.Id == currDataModel?.Id)
                {
                    currDataModel = workoutRecord;
                    BindRecord();
                }
            }, Prism.Events.ThreadOption.UIThread);
            this.Loaded += TrainHistoryItem_Loaded;


        }

        private void TrainHistoryItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (PubCommData.CurrentUser.ConnectedToStrava)
            {
                // The button is only ever shown here and never collapsed, so it keeps its XAML
                // visibility when the user has no Strava link.
                btnShareOnStrava.Visibility = Visibility.Visible;
            }
        }

        private void TrainHistoryItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type leaves currDataModel as it was, so the code below
            // rebinds the previous record or returns if there was none.
            if (this.DataContext is WorkoutRecord)
            {
                currDataModel = (WorkoutRecord)this.DataContext;
            }
            else if (this.DataContext is RoomWorkoutRecordItem)
            {
                var item = (RoomWorkoutRecordItem)this.DataContext;
                currDataModel = item.Record;
                txtMemberName.Text = item.Member.MemberNickName;
                memberWrap.Visibility = Visibility.Visible;
            }

            if (currDataModel == null) return;
            // Shows the workout's TrainNumber, or 0 when the workout is not found.
            var total = _workoutService.GetById(currDataModel.WorkoutId)?.TrainNumber ?? 0;
            tbTotal.Text = total.ToString();

            BindRecord();

        }

        /// <summary>
        /// This is async void and is called without await. Every text field is set before the first
        /// await; only the image is filled in later.
        /// </summary>
        private async void BindRecord()
        {

            var planData = _workoutService.GetTrainingPlanDataDetail(currDataModel.WorkoutId);
            if (planData != null)
            {
                txtName.Text = planData.name;
            }

            // TotalTicks is used as seconds; e.g. 3725 gives 01:02:05.
            var ts = new TimeSpan(0, 0, currDataModel.TotalTicks);
            txtDuration.Text = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

            // The format rounds to whole units; e.g. a Tss of 87.6 shows 88 and an IntensityFactor
            // of 0.756 shows 0.76.
            txtTSS.Text = Convert.ToDouble(currDataModel.Tss).ToString("0");
            txtIF.Text = Convert.ToDouble(currDataModel.IntensityFactor).ToString("0.00");
            txtTime.Text = currDataModel.DateTime.ToString("yyyy年MM月dd日 HH:mm:ss");

            // Null power or kJ values show as 0.
            txtAP.Text = currDataModel.AveragePower.GetValueOrDefault().ToString("0");
            txtNP.Text = currDataModel.NormalizedPower.GetValueOrDefault().ToString("0");
            txtKj.Text = currDataModel.Kj.GetValueOrDefault().ToString("0");

            // Only the member who owns the record sees the delete button.
            btnDel.Visibility = currDataModel.MemberId == PubCommData.CurrentUser.Id ? Visibility.Visible : Visibility.Collapsed;

            if (!string.IsNullOrWhiteSpace(currDataModel.RoomComment))
            {
                commentWarp.Visibility = Visibility.Visible;
                txtComment.Text = currDataModel.RoomComment;
                txtComment.ToolTip = currDataModel.RoomComment;
            }
            else
            {
                commentWarp.Visibility = Visibility.Collapsed;
            }


            // The await below can take time, and meanwhile an update event or a new DataContext
            // may replace currDataModel, so the record is held locally for the comparison.
            var record = currDataModel;
            if (!string.IsNullOrEmpty(record.ImageLocal))
            {
                // The image file is synced first and read from the WorkoutRecords folder only if
                // the sync reports success and the card still shows that record.
                if (await _workoutRecordService.SyncRecordDataFile(record.ImageLocal) && record == currDataModel)
                {
                    // If ImageLocal is empty or the sync fails, img.Source is left unchanged.
                    var localFilePath = GetDataDire(@"WorkoutRecords") + "\\" + record.ImageLocal;
                    img.Source = BitmapFromUri(new Uri(localFilePath, UriKind.RelativeOrAbsolute));
                }
            }




        }



        private void gd2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (KCChoose != null)
            {
                KCChoose(this.DataContext, e);
            }
        }

        private async void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the confirmation aborts without changing anything.
            if (!ShowConfirmMsg(GetLang("Common.ConfirmDelete"), GetLang("Common.DeleteBtn"))) return;

            // The awaited delete and sync run before the ranking row and plan link are cleaned up.
            await _workoutRecordService.DeleteAndSync(currDataModel);

            _workoutRecordRankingService.Delete(currDataModel.Id);

            //如果是计划日程的子项,要对相关数据进行清理
            var planWorkoutRecord = _planWorkoutRecordService.GetByWorkoutRecordId(currDataModel.Id);
            if (planWorkoutRecord != null)
            {
                // Detaches the plan entry from the deleted record and resets Completed to null,
                // then saves it.
                planWorkoutRecord.WorkoutRecordId = null;
                planWorkoutRecord.Completed = null;

                _planWorkoutRecordService.Update(planWorkoutRecord);
            }


            // The card does not remove itself; listeners to this event act on the id.
            EventAggregator.GetEvent<DeleteWorkoutRecordEvent>().Publish(currDataModel.Id);
        }



        /// <summary>
        /// Forwards bound values to the CLR setter so the button visibility follows bindings too.
        /// The setter's SetValue stores an equal value, which raises no further callback.
        /// </summary>
        private static void onValuePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            TrainHistoryItem control = (TrainHistoryItem)sender;
            control.ShowCommentBtn = (bool)args.NewValue;
        }

        //显示评论按钮
        public bool ShowCommentBtn
        {
            get { return (bool)GetValue(ShowCommentBtnProperty); }
            // Setting this from code calls SetValue, whose callback runs this setter once more
            // with the same value before the visibility is applied.
            set
            {
                SetValue(ShowCommentBtnProperty, value);

                if (ShowCommentBtn)
                {
                    btnAddComment.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddComment.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Defaults to false, which hides the comment button, and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty ShowCommentBtnProperty =
        DependencyProperty.Register("ShowCommentBtn", typeof(bool), typeof(TrainHistoryItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onValuePropertyChangedCallback));



        private void BtnAddComment_Click(object sender, RoutedEventArgs e)
        {
            var addWorkoutRecordComment = new RoomAddWorkoutRecordComment(currDataModel.Id);
            // Opens the comment panel for this record in the right-hand area with fixed top and
            // bottom margins.
            OpenRight(addWorkoutRecordComment,new Thickness(0,260,0,250));
        }

        private async void btnShareOnStrava_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled during the upload and is re-enabled in finally on every
            // exit, including the early returns and exceptions.
            btnShareOnStrava.IsEnabled = false;
            try
            {
                // The upload needs the local ranking row's Id, not the record Id, so a missing
                // ranking ends the upload with an error naming the record.
                var ranking = _workoutRecordRankingService.GetByWorkoutRecordId(currDataModel.Id);
                if (ranking == null)
                {
                    ShowErrMsg("本地未找到" + currDataModel.Id + "相关的记录");
                    return;
                }


                var res =await _workoutRecordService.UploadToStrava(ranking.Id);
                if (!res.result)
                {
                    ShowErrMsg(res.errMsg);
                    return;
                }

                ShowMsg(GetLang("Common.UpdateSuccessful"));
            }
            finally
            {
                btnShareOnStrava.IsEnabled = true;
            }
        }
    }
}
