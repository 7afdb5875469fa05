/*
 * Shows a room's notices and lets notices be posted and deleted through RoomNoticeService. Owner
 * is true only when the room's MemberId matches the signed-in user, and it switches the header
 * text. A new notice goes to the top of List only after the service reports success, and a deleted
 * one leaves List the same way. Nothing here fetches notices, so List starts empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.ViewModels
{
    public class RoomNoticesViewModel : BaseViewModel
    {
        private string _Title;
        private string _Content;
        /// <summary>
        /// Starts true but is set again in the constructor from the room's owner.
        /// </summary>
        private bool _Owner = true;
        private string _Header = "全部公告";
        private ObservableCollection<RoomNotice> _List = new ObservableCollection<RoomNotice>();
        public Room Room;
        private readonly RoomNoticeService _roomNoticeService;
        public string Title { get => _Title; set => SetProperty(ref _Title, value); }
        public string Content { get => _Content; set => SetProperty(ref _Content, value); }
        public bool Owner { get => _Owner; set => SetProperty(ref _Owner, value); }
        public string Header { get => _Header; set => SetProperty(ref _Header, value); }
        public ObservableCollection<RoomNotice> List
        {
            get => _List;
            set => SetProperty(ref _List, value);
        }
        public ICommand SaveCommand { get; private set; }
        public DelegateCommand<int?> DeleteCommand { get; private set; }

        public RoomNoticesViewModel(Room room)
        {
            _roomNoticeService = new RoomNoticeService();
            this.Room = room;
            // The room must not be null, as its MemberId is read at once.
            this.Owner = this.Room.MemberId == PubCommData.CurrentUser.Id;
            if (this.Owner)
            {
                this.Header = "发布公告";
            }
            SaveCommand = new DelegateCommand(async () =>
            {
                if (string.IsNullOrWhiteSpace(Title) || string.IsNullOrWhiteSpace(Content))
                {
                    ShowErrMsg("请输入内容");
                    return;
                }
                // This same object is passed to AddAndSync and then inserted into List.
                var info = new RoomNotice()
                {
                    Content = Content,
                    Title = Title,
                    RoomId = Room.Id,
                    Created = DateTime.Now,
                    MemberId = PubCommData.CurrentUser.Id,
                    MemberNickName = PubCommData.CurrentUser.Nickname,
                };
                var res = await _roomNoticeService.AddAndSync(info);
                if (!res.result)
                {
                    ShowErrMsg(res.errMsg);
                    return;
                }
                // The inputs are cleared only after a successful save, so a failed save keeps the
                // text for another try.
                Title = "";
                Content = "";
                List.Insert(0, info);
                ShowMsg("保存成功", "", true);
            });

            DeleteCommand = new DelegateCommand<int?>(async (id) =>
            {
                // ShowMsg returns a nullable answer; only an explicit true goes on, and null
                // counts as no.
                if (!ShowMsg("确定要删除吗？").GetValueOrDefault(false)) { return; }
                // A null id is sent as 0.
                var res = await _roomNoticeService.DeleteAndSync(id ?? 0);
                if (res.result)
                {
                    // Single needs exactly one notice in List with this id.
                    List.Remove(List.Single(l => l.Id == id));
                    ShowMsg("删除成功", "", true);
                }
                else
                {
                    ShowErrMsg(res.errMsg);
                }
            });
        }





    }
}
