/*
 * Pages through the user's workouts with search, sort, tab and filter options. Each change of
 * search word, sort, tab or filter sets pageIndex to -1 and calls Load. Load moves to the next
 * page, clears the list when that page is 0 and appends the rows from
 * WorkoutService.GetAllTrainingPlanDataAndGZ. The sort and tab models come from
 * AllWorkoutsViewModel, and their Value strings are what the service receives. A call to Load
 * without a reset fetches the following page of 20.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Rhino.ZalriTra.ViewModels
{
    public class FavoriteWorkoutsViewModel : BaseViewModel
    {
        private string _SearchWord = "";
        public string SearchWord
        {
            get { return _SearchWord; }
            set
            {
                // Setting the same text again does not restart paging or reload.
                if (_SearchWord == value)
                {
                    return;
                }

                SetProperty(ref _SearchWord, value);

                Console.WriteLine(value);
                // The reset to -1 makes Load's increment request page 0 and clear the list first.
                pageIndex = -1;
                Load();
            }
        }

        /// <summary>
        /// SortCommand keeps exactly one of these three selected; each keeps its own Asc direction.
        /// </summary>
        private AllWorkoutsViewModel.SortModel _HotSort;
        public AllWorkoutsViewModel.SortModel HotSort
        {
            get { return _HotSort; }
            set { SetProperty(ref _HotSort, value); }
        }
        private AllWorkoutsViewModel.SortModel _TimeSort;
        public AllWorkoutsViewModel.SortModel TimeSort
        {
            get { return _TimeSort; }
            set { SetProperty(ref _TimeSort, value); }
        }
        private AllWorkoutsViewModel.SortModel _UpdateSort;
        public AllWorkoutsViewModel.SortModel UpdateSort
        {
            get { return _UpdateSort; }
            set { SetProperty(ref _UpdateSort, value); }
        }

        public ICommand SortCommand { get; private set; }

        public ICommand TypeCommand { get; private set; }

        public ObservableCollection<TrainingPlanData> _List = new ObservableCollection<TrainingPlanData>();
        public ObservableCollection<TrainingPlanData> List
        {
            get { return _List; }
            set
            {
                SetProperty(ref _List, value);
            }
        }

        private int _WorkoutCount;
        public int WorkoutCount
        {
            get { return _WorkoutCount; }
            set { SetProperty(ref _WorkoutCount, value); }
        }

        public FilterViewModel FilterViewModel { get; }

        private readonly WorkoutService _workoutService;
        private readonly WorkoutRecordService _workoutRecordService;

        /// <summary>
        /// TypeCommand selects the clicked tab and clears the other. Load passes true for a
        /// selected tab and null otherwise, so with neither selected both flags are null.
        /// </summary>
        private AllWorkoutsViewModel.TabModel _MyFavorite;
        public AllWorkoutsViewModel.TabModel MyFavorite
        {
            get { return _MyFavorite; }
            set { SetProperty(ref _MyFavorite, value); }
        }
        private AllWorkoutsViewModel.TabModel _MyCreation;

        public AllWorkoutsViewModel.TabModel MyCreation
        {
            get { return _MyCreation; }
            set { SetProperty(ref _MyCreation, value); }
        }

        public FavoriteWorkoutsViewModel()
        {
            _workoutService = Container.Resolve<WorkoutService>();
            _workoutRecordService = new WorkoutRecordService();
            // Hot starts selected and descending, which matches the initial values of sort and
            // sortRule.
            HotSort = new AllWorkoutsViewModel.SortModel { Name = GetLang("AllWorkouts.Sort.Hot"), Selected = true, Asc = false, Value = "热门" };
            TimeSort = new AllWorkoutsViewModel.SortModel { Name = GetLang("AllWorkouts.Sort.Time"), Value = "时长" };
            UpdateSort = new AllWorkoutsViewModel.SortModel { Name = GetLang("AllWorkouts.Sort.New"), Value = "新课优先" };

            MyFavorite = new AllWorkoutsViewModel.TabModel { Name = GetLang("FavoriteWorkouts.MyCollection"), Value = "我的收藏" };
            MyCreation = new AllWorkoutsViewModel.TabModel { Name = GetLang("FavoriteWorkouts.MyCreation"), Value = "我的创建" };


            // The filter panel calls this back on each change, and the list restarts from page 0.
            FilterViewModel = new FilterViewModel(() =>
            {
                pageIndex = -1;
                Load();
            });

            // This call fetches the first page while the view model is being built.
            LoadCount();
            SortCommand = new DelegateCommand<AllWorkoutsViewModel.SortModel>(sortModel =>
            {
                // Clicking the sort already selected flips its direction. Clicking another sort
                // selects it with its stored direction. Example: Hot selected and descending,
                // click Hot, now ascending; then click Time, whose Asc is still false, so sortRule
                // is "desc".
                if (sortModel.Selected)
                {
                    sortModel.Asc = !sortModel.Asc;
                }
                else
                {
                    HotSort.Selected = TimeSort.Selected = UpdateSort.Selected = false;

                    sortModel.Selected = true;
                }
                pageIndex = -1;
                sort = sortModel.Value;
                sortRule = sortModel.Asc ? "asc" : "desc";

                Load();
            });
            TypeCommand = new DelegateCommand<AllWorkoutsViewModel.TabModel>(sortModel =>
            {
                pageIndex = -1;
                sortModel.Selected = true;
                // Tabs are matched by their Value string, not by reference.
                if (sortModel.Value == MyFavorite.Value)
                {
                    MyCreation.Selected = false;
                }
                else
                {
                    MyFavorite.Selected = false;
                }
                Load();
            });



        }


        private void LoadCount()
        {
            Load();
        }

        /// <summary>
        /// isLoading blocks a reentrant Load while one is running; it is reset even if the service call
        /// throws, so later loads still run.
        /// </summary>
        bool isLoading = false;
        /// <summary>
        /// Starts at -1 so the first Load asks for page 0.
        /// </summary>
        int pageIndex = -1;
        string sort = "热门";
        string sortRule = "desc";
        public void Load()
        {
            if (isLoading)
            {
                return;
            }

            isLoading = true;
            try
            {
                // Example: after a reset pageIndex goes from -1 to 0 and the list is cleared. The
                // next Load makes it 1 and appends rows 20–39.
                pageIndex++;
                var pageSize = 20;

                if (pageIndex == 0)
                {
                    List.Clear();
                }

                var data = _workoutService.GetAllTrainingPlanDataAndGZ(PubCommData.CurrentUser, pageIndex, pageSize, SearchWord, sort, sortRule,
                    FilterViewModel.SelectedTimes.ToArray(),
                    FilterViewModel.SelectedTargets.ToArray(),
                    FilterViewModel.SelectedTSS.ToArray(),
                    FilterViewModel.SelectedIFs.ToArray(),
                    FilterViewModel.SelectedIntervals.ToArray(),
                    MyFavorite.Selected ? (bool?)true : null,
                    this.FilterViewModel.IsRecommend,
                    this.FilterViewModel.HasVideo,
                    MyCreation.Selected ? (bool?)true : null);
                // The total from the service is shown both here and on the filter panel.
                WorkoutCount = FilterViewModel.WorkoutCount = data.TotalCount;

                foreach (var item in data)
                {
                    // A blank MemberName is replaced with a fixed default name before the item is
                    // listed.
                    if (string.IsNullOrWhiteSpace(item.MemberName))
                    {
                        item.MemberName = "功率房";
                    }

                    List.Add(item);
                }
            }
            finally
            {
                isLoading = false;
            }
        }

    }
}
