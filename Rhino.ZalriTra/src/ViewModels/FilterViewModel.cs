/*
 * Holds the option lists and current selections of a workout filter panel and tells its owner each
 * time the selection changes. The owner passes a callback to the constructor, which is invoked
 * when either toggle is set or any of the five selection collections changes. Interval options
 * come from the workout types in the service, preceded by a no-limit entry, while the time,
 * target, TSS and IF options are fixed lists. Each option carries a default text and an English
 * text, and FilterItemModel picks the one to display from the language at creation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Prism.Ioc;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Views;

namespace Rhino.ZalriTra.ViewModels
{
    public class FilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Built once in the constructor from the workout types, so types added later do not
        /// appear.
        /// </summary>
        public ObservableCollection<FilterItemModel> Intervals { get; set; }
        /// <summary>
        /// Ids run from 0 to 7 in list order, with 0 as the no-limit entry.
        /// </summary>
        public List<FilterItemModel> Times { get; } = new List<FilterItemModel>()
        {
            new FilterItemModel(0,"不限","No limit"),
            new FilterItemModel(1,"≤30","≤30"),
            new FilterItemModel(2,"30-45","30-45"),
            new FilterItemModel(3,"45-60","45-60"),
            new FilterItemModel(4,"60-90","60-90"),
            new FilterItemModel(5,"90-120","90-120"),
            new FilterItemModel(6,"120-180","120-180"),
            new FilterItemModel(7,"≥180","≥180")
        };

        /// <summary>
        /// All entries here, in TSS and in IFs carry Id 0, so only their texts tell them apart.
        /// </summary>
        public List<FilterItemModel> Targets { get; } = new List<FilterItemModel>()
        {
            new FilterItemModel(0,"不限","No limit"),
            new FilterItemModel(0,"挑战自我","Challenge"),
            new FilterItemModel(0,"提高能力","Improve"),
            new FilterItemModel(0,"保持体能","Keep fit"),
            new FilterItemModel(0,"健身减脂","Fitness"),
            new FilterItemModel(0,"补偿恢复","Recovery")
        };

        public List<FilterItemModel> TSS { get; } = new List<FilterItemModel>()
        {
            new FilterItemModel(0,"不限","No limit"),
            new FilterItemModel(0,"很高（≥180）","Very High(≥180)"),
            new FilterItemModel(0,"高（130-180）","High(130-180)"),
            new FilterItemModel(0,"中（80-130）","Middle(80-130)"),
            new FilterItemModel(0,"低（30-80）","Low(30-80)"),
            new FilterItemModel(0,"很低（≤30）","Very low(≤30)")
        };

        public List<FilterItemModel> IFs { get; } = new List<FilterItemModel>()
        {
            new FilterItemModel(0,"不限","No limit"),
            new FilterItemModel(0,"很高（≥0.9）","Very High(≥0.9)"),
            new FilterItemModel(0,"高（0.8-0.9）","High(0.8-0.9)"),
            new FilterItemModel(0,"中（0.7-0.8）","Middle(0.7-0.8)"),
            new FilterItemModel(0,"低（0.6-0.7）","Low(0.6-0.7)"),
            new FilterItemModel(0,"很低（≤0.6）","Very low(≤0.6)")
        };

        private bool _IsRecommend;
        public bool IsRecommend
        {
            get { return _IsRecommend; }
            set
            {
                SetProperty(ref _IsRecommend, value);
                // Change runs on every set, even when SetProperty finds the value unchanged.
                Change?.Invoke();
            }
        }

        private bool _HasVideo;
        public bool HasVideo
        {
            get { return _HasVideo; }
            set
            {
                SetProperty(ref _HasVideo, value);
                Change?.Invoke();
            }
        }

        private int _WorkoutCount;
        /// <summary>
        /// Unlike the two toggles, setting the count raises no Change.
        /// </summary>
        public int WorkoutCount
        {
            get { return _WorkoutCount; }
            set
            {
                SetProperty(ref _WorkoutCount, value);
            }
        }


        /// <summary>
        /// Handlers are attached in the constructor to these initial collections only, so a
        /// collection assigned through a setter raises no Change.
        /// </summary>
        private ObservableCollection<string> _SelectedTimes = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedTimes
        {
            get { return _SelectedTimes; }
            set
            {
                SetProperty(ref _SelectedTimes, value);
            }
        }
        private ObservableCollection<string> _SelectedTargets = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedTargets
        {
            get { return _SelectedTargets; }
            set
            {
                SetProperty(ref _SelectedTargets, value);
            }
        }

        private ObservableCollection<string> _SelectedTSS = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedTSS
        {
            get { return _SelectedTSS; }
            set
            {
                SetProperty(ref _SelectedTSS, value);
            }
        }
        private ObservableCollection<string> _SelectedIFs = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedIFs
        {
            get { return _SelectedIFs; }
            set
            {
                SetProperty(ref _SelectedIFs, value);
            }
        }
        private ObservableCollection<string> _SelectedIntervals = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedIntervals
        {
            get { return _SelectedIntervals; }
            set
            {
                SetProperty(ref _SelectedIntervals, value);
            }
        }


        private WorkoutService _workoutService;

        private Action Change;
        public FilterViewModel(Action _change)
        {
            _workoutService = Container.Resolve<WorkoutService>();
            Change = _change;
            // Each type keeps its own id and the no-limit entry is inserted first with id 0, e.g.
            // types with ids 1 and 2 give the ids 0, 1, 2.
            Intervals = new ObservableCollection<FilterItemModel>(_workoutService.GetTypes().Select(d => new FilterItemModel(d.Id, d.Name, d.EnglishName)));
            Intervals.Insert(0, new FilterItemModel(0, "不限", "No limit"));
            SelectedTimes.CollectionChanged += SelectedTimes_CollectionChanged;
            SelectedTargets.CollectionChanged += SelectedTargets_CollectionChanged;
            SelectedTSS.CollectionChanged += SelectedTSS_CollectionChanged;
            SelectedIFs.CollectionChanged += SelectedIFs_CollectionChanged;
            SelectedIntervals.CollectionChanged += SelectedIntervals_CollectionChanged;
        }

        /// <summary>
        /// Every change notification calls Change, so Clear followed by two Add calls invokes it
        /// three times.
        /// </summary>
        private void SelectedIntervals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedIFs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedTSS_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedTargets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedTimes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }
    }

    /// <summary>
    /// 过滤条件
    /// </summary>
    public class FilterItemModel
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string EnglishValue { get; set; }

        public string DisplayValue { get; set; }
        public FilterItemModel(int id, string value,string englishValue)
        {
            // The language is read once here, and DisplayValue keeps that choice if the language
            // changes later, e.g. with en it holds the English text.
            var isEn = PubCommData.Language == "en";
            Id = id;
            Value = value;
            EnglishValue = englishValue;
            DisplayValue = isEn ? this.EnglishValue : value;
        }
    }
}
