/*
 * Pages through training plans 20 at a time, narrowed by a search word, one of four sort options
 * and a filter panel. Changing any of the three sets pageIndex to -1 and calls Load, which then
 * clears List and fetches page 0. Later Load calls append the next page. Load reads pageIndex,
 * sort, sortRule, SearchWord and the filter selections, and writes the total count to both this
 * view model and the filter panel.
 */
using Prism.Commands;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rhino.ZalriTra.ViewModels
{
    public class AllWorkoutsViewModel : BaseViewModel
    {
        public SortModel HotSort { get => _HotSort; set => SetProperty(ref _HotSort, value); }
        public SortModel TimeSort { get => _TimeSort; set => SetProperty(ref _TimeSort, value); }
        public SortModel TSSSort { get => _TSSSort; set => SetProperty(ref _TSSSort, value); }
        public SortModel UpdateSort { get => _UpdateSort; set => SetProperty(ref _UpdateSort, value); }
        private SortModel _HotSort;
        private SortModel _TimeSort;
        private SortModel _TSSSort;
        private SortModel _UpdateSort;

        public System.Windows.Input.ICommand SortCommand { get; private set; }

        #region ---声明---   

        public string SearchWord
        {
            get => _SearchWord;
            set
            {
                // Assigning the same text again returns early, so it does not clear and refetch
                // the list.
                if (_SearchWord == value)
                {
                    return;
                }
                SetProperty(ref _SearchWord, value);
                // Load increments before fetching, so -1 becomes page 0, which clears List.
                pageIndex = -1;
                Load();
            }
        }
        private string _SearchWord = "";

        public ObservableCollection<TrainingPlanData> List
        {
            get => _List;
            set => SetProperty(ref _List, value);
        }
        public ObservableCollection<TrainingPlanData> _List = new ObservableCollection<TrainingPlanData>();

        public int WorkoutCount { get => _WorkoutCount; set => SetProperty(ref _WorkoutCount, value); }
        private int _WorkoutCount;

        public FilterViewModel FilterViewModel
        {
            get;
        }
        #endregion

        #region ---字段---
        private readonly WorkoutService _workoutService;
        private readonly WorkoutRecordService _workoutRecordService;
        /// <summary>
        /// -1 means no page has been fetched yet.
        /// </summary>
        int pageIndex = -1;
        /// <summary>
        /// These defaults match the Value of HotSort and its Asc of false, so the first load sorts
        /// the same way the selected option shows.
        /// </summary>
        string sort = "热门";
        string sortRule = "desc";
        #endregion
        #region ---构造函数---   
        public AllWorkoutsViewModel()
        {
            _workoutService = Container.Resolve<WorkoutService>();
            _workoutRecordService = new WorkoutRecordService();
            // Only this option starts Selected. The others keep SortModel's default Asc of true.
            HotSort = new SortModel()
            {
                Name = GetLang("AllWorkouts.Sort.Hot"),
                Selected = true,
                Asc = false,//false是降序，true是升序
                Value = "热门"
            };
            TimeSort = new SortModel()
            {
                Name = GetLang("AllWorkouts.Sort.Time"),
                Value = "时长"
            };
            TSSSort = new SortModel()
            {
                Name = GetLang("AllWorkouts.Sort.TSS"),
                Value = "TSS"
            };
            UpdateSort = new SortModel()
            {
                Name = GetLang("AllWorkouts.Sort.New"),
                Value = "新课优先"
            };
            // The filter panel calls this back whenever its selections change, restarting paging
            // from the first page.
            FilterViewModel = new FilterViewModel(() =>
            {
                Console.WriteLine("change" + string.Join(",", FilterViewModel.SelectedTimes));
                pageIndex = -1;
                Load();
            });
            // Fetches page 0 during construction.
            LoadCount();
            // Clicking the option that is already selected flips its direction. Clicking another
            // clears every Selected flag and selects the clicked option, which keeps its own Asc.
            // For example, TimeSort clicked first sends "asc", and clicked again sends "desc".
            SortCommand = new DelegateCommand<SortModel>((SortModel sortModel) =>
            {
                if (sortModel.Selected)
                {
                    sortModel.Asc = !sortModel.Asc;
                }
                else
                {
                    HotSort.Selected = TimeSort.Selected = TSSSort.Selected = UpdateSort.Selected = false;
                    sortModel.Selected = true;
                }
                pageIndex = -1;
                sort = sortModel.Value;
                sortRule = sortModel.Asc ? "asc" : "desc";
                Load();
            });
        }

        #endregion
        #region ---内部方法---
        private void LoadCount()
        {
            Load();
        }
        bool isLoading = false;
        /// <summary>
        /// Loads the next page of 20 and appends it. Setting pageIndex to -1 first makes this call
        /// fetch page 0 and clear the list, which starts a fresh query. The isLoading flag makes any call
        /// that arrives while a load is still running return without doing anything.
        /// </summary>
        public void Load()
        {
            if (isLoading)
                return;
            isLoading = true;
            try
            {
                // Incrementing first is what turns the -1 reset into page 0.
                pageIndex++;
                int pageSize = 20;
                // Only page 0 clears the list, so every later page is appended after the rows
                // already shown.
                if (pageIndex == 0)
                    List.Clear();
                // The favourite and created flags are passed as null, while the recommend and
                // video flags come from the filter panel.
                var list = _workoutService.GetAllTrainingPlanDataAndGZ(
                    PubCommData.CurrentUser,
                    pageIndex,
                    pageSize,
                    SearchWord,
                    sort,
                    sortRule,
                    FilterViewModel.SelectedTimes.ToArray(),
                    FilterViewModel.SelectedTargets.ToArray(),
                    FilterViewModel.SelectedTSS.ToArray(),
                   FilterViewModel.SelectedIFs.ToArray(),
                FilterViewModel.SelectedIntervals.ToArray(), isFavorite: null,
                    isRecommend: FilterViewModel.IsRecommend,
                    hasVideo: FilterViewModel.HasVideo,
                        isCreated: null

                    );

                // TotalCount is the size of the whole result, not of this page. Both counts
                // therefore show the full match count while the list holds only the pages loaded
                // so far.
                WorkoutCount = FilterViewModel.WorkoutCount = list.TotalCount;
                foreach (var workout in list)
                {
                    // Rows with a blank MemberName get a fixed name before they are shown.
                    if (string.IsNullOrWhiteSpace(workout.MemberName))
                        workout.MemberName = "功率房";
                    List.Add(workout);
                }
            }
            finally
            {
                // Runs even when the service throws. Without it, isLoading would stay true and
                // every later Load would return at once.
                isLoading = false;
            }
        }

        #endregion

        /// <summary>
        /// A sort option that can be bound in the view. Value is the key passed to the service, and
        /// Asc chooses the direction once the option is selected.
        /// </summary>
        public class SortModel : Prism.Mvvm.BindableBase
        {
            /// <summary>
            /// Each of these setters also raises a change for DisplayName, because DisplayName is
            /// built from Name, Selected and Asc and has no setter of its own.
            /// </summary>
            public string Name { get => _Name; set { SetProperty(ref _Name, value); RaisePropertyChanged(nameof(DisplayName)); } }
            public bool Selected { get => _Selected; set { SetProperty(ref _Selected, value); RaisePropertyChanged(nameof(DisplayName)); } }
            public bool Asc { get => _Asc; set { SetProperty(ref _Asc, value); RaisePropertyChanged(nameof(DisplayName)); } }
            /// <summary>
            /// 给用户实际看到并点击的文本
            /// </summary>
            public string DisplayName
            {
                get
                {
                    if (Selected)
                    {
                        // A selected option with Asc false shows its name followed by a space and
                        // "↓". Unselected options show no arrow.
                        return Name + " " + (Asc ? "↑" : "↓");
                    }
                    return Name;
                }
            }
            private string _Name = "";
            public string Value { get; set; }
            private bool _Selected;
            /// <summary>
            /// Defaults to ascending, so the first click on an unselected option sorts ascending.
            /// </summary>
            private bool _Asc = true;
        }
        /// <summary>
        /// The same bindable pattern as SortModel but without a direction. DisplayName is always
        /// just Name.
        /// </summary>
        public class TabModel : Prism.Mvvm.BindableBase
        {
            public string Name { get => _Name; set { SetProperty(ref _Name, value); RaisePropertyChanged(nameof(DisplayName)); } }
            public bool Selected { get => _Selected; set { SetProperty(ref _Selected, value); RaisePropertyChanged(nameof(DisplayName)); } }
            /// <summary>
            /// 给用户实际看到并点击的文本
            /// </summary>
            public string DisplayName
            {
                get
                {
                    return Name;
                }
            }
            private string _Name = "";
            public string Value { get; set; }
            private bool _Selected;
        }

    }
}
