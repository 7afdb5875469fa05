/*
 * Lets the user write or edit the room comment on one workout record. The record is fetched by id
 * when the view is built and its current comment pre-fills the text box. On save the comment, time
 * and the current user's avatar are written into the same record object and sent to the service,
 * and after a successful save the updated record is published for other views.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// RoomAddWorkoutRecordComment.xaml 的交互逻辑
    /// </summary>
    public partial class RoomAddWorkoutRecordComment : View
    {
        private WorkoutRecord workoutRecord;
        private readonly WorkoutRecordService _workoutRecordService;


        public RoomAddWorkoutRecordComment(string id)
        {
            this.InitializeComponent();
            _workoutRecordService = new WorkoutRecordService();
            // Fetched synchronously in the constructor, so the view waits for the service before
            // it is shown.
            this.workoutRecord = _workoutRecordService.GetById(id);
            this.txtContent.Text = this.workoutRecord.RoomComment;
        }


        private void BdNo_Click(object sender, RoutedEventArgs e)
        {
            CloseRight(false);
        }

        private async void BtnName_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only input is rejected with a message and nothing is sent.
            if (string.IsNullOrWhiteSpace(txtContent.Text.Trim()))
            {
                ShowErrMsg("请输入内容");
                return;
            }
            workoutRecord.RoomComment = txtContent.Text.Trim();
            workoutRecord.RoomCommentTime = DateTime.Now;
            // The avatar is taken from the signed-in user at save time, not from the record.
            workoutRecord.RoomCommentHeadImg = PubCommData.CurrentUser.WxHeadImg;
            var json = await _workoutRecordService.AddComment(this.workoutRecord);
            if (!json.result)
            {
                ShowErrMsg(json.errMsg);
                return;
            }
            CloseRight(false);
            // The same record object that was saved is published, so subscribers get the new
            // comment, time and avatar.
            EventAggregator.GetEvent<UpdateWorkoutRecordEvent>().Publish(this.workoutRecord);

        }
    }
}
