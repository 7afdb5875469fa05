/*
 * Keeps IsEmpty in step with a list of workout records, so a view can show an empty state.
 * Whenever List is replaced, the handler moves from the old list to the new one. After that,
 * changes to a replaced list no longer affect IsEmpty.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.ViewModels
{
    public class TrainHistorysViewModel : BaseViewModel
    {
        private bool _IsEmpty = true;
        public bool IsEmpty { get => _IsEmpty; set => SetProperty(ref _IsEmpty, value); }
        private ObservableCollection<WorkoutRecord> _List = new ObservableCollection<WorkoutRecord>();
        public ObservableCollection<WorkoutRecord> List
        {
            get => _List;
            set
            {
                // IsEmpty follows the list now assigned, not the one it replaces.
                _List.CollectionChanged -= List_CollectionChanged;
                SetProperty(ref _List, value);
                _List.CollectionChanged += List_CollectionChanged;
                IsEmpty = !_List.Any();
            }
        }
        public TrainHistorysViewModel()
        {
            // The first list never passes through the setter, so it has to be subscribed here.
            List.CollectionChanged += List_CollectionChanged;
        }

        private void List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // IsEmpty starts true, as the list starts empty.
            IsEmpty = !List.Any();
        }
    }
}
