/*
 * Loads and shows one room: its details, logo, workouts, plans, members, notices, workout records
 * and images, plus the current user's join state. The constructor starts LoadDetail. LoadDetail
 * fetches the remote detail, assigns Model, whose setter copies fields into bound properties and
 * downloads the logo, and then refills every collection. Collection-change handlers keep Num and
 * LastNotice in step with RoomMembers and Notices. Join and leave go through RoomMemberService,
 * and leaving also stops the user's active plan record for this room and reloads. RoomUpdateEvent
 * for this room triggers a reload, DeleteWorkoutRecordEvent removes a record, and LoadWorkout
 * appends further pages of workout records.
 */
using Prism.Commands;
using Prism.Mvvm;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rhino.ZalriTra.ViewModels
{
    public class RoomDetailViewModel : BaseViewModel
    {
        private string _Name = "";
        private Room _Model;
        /// <summary>
        /// The setter assigns the field directly, so Model itself raises no change notification and
        /// only the copied properties do. The logo bytes are downloaded on the calling thread. Any
        /// failure is swallowed and leaves Logo as it was.
        /// </summary>
        public Room Model
        {
            get { return _Model; }
            set
            {
                _Model = value;

                Name = _Model.Name;
                if (!string.IsNullOrWhiteSpace(_Model.LogoUrl))
                {
                    try
                    {
                        byte[] buffer;
                        using (var client = new WebClient()) buffer = client.DownloadData(_Model.LogoUrl);
                        BitmapImage logo = new BitmapImage();
                        logo.BeginInit();
                        logo.StreamSource = new MemoryStream(buffer);
                        logo.EndInit();
                        Logo = logo;
                    }
                    catch (Exception)
                    {
                    }
                }
                MemberNickName = _Model.MemberNickName;
                MemberHeadImg = _Model.MemberHeadImg;
                // Province and City are joined by one space. For example, Province "A" and City
                // "B" give "A B".
                Area = _Model.Province + " " + _Model.City;
                Description = _Model.Description;
                // Num shows the members currently displayed against the room's capacity, for
                // example 3 shown of 10 gives "3/10". LoadDetail sets Model before refilling
                // RoomMembers, so this first value uses the old list and
                // RoomMembers_CollectionChanged corrects it afterwards.
                Num = $"{RoomMembers.Count}/{_Model.Num}";
            }
        }
        private int _Id;
        public int Id { get { return _Id; } set { SetProperty(ref _Id, value); } }
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }
        private String _Description = "";
        public String Description
        {
            get { return _Description; }
            set { SetProperty(ref _Description, value); }
        }
        private String _Num = "";
        public String Num { get { return _Num; } set { SetProperty(ref _Num, value); } }
        private ImageSource _Logo;
        public ImageSource Logo { get { return _Logo; } set { SetProperty(ref _Logo, value); } }
        private String _Area = "";
        public String Area { get { return _Area; } set { SetProperty(ref _Area, value); } }
        private String _MemberNickName = "";
        public String MemberNickName { get { return _MemberNickName; } set { SetProperty(ref _MemberNickName, value); } }
        private String _MemberHeadImg = "";
        public String MemberHeadImg { get { return _MemberHeadImg; } set { SetProperty(ref _MemberHeadImg, value); } }
        private RoomNotice _LastNotice;
        public RoomNotice LastNotice { get { return _LastNotice; } set { SetProperty(ref _LastNotice, value); } }
        private ObservableCollection<RoomNotice> _Notices = new ObservableCollection<RoomNotice>();
        public ObservableCollection<RoomNotice> Notices { get { return _Notices; } set { SetProperty(ref _Notices, value); } }
        private ObservableCollection<RoomMember> _RoomMembers = new ObservableCollection<RoomMember>();
        public ObservableCollection<RoomMember> RoomMembers { get { return _RoomMembers; } set { SetProperty(ref _RoomMembers, value); } }
        private ObservableCollection<Plan> _Plans = new ObservableCollection<Plan>();
        public ObservableCollection<Plan> Plans
        {
            get { return _Plans; }
            set { SetProperty(ref _Plans, value); }
        }
        private ObservableCollection<RoomShowImgViewModel> _Imgs = new ObservableCollection<RoomShowImgViewModel>();
        public ObservableCollection<RoomShowImgViewModel> Imgs
        {
            get { return _Imgs; }
            set { SetProperty(ref _Imgs, value); }
        }
        private bool _HasJoined;
        public bool HasJoined { get { return _HasJoined; } set { SetProperty(ref _HasJoined, value); } }
        private bool _Owner;
        public bool Owner { get { return _Owner; } set { SetProperty(ref _Owner, value); } }
        private bool _ShowJoinBtn;
        public bool ShowJoinBtn { get { return _ShowJoinBtn; } set { SetProperty(ref _ShowJoinBtn, value); } }
        private bool _CanJoin;
        public bool CanJoin { get { return _CanJoin; } set { SetProperty(ref _CanJoin, value); } }
        private ObservableCollection<TrainingPlanData> _Workouts = new ObservableCollection<TrainingPlanData>();
        public ObservableCollection<TrainingPlanData> Workouts
        {
            get { return _Workouts; }
            set { SetProperty(ref _Workouts, value); }
        }
        private ObservableCollection<RoomWorkoutRecordItem> _WorkoutRecords = new ObservableCollection<RoomWorkoutRecordItem>();
        public ObservableCollection<RoomWorkoutRecordItem> WorkoutRecords
        {
            get { return _WorkoutRecords; }
            set { SetProperty(ref _WorkoutRecords, value); }
        }

        public ICommand JoinCommand { get; private set; }
        public ICommand LeaveCommand { get; private set; }

        private readonly RoomService _roomService;
        private readonly RoomMemberService _roomMemberService;
        private readonly RoomNoticeService _roomNoticeService;
        private readonly PlanService _planService;
        private readonly PlanRecordService _planRecordService;
        private readonly WorkoutService _workoutService;
        private readonly WorkoutRecordService _workoutRecordService;
        /// <summary>
        /// This holds the most recently fetched detail. SearchMember reads Users from it, so it
        /// must be set first.
        /// </summary>
        private RoomDetailModel roomDetailModel;
        public RoomDetailViewModel(int roomId)
        {
            _roomService = new RoomService();
            _roomMemberService = new RoomMemberService();
            _roomNoticeService = new RoomNoticeService();
            _planService = new PlanService();
            _planRecordService = new PlanRecordService();
            _workoutService = new WorkoutService();
            _workoutRecordService = new WorkoutRecordService();
            Id = roomId;

            LoadDetail(roomId);


            // ObservesCanExecute ties the button's enabled state to CanJoin. Setting CanJoin false
            // after a successful join disables the button while the request awaits the owner's
            // review.
            JoinCommand = new DelegateCommand(async () =>
            {
                var rt = await _roomMemberService.Join(Model.Id);
                if (!rt.result)
                {
                    ShowErrMsg(rt.errMsg);
                    return;
                }

                HasJoined = false;
                CanJoin = false;
                ShowMsg("加入成功，请等待房主审核", "", true);
            }).ObservesCanExecute(() => CanJoin);



            LeaveCommand = new DelegateCommand(async () =>
            {
                // ShowMsg called with false returns the user's confirmation, and any answer other
                // than true cancels the leave.
                if (ShowMsg("确定要离开吗？", "", false) == false)
                {
                    return;
                }

                var member = RoomMembers.SingleOrDefault(r => r.MemberId == PubCommData.CurrentUser.Id);
                var rt = await _roomMemberService.Leave(Id);
                if (!rt.result)
                {
                    ShowErrMsg(rt.errMsg);
                    return;
                }


                // After a successful leave, an active plan record of the current user that belongs
                // to this room is stopped with StopPlanNotSync.
                var activePlanRecord = _planRecordService.GetActiveByMemberId(PubCommData.CurrentUser.Id);
                if (activePlanRecord != null && activePlanRecord.RoomId == Id)
                {
                    _planRecordService.StopPlanNotSync(activePlanRecord);
                }


                // Reloading refreshes membership, the member list and the join-button flags.
                LoadDetail(roomId);
            });


            // The handlers are attached to these collection instances. LoadDetail only clears and
            // refills them, so the handlers stay in effect, but replacing a collection through its
            // setter would detach them.
            Notices.CollectionChanged += Notices_CollectionChanged;
            RoomMembers.CollectionChanged += RoomMembers_CollectionChanged;
            // Updates for other rooms are ignored, and the reload runs on the UI thread.
            EventAggregator.GetEvent<RoomUpdateEvent>().Subscribe(_id =>
            {
                if (_id != roomId) return;
                LoadDetail(roomId);
            }, Prism.Events.ThreadOption.UIThread);
            EventAggregator.GetEvent<DeleteWorkoutRecordEvent>().Subscribe(id =>
            {
                // Records are matched by Record.Id. SingleOrDefault throws if two items share the
                // id.
                var rm = WorkoutRecords.SingleOrDefault(w => w.Record.Id == id);
                if (rm != null) WorkoutRecords.Remove(rm);
            }, Prism.Events.ThreadOption.UIThread);
        }

        private void RoomMembers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Num is recomputed after every change to RoomMembers, including the Clear in
            // LoadDetail and SearchMember.
            Num = $"{RoomMembers.Count}/{Model.Num}";
        }

        private void Notices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // LastNotice is the notice with the highest Id, or null when Notices is empty.
            LastNotice = Notices.OrderByDescending(n => n.Id).FirstOrDefault();
        }

        /// <summary>
        /// This is the full user list from the last detail. LoadWorkout also uses it to find the
        /// author of each record.
        /// </summary>
        List<RoomMember> members;
        /// <summary>
        /// On a failed request or missing data, this shows the error and returns before anything on
        /// screen changes.
        /// </summary>
        private async void LoadDetail(int id)
        {
            var rt = await _roomService.GetRemoteDetail(id);
            if (!rt.result || rt.data == null)
            {
                ShowErrMsg(rt.errMsg);
                return;
            }

            roomDetailModel = rt.data;
            Model = roomDetailModel.Room;

            Workouts.Clear();
            // Each workout is tagged with source "room" and this room's id before it is shown.
            var list = _workoutService.GetIsRoomList(Model.MemberId, PubCommData.CurrentUser);
            foreach (var item in list)
            {
                item.Source = "room";
                item.SourceId = Model.Id;
            }
            Workouts.AddRange(list);

            Plans.Clear();
            Plans.AddRange(_planService.GetIsRoomList(Model.MemberId));

            members = roomDetailModel.Users;
            Owner = Model.MemberId == PubCommData.CurrentUser.Id;
            RoomMembers.Clear();
            // The owner sees every user whose State is not 3, and everyone else sees only users
            // with State 1.
            if (Owner)
            {
                RoomMembers.AddRange(members.Where(m => m.State != 3));
            }
            else
            {
                RoomMembers.AddRange(members.Where(m => m.State == 1));
            }

            Notices.Clear();
            Notices.AddRange(rt.data.Notices);

            WorkoutRecords.Clear();
            // Single throws if a record's member is missing from Users or appears more than once.
            foreach (var item in rt.data.WorkoutRecords)
            {
                WorkoutRecords.Add(new RoomWorkoutRecordItem
                {
                    Record = item,
                    Member = members.Single(m => m.MemberId == item.MemberId)
                });
            }

            // The owner branch leaves the join flags untouched. For other users, no membership
            // means they can join, State 0 shows a disabled join button, State 1 marks them as
            // joined, and State 2 or 3 lets them join again. Flags that a branch does not set keep
            // their values from an earlier load.
            if (!Owner)
            {
                var member = members.SingleOrDefault(r => r.MemberId == PubCommData.CurrentUser.Id);
                if (member == null)
                {
                    ShowJoinBtn = true;
                    HasJoined = false;
                    CanJoin = true;
                }
                else
                {
                    if (member.State == 0)
                    {
                        ShowJoinBtn = true;
                        HasJoined = false;
                        CanJoin = false;
                    }
                    else if (member.State == 1)
                    {
                        HasJoined = true;
                    }
                    else if (member.State == 2 || member.State == 3)
                    {
                        ShowJoinBtn = true;
                        HasJoined = false;
                        CanJoin = true;
                    }
                }
            }

            Imgs.Clear();
            foreach (var item in roomDetailModel.Imgs)
            {
                // The owner gets every image slot, including those with an empty Url. Other users
                // get only slots that have a Url.
                if (Owner || !string.IsNullOrWhiteSpace(item.Url))
                {
                    Imgs.Add(new RoomShowImgViewModel(id, Owner, item.Index, item.Url));
                }
            }
        }

        /// <summary>
        /// This filters Users by a case-insensitive nickname substring, so "ann" matches "Anna",
        /// and an empty string matches everyone. Unlike LoadDetail, the owner here also sees users
        /// with State 3, and other users see only State 1 matches.
        /// </summary>
        public void SearchMember(String str)
        {
            RoomMembers.Clear();
            var list = roomDetailModel.Users.Where(m => m.MemberNickName.ToLower().Contains(str.ToLower()));
            if (Owner)
            {
                RoomMembers.AddRange(list);
            }
            else
            {
                RoomMembers.AddRange(list.Where(m => m.State == 1));
            }
        }




        /// <summary>
        /// The index starts at 0 and is never reset by LoadDetail, so the first LoadWorkout call
        /// requests page 1 and each later call requests the next page.
        /// </summary>
        private int workoutRecordPageIndex;
        private bool isLoading;
        public async void LoadWorkout()
        {
            // The await yields control, so this flag keeps a second call from starting an
            // overlapping request.
            if (isLoading) return;
            isLoading = true;

            workoutRecordPageIndex++;


            var ret = await _roomService.GetRemoteWorkoutRecords(Id, workoutRecordPageIndex);
            // When the request fails, nothing is added.
            if (ret.result)
            {
                foreach (var item in ret.data)
                {
                    WorkoutRecords.Add(new RoomWorkoutRecordItem
                    {
                        Record = item,
                        Member = members.Single(m => m.MemberId == item.MemberId)
                    });
                }
            }

            // The flag is cleared only after the await completes.
            isLoading = false;
        }

    }
}
