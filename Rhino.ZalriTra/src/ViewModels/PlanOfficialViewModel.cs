/*
 * Shows a paged, searchable, sortable list of official plans. A change to the search word, the
 * filter or the sort sets pageIndex back to -1 and calls Load. Load then moves to page 0, clears
 * List and asks PlanService for 20 plans using the current search word, selected types, sort
 * field, sort direction and recommend flag. The results are appended to List, and the total count
 * is copied to this view model and to the filter view model. A later Load call with no reset
 * fetches the next page, and a DeletePlanEvent removes the matching plan from List.
 */
using Prism.Commands;
using Prism.Mvvm;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Rhino.ZalriTra.ViewModels
{
    public class PlanOfficialViewModel : BaseViewModel
    {
        /// <summary>
        /// These are the three sort options. SortCommand keeps exactly one of them Selected.
        /// </summary>
        private AllWorkoutsViewModel.SortModel _HotSort;
        private AllWorkoutsViewModel.SortModel _TimeSort;
        private AllWorkoutsViewModel.SortModel _TSSSort;
        private int _WorkoutCount = 0;
        public AllWorkoutsViewModel.SortModel HotSort { get { return _HotSort; } set { SetProperty(ref _HotSort, value); } }
        public AllWorkoutsViewModel.SortModel TimeSort { get { return _TimeSort; } set { SetProperty(ref _TimeSort, value); } }
        public AllWorkoutsViewModel.SortModel TSSSort { get { return _TSSSort; } set { SetProperty(ref _TSSSort, value); } }

        public ICommand SortCommand { get; private set; }

        private string _SearchWord = "";
        public string SearchWord
        {
            get { return _SearchWord; }
            set
            {
                // Setting the same text again does not trigger a reload.
                if (_SearchWord == value) return;
                SetProperty(ref _SearchWord, value);
                // Setting -1 makes Load step to page 0, which clears List before it refills.
                pageIndex = -1;
                Load();
            }
        }
        public ObservableCollection<Plan> _List = new ObservableCollection<Plan>();
        public ObservableCollection<Plan> List
        {
            get { return _List; }
            set { SetProperty(ref _List, value); }
        }
        public int WorkoutCount
        {
            get => _WorkoutCount;
            set => SetProperty(ref _WorkoutCount, value);
        }
        public PlanFilterViewModel FilterViewModel { get; }
        private readonly PlanService _planService;
        public PlanOfficialViewModel()
        {
            _planService = new PlanService();

            // HotSort starts selected and descending, which matches the initial values of the sort
            // and sortRule fields below.
            HotSort = new AllWorkoutsViewModel.SortModel()
            {
                Name = GetLang("AllWorkouts.Sort.Hot"),
                Selected = true,
                Asc = false,
                Value = "热门"
            };
            TimeSort = new AllWorkoutsViewModel.SortModel()
            {
                Name = GetLang("PlanOfficial.Time"),
                Value = "周时长"
            };
            TSSSort = new AllWorkoutsViewModel.SortModel()
            {
                Name = GetLang("PlanOfficial.TSS"),
                Value = "周TSS"
            };

            this.FilterViewModel = new PlanFilterViewModel(() =>
            {
                Console.WriteLine("change" + string.Join(",", FilterViewModel.Types));
                pageIndex = -1;
                Load();
            });

            // Clicking the option that is already selected flips its direction. Clicking another
            // option deselects all three and selects that one with its own Asc, which is false by
            // default and so gives "desc". Example: Hot is selected with Asc false, and clicking
            // Hot again sets Asc true, so sortRule becomes "asc".
            SortCommand = new DelegateCommand<AllWorkoutsViewModel.SortModel>((sortModel) =>
            {
                if (sortModel.Selected)
                    sortModel.Asc = !sortModel.Asc;
                else
                {
                    HotSort.Selected = TimeSort.Selected = TSSSort.Selected = false;
                    sortModel.Selected = true;
                }
                pageIndex = -1;
                sort = sortModel.Value;
                sortRule = sortModel.Asc ? "asc" : "desc";
                Load();
            });
            // SingleOrDefault throws if two plans in List share the deleted id.
            EventAggregator.GetEvent<DeletePlanEvent>().Subscribe((id) =>
            {
                var rm = List.SingleOrDefault(p => p.Id == id);
                if (rm != null) List.Remove(rm);
            });
        }
        private int pageIndex = -1;
        private String sort = "热门";
        private String sortRule = "desc";
        private bool isLoading;
        /// <summary>
        /// Each call loads the next page of 20 and appends it. Callers reset pageIndex to -1 first
        /// to restart from page 0.
        /// </summary>
        public void Load()
        {
            // A call made while a load is still running is dropped.
            if (isLoading) return;
            isLoading = true;
            try
            {
                pageIndex++;
                int pageSize = 20;
                if (pageIndex == 0 && List.Any())
                    List.Clear();
                var rt = _planService.GetList(pageIndex, pageSize, SearchWord, FilterViewModel.SelectedTypes.ToArray(), sort, sortRule,
                    FilterViewModel.IsRecommend);

                // Both view models get TotalCount from the result, not the number of items on this
                // page.
                WorkoutCount = FilterViewModel.WorkoutCount = rt.TotalCount;
                List.AddRange(rt);
            }
            finally
            {
                // The flag is cleared even when GetList throws, so later calls are not blocked.
                isLoading = false;
            }
        }
    }
}
