/*
 * Lists the current member's workouts and drives editing, copying, publishing and starting them.
 * LoadData rebuilds the list from the local workout service whenever Origin is set, a search event
 * arrives, the editor view leaves its region, a workout is published, or the background sync
 * started in the constructor finishes. Editing and copying open the edit view in a named region
 * with navigation parameters, and ShowDetail tracks whether that editor is shown. The search
 * subscription is kept in a token, so unloading the view drops it and loading it again renews it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Models;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Views;

namespace Rhino.ZalriTra.ViewModels
{
    public class CustomWorkoutsViewModel : BaseViewModel
    {
        private bool _ShowDetail;
        /// <summary>
        /// Set to true by the edit and copy commands before they navigate, and back to false by
        /// Views_CollectionChanged when a view leaves the edit region.
        /// </summary>
        public bool ShowDetail
        {
            get { return _ShowDetail; }
            set
            {
                SetProperty(ref _ShowDetail, value);
            }
        }

        public ObservableCollection<WorkoutModel> CourseList
        {
            get { return _CourseList; }
            set
            {
                SetProperty(ref _CourseList, value);
            }
        }

        public ICommand EditCommand { get; private set; }
        public ICommand FromCommand { get; private set; }

        public ICommand CyclingCommand { get; private set; }
        public ICommand DoubleClickCommand { get; private set; }

        public ICommand PublicCommand { get; private set; }
        readonly WorkoutService _workoutService;
        readonly WorkoutTypeService _workoutTypeService;
        SubscriptionToken subscriptionToken;

        private string _origin;
        /// <summary>
        /// Setting Origin always reloads the list, even with the same value, because LoadData reads
        /// Origin to choose which workouts to fetch.
        /// </summary>
        public string Origin
        {
            get { return _origin; }
            set
            {
                _origin = value;
                LoadData();
            }
        }

        public CustomWorkoutsViewModel(IContainerExtension container) : base(container)
        {
            _CourseList = new ObservableCollection<WorkoutModel>();
            // Registers the edit view under the key that EditCommand and FromCommand navigate to,
            // so the key must match the one in both commands.
            Container.RegisterForNavigation<WorkoutEditView>("EditWorkoutView");
            _workoutService = Container.Resolve<WorkoutService>();
            _workoutTypeService = Container.Resolve<WorkoutTypeService>();
            // Started before the commands exist; the list reload it ends with runs later in a
            // continuation.
            SyncWorkout();

            // A null item opens the editor for a new workout: the workout parameter is still
            // added, with a null value, and the navigation result is ignored.
            EditCommand = new DelegateCommand<WorkoutModel>((t) =>
            {
                ShowDetail = true;
                var pas = new NavigationParameters();
                pas.Add("origin", Origin);
                if (t != null)
                    pas.Add("workout", _workoutService.GetById(t.Id));
                else
                    pas.Add("workout", null);
                RegionManager.RequestNavigate("EditWorkoutRegion", new Uri("EditWorkoutView", UriKind.Relative), r => { }, pas);
            });

            // Opens the editor seeded from an existing workout under the from-workout key;
            // ShowDetail is set before the null check, so a null item sets it to true without
            // navigating.
            FromCommand = new DelegateCommand<WorkoutModel>((t) =>
            {
                ShowDetail = true;
                var pas = new NavigationParameters();
                if (t != null)
                {
                    pas.Add("origin", Origin);
                    pas.Add("from-workout", _workoutService.GetById(t.Id));
                    RegionManager.RequestNavigate("EditWorkoutRegion", new Uri("EditWorkoutView", UriKind.Relative), r => { }, pas);

                }
            });

            // A double-click and CyclingCommand both start training for the item's id, and a null
            // item does nothing.
            DoubleClickCommand = new DelegateCommand<WorkoutModel>((currentItem) =>
            {
                if (currentItem != null)
                {
                    StartTrain(currentItem.Id);
                    
                }
            });

            CyclingCommand = new DelegateCommand<WorkoutModel>((t) =>
            {
                if (t != null)
                {
                    StartTrain(t.Id);
                }
            });
            PublicCommand = new DelegateCommand<WorkoutModel>((t) =>
            {
                if ((bool)ShowMsg("确定要公开当前课程吗？", "", false))
                {
                    // The stored workout is read again by id, and both it and the row item get
                    // IsPublic and Updated, so the row reflects the change before LoadData
                    // rebuilds it; the stored copy is updated locally and then synced.
                    var workout = _workoutService.GetById(t.Id);
                    t.IsPublic = workout.IsPublic = true;
                    t.Updated = workout.Updated = DateTime.Now;
                    _workoutService.Update(workout);
                    _workoutService.Sync(workout);
                    ShowMsg("操作成功", "", true);
                    LoadData();
                }
                
            });
            // Regions can be added after this constructor runs, so region additions are watched to
            // attach to the edit region's views once it appears.
            RegionManager.Regions.CollectionChanged += Regions_CollectionChanged;
            // The UI thread option lets LoadData change the bound CourseList directly; the
            // published search text becomes the filter key.
            subscriptionToken = this.EventAggregator.GetEvent<SearchEvent>().Subscribe((p) =>
            {
                LoadData(p);
            }, ThreadOption.UIThread);
        }

        private void Regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is checked, and regions with any other name are ignored.
                var region = e.NewItems[0] as IRegion;
                if (region.Name == "EditWorkoutRegion")
                {
                    region.Views.CollectionChanged += Views_CollectionChanged;
                }
            }
        }

        private ObservableCollection<WorkoutModel> _CourseList;

        void LoadData(string searchKey = "")
        {
            // The second argument is true only when Origin equals the fixed origin string; a null
            // Origin, as when the first sync reload runs before Origin is set, passes false.
            List<Workout> list = _workoutService.GetListByMemberId(PubCommData.CurrentUser.Id, Origin == "功率房课程");
            if (!string.IsNullOrWhiteSpace(searchKey))
            {
                // Matches on the name or the id's text, e.g. key "12" keeps ids 12 and 312 and any
                // name containing 12; a blank or whitespace key keeps the whole list.
                list = list.Where(s => s.Name.Contains(searchKey) || s.Id.ToString().Contains(searchKey)).ToList();
            }
            // The collection is cleared and refilled in place rather than replaced.
            CourseList.Clear();
            foreach (var item in list)
            {
                var typeName = "";
                // The type list is queried for each workout; an unknown type id leaves the name
                // empty, and SingleOrDefault throws if two types share an id.
                var type = _workoutService.GetTypes().SingleOrDefault(r => r.Id == item.Type);
                if (type != null)
                {
                    typeName = PubCommData.Language == "en" ? type.EnglishName : type.Name;
                }
                var publicStr = item.IsPublic ? this.GetLang("Common.Yes") : this.GetLang("Common.No");
                // ShowPublic is true only for workouts not yet public whose IsActive is 1, e.g.
                // IsPublic false with IsActive 0 gives false, so the publish action stays hidden.
                CourseList.Add(new WorkoutModel()
                {
                    Id = item.Id,
                    MemberId = item.MemberId,
                    Name = item.Name,
                    Type = item.Type,
                    TotalTicks = item.TotalTicks,
                    Tss = item.Tss,
                    IntensityFactor = item.IntensityFactor,
                    Created = item.Created,
                    Updated = item.Updated,
                    TypeName = typeName,
                    StateStr = _workoutService.GetStateStr(item),
                    IsPublic = item.IsPublic,
                    ShowPublic = !item.IsPublic && item.IsActive == 1,
                    IsPublicStr = publicStr
                });
            }
        }

        public override void OnLoaded(object view)
        {
            base.OnLoaded(view);
            // A view loaded again after an unload gets its search subscription back.
            if (subscriptionToken == null)
                subscriptionToken = this.EventAggregator.GetEvent<SearchEvent>().Subscribe(p => LoadData(p), ThreadOption.UIThread);
        }

        public override void OnUnloaded(object view)
        {
            base.OnUnloaded(view);
            // The search subscription is dropped on unload and renewed by OnLoaded.
            if (subscriptionToken != null)
            {
                this.EventAggregator.GetEvent<SearchEvent>().Unsubscribe(subscriptionToken);
                subscriptionToken = null;
            }
        }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing a view from the edit region hides the detail pane and reloads, so changes
            // saved in the editor appear in the list.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                ShowDetail = false;
                LoadData();
            }
        }


        private void CustomWorkoutViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// This runs on a worker thread without awaiting. Afterwards, on the UI thread, any error
        /// is logged and CourseList is reloaded.
        /// </summary>
        private void SyncWorkout()
        {
            Task.Run(async () =>
            {
                // Only ids the service reports as needing sync are fetched; an empty result
                // returns early but still reaches the continuation, which reloads the list.
                var needUpdateList = await _workoutService.GetNeedSync();
                if (!needUpdateList.Any())
                    return;
                var workouts = await _workoutService.GetRemoteWorkouts(needUpdateList.ToArray());

                foreach (var id in needUpdateList)
                {
                    // An id missing from the remote result (deleted meanwhile) is skipped, so the
                    // remaining updates still run.
                    var workout = workouts.SingleOrDefault(s => s.Id == id);
                    if (workout != null)
                        _workoutService.AddOrUpdate(workout);
                }
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    Log.ErrorLog(t.Exception);
                // Runs whether the sync failed or not; its scheduler comes from the
                // synchronization context current when SyncWorkout is called, so the constructor
                // must run on a thread that has one, such as the UI thread.
                LoadData();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

    }
}
