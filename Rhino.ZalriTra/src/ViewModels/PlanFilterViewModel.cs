/*
 * Holds plan filter choices and reports each change through the callback given to the constructor.
 * The type list is built once from PlanService.GetTypes. Adding or removing selected types, or
 * setting IsRecommend, invokes the callback so the owner can reload with the new filter.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Rhino.ZalriTra.ViewModels
{
    public class PlanFilterViewModel : BaseViewModel
    {
        public List<FilterItemModel> Types { get; }

        private bool _IsRecommend;
        public bool IsRecommend
        {
            get { return _IsRecommend; }
            set
            {
                SetProperty(ref _IsRecommend, value);
                // The callback runs even when SetProperty finds the value unchanged.
                Change?.Invoke();
            }
        }
        private int _WorkoutCount;
        public int WorkoutCount
        {
            get { return _WorkoutCount; }
            set { SetProperty(ref _WorkoutCount, value); }
        }


        private ObservableCollection<string> _SelectedTypes = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedTypes
        {
            get
            {
                return _SelectedTypes;
            }
            set
            {
                // The change handler is attached in the constructor to the initial collection
                // only. A collection assigned here does not raise the callback.
                SetProperty(ref _SelectedTypes, value);
            }

        }

        private PlanService _planService;
        private Action Change;

        public PlanFilterViewModel(Action _change)
        {
            _planService = new PlanService();
            Change = _change;
            this.Types = _planService.GetTypes().Select(t => new FilterItemModel(t.Id, t.Name, t.EnglishName)).ToList();

            SelectedTypes.CollectionChanged += SelectedTypes_CollectionChanged;
        }


        /// <summary>
        /// Every add, remove, replace or clear on SelectedTypes triggers the callback.
        /// </summary>
        private void SelectedTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

    }
}
