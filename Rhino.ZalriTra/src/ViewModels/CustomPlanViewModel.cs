/*
 * Pages the current user's plans into List, 20 per Load call, and opens a chosen plan in
 * EditWorkoutRegion with the plan and Origin as parameters. pageIndex is the shared cursor: Load
 * advances it before fetching, and setting it to -1 makes the next Load start over from page 0
 * with a cleared list. Three things trigger a full reload this way: setting Origin, closing the
 * editor, and the constructor's starting state. The edit region may not exist at construction, so
 * the model watches the region collection and hooks that region's Views once it is added. Delete
 * events remove a single row without a reload.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Unity;

namespace Rhino.ZalriTra.ViewModels
{
    /// <summary>
    /// Lists the current user's custom plans 20 at a time. The edit view opens in
    /// EditWorkoutRegion.
    /// </summary>
    public class CustomPlanViewModel : BaseViewModel
    {
        public CustomPlanViewModel()
        {
            // The list starts out empty before any Load. This assignment goes to the field, so no
            // change notice is raised.
            _IsEmpty = true;
            List = new ObservableCollection<Plan>();
            // The value -1 makes the first Load fetch page 0 and clear the list.
            pageIndex = -1;
            // Registering the view lets RequestNavigate resolve "PlanEditView" by name in both
            // EditCommand and NavigateToEdit.
            this.Container.RegisterForNavigation<PlanEditView>();


            // The edit view reads "plan" to pick the plan (none means a new one) and "origin" to
            // set its IsRoom flag.
            EditCommand = new DelegateCommand<Plan>(t =>
            {
                ShowDetail = true;
                var para = new NavigationParameters();
                para.Add("plan", t);
                para.Add("origin", Origin);
                RegionManager.RequestNavigate("EditWorkoutRegion", "PlanEditView", r => { }, para);
            });
            RegionManager.Regions.CollectionChanged += Regions_CollectionChanged;
            _planService = new PlanService();
            // Only the matching row is dropped and pageIndex is left alone. SingleOrDefault throws
            // if two loaded rows share the id.
            EventAggregator.GetEvent<DeletePlanEvent>().Subscribe(id => {
                var item = List.SingleOrDefault(p => p.Id == id);
                if (item != null)
                {
                    List.Remove(item);
                }
            }, ThreadOption.UIThread);
        }

        #region 变量定义

        private string _origin;

        public string Origin
        {
            get { return _origin; }
            // Setting Origin reloads the list at once from the first page.
            set
            {
                _origin = value;
                pageIndex = -1;
                Load();
            }
        }
        public bool ShowDetail
        {
            get { return _ShowDetail; }
            set
            {
                SetProperty(ref _ShowDetail, value);
            }
        }

        private bool _IsEmpty = false;

        public bool IsEmpty
        {
            get { return _IsEmpty; }
            set { SetProperty(ref _IsEmpty, value); }
        }

        public ObservableCollection<Plan> _List = new ObservableCollection<Plan>();

        public ObservableCollection<Plan> List
        {
            get
            {
                return _List;
            }
            set
            {
                SetProperty(ref _List, value);
            }
        }
        public ICommand EditCommand { get; private set; }
        #endregion
        private readonly PlanService _planService;
        private bool _ShowDetail;

        /// <summary>
        /// This is the index of the last page fetched. The value -1 means nothing has been fetched
        /// since the last reset.
        /// </summary>
        int pageIndex;

        private bool isLoading;
        /// <summary>
        /// 加载数据
        /// </summary>
        public void Load()
        {
            //鉴定一下，如果正在加载，那么直接返回
            if (isLoading)
            {
                return;
            }
            // The flag blocks a second Load from running while one is in progress. The finally
            // block clears it even when the fetch throws, so later loads are not locked out.
            isLoading = true;
            try
            {
                // After a reset to -1, the first call gets 0 and clears the list. The next call
                // gets 1 and appends to it.
                pageIndex += 1;
                var pageSize = 20;
                if (pageIndex == 0)
                {
                    List.Clear();
                }
                // The search keyword comes from shared state. The last argument filters to power-room
                // plans.
                var data = _planService.GetList(PubCommData.CurrentUser.Id, pageIndex, pageSize, PubCommData.SearchKeyword.ToUpper(), Origin == "功率房计划");
                List.AddRange(data);
                // IsEmpty is worked out from the whole list, so an empty later page leaves it
                // false once earlier pages have rows.
                IsEmpty = !List.Any();
            }
            finally
            {
                isLoading = false;
            }
        }
        object _view;
        public override void OnLoaded(object view)
        {
            base.OnLoaded(view);
            _view = view;
        }
        private void Regions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //当动态注册区域时
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Only the first added region is inspected. The Views handler is attached once for
                // each time EditWorkoutRegion is registered.
                var region = e.NewItems[0] as IRegion;
                //判断如果是我们想要的区域，则监听该区域的Views集合改变事件
                if (region.Name == "EditWorkoutRegion")
                {
                    region.Views.CollectionChanged += Views_CollectionChanged;
                }
            }
        }
        private void Views_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Closing the editor removes its view. That hides the detail pane and reloads from
            // page 0, so edits and deletes show up.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                ShowDetail = false;
                pageIndex = -1;
                Load();
            }
        }


        /// <summary>
        /// These are the same steps as EditCommand: open the detail pane, then navigate with "plan"
        /// and "origin".
        /// </summary>
        private void NavigateToEdit(Plan t)
        {
            ShowDetail = true;
            var para = new NavigationParameters();
            para.Add("plan", t);
            para.Add("origin", Origin);
            RegionManager.RequestNavigate("EditWorkoutRegion", "PlanEditView", r => { }, para);
        }
        /// <summary>
        /// This mirrors the DeletePlanEvent handler and removes at most one row with the given id.
        /// </summary>
        private void RemovePlan(int id)
        {
            var item = List.SingleOrDefault(p => p.Id == id);
            if (item != null)
            {
                List.Remove(item);
            }
        }
    }
}
