/*
 * Backs a screen for creating and editing a training plan made of numbered weeks, each with seven
 * day slots that may hold a workout. OnNavigatedTo sets PlanId and IsRoom from the navigation
 * parameters and calls LoadData, which starts a blank one-week plan or fills the fields and List
 * from the stored plan, weeks and workouts. SaveCommand records the publish choice in IsPublish,
 * then Save copies the fields into _plan, validates, flattens List into week and workout rows and
 * sends them through AddOrUpdate; success stores the new PlanId and reloads. DelCommand and
 * PublicCommand act on _plan, so LoadData must have run.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity;

namespace Rhino.ZalriTra.ViewModels
{
    public class PlanEditViewModel : BaseViewModel, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// This keeps one instance alive in the region, so PlanId and _plan carry over between
        /// navigations. OnNavigatedTo always reloads, and sets PlanId from the plan passed (0 for
        /// none).
        /// </summary>
        public bool KeepAlive
        {
            get { return true; }
        }

        #region 变量定义
        /// <summary>
        /// 标题
        /// </summary>
        private string _Title = "";

        /// <summary>
        /// LoadData sets it to the create text for a new plan or to the stored name; editing Name
        /// does not change it until the next reload.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set
            {
                SetProperty(ref _Title, value);
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private string _StateStr = "";

        public string StateStr
        {
            get { return _StateStr; }
            set
            {
                SetProperty(ref _StateStr, value);
            }
        }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        private bool _CanEdit = true;

        /// <summary>
        /// Also gates SaveCommand through ObservesCanExecute; LoadData resets it to true and turns
        /// it off for Private and Complete plans.
        /// </summary>
        public bool CanEdit
        {
            get { return _CanEdit; }
            set
            {
                SetProperty(ref _CanEdit, value);
            }
        }


        private string _Name = "";

        public string Name
        {
            get { return _Name; }
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        /// <summary>
        /// 简称
        /// </summary>
        private string _ShortName = "";

        public string ShortName
        {
            get { return _ShortName; }
            set { SetProperty(ref _ShortName, value); }
        }

        /// <summary>
        /// 描述
        /// </summary>
        private string _Description = "";

        public string Description
        {
            get { return _Description; }
            set { SetProperty(ref _Description, value); }
        }

        /// <summary>
        /// 分类编号
        /// </summary>
        private int _CategoryId;

        public int CategoryId
        {
            get { return _CategoryId; }
            set { SetProperty(ref _CategoryId, value); }
        }

        /// <summary>
        /// 是否公开
        /// </summary>
        private bool _IsPublic;

        /// <summary>
        /// Copied into _plan by Save; PublicCommand sets it back to false when the user declines
        /// making the plan public.
        /// </summary>
        public bool IsPublic
        {
            get { return _IsPublic; }
            set { SetProperty(ref _IsPublic, value); }
        }

        /// <summary>
        /// 是否功率房训练
        /// </summary>
        private bool _IsRoom;

        /// <summary>
        /// Copied into _plan by Save together with IsPublic.
        /// </summary>
        public bool IsRoom
        {
            get { return _IsRoom; }
            set { SetProperty(ref _IsRoom, value); }
        }

        /// <summary>
        /// 周
        /// </summary>
        private ObservableCollection<WeekItem> _List = new ObservableCollection<WeekItem>();

        /// <summary>
        /// Holds the weeks in order, and every WeekItem's Week equals its position; AddWeekCommand
        /// and RemoveWeekCommand keep that, and Save writes rows using these indexes.
        /// </summary>
        public ObservableCollection<WeekItem> List
        {
            get { return _List; }
            set
            {
                SetProperty(ref _List, value);
            }
        }

        /// <summary>
        /// 分类
        /// </summary>
        private ObservableCollection<PlanService.PlanType> _Types = new ObservableCollection<PlanService.PlanType>();

        /// <summary>
        /// Filled once in the constructor, so the type names follow the display language in effect
        /// when the instance is built.
        /// </summary>
        public ObservableCollection<PlanService.PlanType> Types
        {
            get { return _Types; }
            set { SetProperty(ref _Types, value); }
        }

        /// <summary>
        /// 公开按钮
        /// </summary>
        private bool _CanPublic = true;

        public bool CanPublic
        {
            get { return _CanPublic; }
            set
            {
                SetProperty(ref _CanPublic, value);
            }
        }

        public ICommand PublicCommand { get; private set; }
        public ICommand AddWeekCommand { get; private set; }
        public ICommand RemoveWeekCommand { get; private set; }
        public ICommand SaveCommand { get; set; }
        public ICommand ReturnCommand { get; private set; }
        public ICommand DelCommand { get; private set; }
        #endregion

        private readonly PlanService _planService;
        private readonly PlanWeekService _planWeekService;
        private readonly PlanWorkoutService _planWorkoutService;

        private readonly WorkoutService _workoutService;

        public PlanEditViewModel(IContainerExtension container) : base(container)
        {
            _planService = new PlanService();
            _planWeekService = new PlanWeekService();
            _planWorkoutService = new PlanWorkoutService();
            _workoutService = new WorkoutService();

            Types.AddRange(_planService.GetTypes().Select(d =>
            {
                var type = new PlanService.PlanType() { Id = d.Id, Name = d.Name };
                // A type keeps its default Name unless the language is exactly "en", in which case
                // EnglishName replaces it.
                if (PubCommData.Language == "en")
                {
                    type.Name = d.EnglishName;
                }
                return type;
            }));

            AddWeekCommand = new DelegateCommand(() =>
            {
                // 52 weeks is the cap; the new week's index is List.Count, which is the next free
                // index because weeks stay numbered 0 to Count-1.
                if (List.Count >= 52)
                {
                    ShowErrMsg("最多只支持52周");
                    return;
                }
                List.Add(new WeekItem { Week = List.Count });
            });

            RemoveWeekCommand = new DelegateCommand<WeekItem>(item =>
            {
                List.Remove(item);
                // Renumbering keeps Week equal to position: removing index 1 from weeks 0,1,2
                // turns the old week 2 into week 1, and the Week setter refreshes its Name. Day
                // data keep their old Week value, but Save takes the week from the WeekItem.
                for (int i = 0; i < List.Count; i++)
                {
                    List[i].Week = i;
                }
            });

            SaveCommand = new DelegateCommand(async () =>
            {
                // Show returns a nullable bool; only true publishes, and any other answer,
                // including null, saves without publishing.
                var answer = MyMessageBox.Show(GetLang("Common.Tips"), GetLang("PlanEdit.ConfirmPublish"), GetLang("WorkoutEdit.SaveAndPublish") , false , GetLang("PlanEdit.SaveOnly"));
                if (answer == true)
                {
                    IsPublish = true;
                }
                else
                {
                    IsPublish = false;
                }
                // IsPublish must be set before Save runs, because Save reads it to decide on the
                // extra publish checks and the Complete state.
                var error = await Save();
                if (!string.IsNullOrWhiteSpace(error))
                {
                    ShowErrMsg(error);
                }
                else
                {
                    ShowMsg(GetLang("Common.SaveSuccessMsg"),"",true);
                    // Reloading re-reads the plan by the PlanId Save just stored, so a new plan
                    // switches to its saved form; after publishing, CanEdit turns false because
                    // the state is Complete.
                    LoadData();
                }
            }).ObservesCanExecute(() => CanEdit);
            ReturnCommand = new DelegateCommand(() =>
            {

                // Clears every view from the region this view was navigated in, using the context
                // saved by OnNavigatedTo, so it needs a prior navigation.
                NavigationContext.NavigationService.Region.RemoveAll();
            });
            DelCommand = new DelegateCommand(async () =>
            {
                var dr = ShowMsg(GetLang("Common.ConfirmDelete"), GetLang("Common.DeleteBtn"), false);
                // Comparing with true treats false and null alike as a refusal.
                if (dr != true)
                {
                    return;
                }
                // On failure the error message is shown and the view stays open; on success
                // ReturnCommand closes it.
                var jsonResult = await _planService.DeleteAndSync(_plan);
                if (!jsonResult.result)
                {
                    ShowErrMsg(jsonResult.errMsg);
                    return;
                }
                ReturnCommand.Execute(null);
            });
            PublicCommand = new DelegateCommand(async () =>
            {
                // A plan still in the Edited state, such as the new one LoadData creates, is not
                // made public here.
                if (_plan.State == PlanState.Edited)
                {
                    return;
                }
                
                if (ShowMsg(GetLang("PlanEdit.ConfirmPublic"), "", false).Value)
                {
                    // Every workout in the stored plan must be public; workout ids that GetById
                    // cannot find are skipped rather than blocking.
                    var list = _planWorkoutService.GetList(_plan.Id);
                    foreach (var item in list)
                    {
                        var workout = _workoutService.GetById(item.WorkoutId);
                        if (workout != null)
                        {
                            if (!workout.IsPublic)
                            {
                                ShowErrMsg(GetLang("PlanEdit.ErrMsg1"));
                                return;
                            }
                        }
                    }

                    // _plan is updated locally first, and PublicAsync then gets the same id and
                    // the Updated timestamp just written.
                    _plan.IsPublic = true;
                    _plan.Updated = DateTime.Now;
                    _planService.Update(_plan);

                    await _planService.PublicAsync(_plan.Id,_plan.Updated);
                }
                else
                {
                    // Declining resets only the view model's IsPublic; _plan is left unchanged.
                    IsPublic = false;
                }
            });
        }
        /// <summary>
        /// One row of the plan grid with its Week index, a display name derived from it, seven day
        /// slots and their summed duration. Week must be set before any day, because each day
        /// setter copies the current Week into the assigned data.
        /// </summary>
        public class WeekItem : BindableBase
        {
            private int _Week = -1;

            public int Week
            {
                get { return _Week; }
                set
                {
                    SetProperty(ref _Week, value);
                    // Name is 1-based: Week 0 shows as "1" in English, and otherwise as the 第…周
                    // form built by CommonHelper.
                    if (PubCommData.Language == "en")
                    {
                        Name = $"{Week + 1}";
                    }
                    else
                    {
                        Name = "第" + CommonHelper.GetChineseNumber(Week + 1) + "周";
                    }
                }
            }

            private string _Name = "";

            public string Name
            {
                get { return _Name; }
                set { SetProperty(ref _Name, value); }
            }

            public int Age { set; get; }

            public string Mail { get; set; }

            /// <summary>
            /// 周一
            /// </summary>
            private TrainingPlanData _Mon;

            public TrainingPlanData Mon
            {
                get { return _Mon; }
                set
                {
                    SetProperty(ref _Mon, value);
                    // Each day setter stamps the assigned data with this row's Week and a fixed
                    // DayOfWeek, 0 for Mon through 6 for Sun, which Save later writes as is;
                    // assigning null only recalculates the total.
                    if (value != null)
                    {
                        Mon.Week = Week;
                        Mon.DayOfWeek = 0;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 周二
            /// </summary>
            private TrainingPlanData _Tue;

            public TrainingPlanData Tue
            {
                get { return _Tue; }
                set
                {
                    SetProperty(ref _Tue, value);
                    if (value != null)
                    {
                        Tue.Week = Week;
                        Tue.DayOfWeek = 1;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 周三
            /// </summary>
            private TrainingPlanData _Wed;

            public TrainingPlanData Wed
            {
                get { return _Wed; }
                set
                {
                    SetProperty(ref _Wed, value);
                    if (value != null)
                    {
                        Wed.Week = Week;
                        Wed.DayOfWeek = 2;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 周四
            /// </summary>
            private TrainingPlanData _Thu;

            public TrainingPlanData Thu
            {
                get { return _Thu; }
                set
                {
                    SetProperty(ref _Thu, value);
                    if (value != null)
                    {
                        Thu.Week = Week;
                        Thu.DayOfWeek = 3;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 周五
            /// </summary>
            private TrainingPlanData _Fri;

            public TrainingPlanData Fri
            {
                get { return _Fri; }
                set
                {
                    SetProperty(ref _Fri, value);
                    if (value != null)
                    {
                        Fri.Week = Week;
                        Fri.DayOfWeek = 4;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 周六
            /// </summary>
            private TrainingPlanData _Sat;

            public TrainingPlanData Sat
            {
                get { return _Sat; }
                set
                {
                    SetProperty(ref _Sat, value);
                    if (value != null)
                    {
                        Sat.Week = Week;
                        Sat.DayOfWeek = 5;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 周日
            /// </summary>
            private TrainingPlanData _Sun;

            public TrainingPlanData Sun
            {
                get { return _Sun; }
                set
                {
                    SetProperty(ref _Sun, value);
                    if (value != null)
                    {
                        Sun.Week = Week;
                        Sun.DayOfWeek = 6;
                    }
                    CalculateTotalTime();
                }
            }

            /// <summary>
            /// 合计时长
            /// </summary>
            private string _TotalTime = "00:00:00";

            public string TotalTime
            {
                get { return _TotalTime; }
                set { SetProperty(ref _TotalTime, value); }
            }

            /// <summary>
            /// 计算时长
            /// </summary>
            private void CalculateTotalTime()
            {
                // The TotalTicks of the filled days are added into an int and later read as
                // seconds; empty days add nothing.
                var ticks = 0;
                if (Mon != null)
                {
                    ticks += Mon.TotalTicks;
                }
                if (Tue != null)
                {
                    ticks += Tue.TotalTicks;
                }
                if (Wed != null)
                {
                    ticks += Wed.TotalTicks;
                }
                if (Thu != null)
                {
                    ticks += Thu.TotalTicks;
                }
                if (Fri != null)
                {
                    ticks += Fri.TotalTicks;
                }
                if (Sat != null)
                {
                    ticks += Sat.TotalTicks;
                }
                if (Sun != null)
                {
                    ticks += Sun.TotalTicks;
                }
                var ts = TimeSpan.FromSeconds(ticks);
                // Hours come from TotalHours so they do not wrap at 24: 7400 seconds gives
                // 02:03:20, and 90000 seconds gives 25:00:00, with minutes and seconds taken from
                // the TimeSpan components.
                TotalTime = $"{(int)ts.TotalHours:00}:{ts:mm\\:ss}";
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void LoadData()
        {
            // List and CanEdit are reset first because the kept-alive instance is reused across
            // navigations.
            List.Clear();
            CanEdit = true;
            // PlanId 0 means a new plan: a fresh Edited, non-public Plan with one empty week 0,
            // built without any service call.
            if (PlanId == 0)
            {
                _plan = new Plan { IsPublic = false, State = PlanState.Edited };
                Title = GetLang("CustomPlan.Create");
                for (int i = 0; i < 1; i++)
                {
                    var item = new WeekItem { Week = 0 };

                    List.Add(item);
                }

                return;
            }
            // md and _plan are the same instance, so Save and the commands later change this
            // loaded object.
            var md = _plan = _planService.GetById(PlanId);
            Title = md.Name;
            Name = md.Name;
            ShortName = md.ShortName;
            Description = md.Description;
            CategoryId = md.CategoryId;
            IsRoom = md.IsRoom;
            IsPublic = md.IsPublic;

            // Private and Complete plans are read-only, which also disables SaveCommand; any other
            // state, such as Audit, stays editable.
            if (md.State == PlanState.Private || md.State == PlanState.Complete)
            {
                CanEdit = false;
            }

            // Only Private, Audit and Complete set StateStr; other states leave its previous text.
            switch (md.State)
            {
                case PlanState.Private:
                    StateStr = GetLang("PlanEdit.State1");
                    break;
                case PlanState.Audit:
                    StateStr = GetLang("PlanEdit.State2");
                    break;
                case PlanState.Complete:
                    StateStr = GetLang("PlanEdit.State3");
                    break;
                default: break;
            }
            var weeks = _planWeekService.GetList(md.Id);
            var list = _planWorkoutService.GetList(md.Id);
            // The number of stored weeks decides how many rows appear, and workouts are matched to
            // a row by Week equal to the loop index, so workouts whose Week lies outside 0 to
            // weeks.Count-1 are not shown.
            for (int i = 0; i < weeks.Count; i++)
            {
                var wlist = list.Where(w => w.Week == i);
                // Week is listed first in the initializer so each day setter copies the right
                // week; placed after the days, it would stamp them with the default -1.
                List.Add(new WeekItem
                {
                    Week = i,
                    Mon = Get(wlist, 0),
                    Tue = Get(wlist, 1),
                    Wed = Get(wlist, 2),
                    Thu = Get(wlist, 3),
                    Fri = Get(wlist, 4),
                    Sat = Get(wlist, 5),
                    Sun = Get(wlist, 6),
                });
            }
        }

        /// <summary>
        /// 根据星期获取训练计划
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dayOfWeek"></param>
        /// <returns></returns>
        private TrainingPlanData Get(IEnumerable<PlanWorkout> list, int dayOfWeek)
        {
            // SingleOrDefault returns null for an empty day and throws InvalidOperationException
            // if two rows share the same week and day; a found row is expanded into full training
            // data by its workout id.
            var item = list.SingleOrDefault(w => w.DayOfWeek == dayOfWeek);
            if (item != null)
            {
                return _workoutService.GetTrainingPlanDataDetail(item.WorkoutId);
            }
            return null;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        private async Task<string> Save()
        {
            // One timestamp is shared by the plan and every workout row this save writes.
            var time = DateTime.Now;
            // The fields are copied into _plan before validation, so a rejected save still leaves
            // _plan holding the new values.
            _plan.CategoryId = CategoryId;//锻炼目标
            _plan.Description = Description;
            _plan.Name = Name;
            _plan.ShortName = ShortName;
            _plan.Color = "";
            _plan.SortOrder = 100;
            _plan.Updated = time;
            _plan.ParentId = 0;
            _plan.MemberId = PubCommData.CurrentUser.Id;
            _plan.MemberName = PubCommData.CurrentUser.Nickname;
            _plan.IsPublic = IsPublic;
            _plan.IsRoom = IsRoom;
            // Checks run in the order Name, ShortName, Description, and only the first failure's
            // message is returned; a category is required only when publishing.
            if (string.IsNullOrWhiteSpace(_plan.Name))
            {
                return GetLang("WorkoutEdit.PInputName");
            }
            if (string.IsNullOrWhiteSpace(_plan.ShortName))
            {
                return GetLang("PlanEdit.PInputShortName");
            }
            if (string.IsNullOrWhiteSpace(_plan.Description))
            {
                return GetLang("PlanEdit.PInputDesc");
            }
            if (IsPublish)
            {
                if (_plan.CategoryId <= 0)
                {
                    return "请选择分类";
                }
            }

            // Each filled day becomes one PlanWorkout: week 1 with Mon and Fri set yields rows
            // (Week 1, DayOfWeek 0) and (Week 1, DayOfWeek 4), with the week from the WeekItem and
            // the day from the data.
            var workoutlist = new List<PlanWorkout>();
            foreach (var item in List)
            {
                if (item.Mon != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Mon.id,
                        Week = item.Week,
                        DayOfWeek = item.Mon.DayOfWeek,
                        Updated = time
                    });
                }
                if (item.Tue != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Tue.id,
                        Week = item.Week,
                        DayOfWeek = item.Tue.DayOfWeek,
                        Updated = time
                    });
                }
                if (item.Wed != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Wed.id,
                        Week = item.Week,
                        DayOfWeek = item.Wed.DayOfWeek,
                        Updated = time
                    });
                }
                if (item.Thu != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Thu.id,
                        Week = item.Week,
                        DayOfWeek = item.Thu.DayOfWeek,
                        Updated = time
                    });
                }
                if (item.Fri != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Fri.id,
                        Week = item.Week,
                        DayOfWeek = item.Fri.DayOfWeek,
                        Updated = time
                    });
                }
                if (item.Sat != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Sat.id,
                        Week = item.Week,
                        DayOfWeek = item.Sat.DayOfWeek,
                        Updated = time
                    });
                }
                if (item.Sun != null)
                {
                    workoutlist.Add(new PlanWorkout
                    {
                        WorkoutId = item.Sun.id,
                        Week = item.Week,
                        DayOfWeek = item.Sun.DayOfWeek,
                        Updated = time
                    });
                }
            }
            if (IsPublish)
            {
                if (!workoutlist.Any())
                {
                    return GetLang("PlanEdit.PInputWorkoutInfo");
                }
                // Publishing needs a workout in the first row as well; List is non-empty at
                // List.First() because every workout row came from some row.
                if (!workoutlist.Any(p => p.Week == List.First().Week))
                {
                    return GetLang("PlanEdit.PInputWorkoutInfo");
                }
                foreach (var item in workoutlist)
                {
                    // Workouts that GetById cannot find are skipped, and any found non-public one
                    // stops the save with its message.
                    var workout = _workoutService.GetById(item.WorkoutId);
                    if (workout != null)
                    {
                        if (!workout.IsPublic)
                        {
                            return GetLang("PlanEdit.ErrMsg1");
                        }
                    }
                }

                // Trailing rows without workouts are removed from List itself, scanning from the
                // end and stopping at the first row that has one: with weeks 0–4 and workouts in
                // weeks 0 and 2, weeks 4 and 3 go and the empty week 1 stays. This happens before
                // AddOrUpdate, so the removal stands even if that call fails.
                var tList = List.ToList();
                tList.Reverse();
                foreach (var item in tList)
                {
                    if (workoutlist.Any(p => p.Week == item.Week))
                    {
                        break;
                    }
                    List.Remove(item);
                }
                if (!List.Any())
                {
                    return GetLang("PlanEdit.PInputContent");
                }
                // Complete makes the following LoadData treat the plan as read-only.
                _plan.State = PlanState.Complete;
            }
            var weeklist = new List<PlanWeek>();
            foreach (var item in List)
            {
                var name = item.Name;
                // Stored week names always take the 第…周 form: in English the display Name is only
                // a digit, so the name is rebuilt here, and SortOrder carries the week index.
                if (PubCommData.Language == "en")
                {
                    name = "第" + CommonHelper.GetChineseNumber(item.Week + 1) + "周";
                }
                weeklist.Add(new PlanWeek
                {
                    Name = name,
                    Description = "",
                    Tips = "",
                    SortOrder = item.Week
                });
            }

            // Plan, weeks and workouts go in one call; on success data is converted to the plan id
            // and kept in PlanId so the following LoadData reads the saved plan, and on failure
            // errMsg becomes the error shown.
            var jsonResult = await _planService.AddOrUpdate(_plan, weeklist, workoutlist);

            if (jsonResult.result)
            {
                PlanId = Convert.ToInt32(jsonResult.data);
                return "";
            }
            return jsonResult.errMsg;
        }

        #region 导航
        /// <summary>
        /// 0 marks a new, unsaved plan; OnNavigatedTo sets it, and Save replaces it with the id
        /// returned after a successful save.
        /// </summary>
        private int PlanId;

        /// <summary>
        /// The entity Save fills and DelCommand and PublicCommand act on; LoadData replaces it on
        /// every load, with a fresh object when PlanId is 0.
        /// </summary>
        private Plan _plan;
        /// <summary>
        /// 发布
        /// </summary>
        private bool IsPublish;

        /// <summary>
        /// Kept from the latest OnNavigatedTo so ReturnCommand can reach its region.
        /// </summary>
        NavigationContext NavigationContext;
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationContext = navigationContext;
            var plan = navigationContext.Parameters["plan"];
            // Both parameters are read by name; origin is turned into text with ToString directly,
            // so a navigation to this view needs an origin entry.
            var origin = navigationContext.Parameters["origin"].ToString();

            // With no plan passed (the add button), PlanId is 0 and a new plan opens, although
            // the instance is kept alive.
            PlanId = (plan as Plan)?.Id ?? 0;
            // For a stored plan, LoadData overwrites IsRoom from the plan, so origin decides it
            // only for a new one.
            IsRoom = origin == "功率房计划";
            LoadData();
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view instead
        /// of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }
        #endregion
    }
}
