using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.ViewModels
{
    /// <summary>
    /// Workout history list that keeps IsEmpty in step with its contents.
    /// </summary>
    public class TrainHistorysViewModel : BaseViewModel
    {
        private bool _IsEmpty;
        public bool IsEmpty { get => _IsEmpty; set => SetProperty(ref _IsEmpty, value); }
        private ObservableCollection<WorkoutRecord> _List = new ObservableCollection<WorkoutRecord>();
        public ObservableCollection<WorkoutRecord> List
        {
            get => _List;
            set => SetProperty(ref _List, value);
        }
        public TrainHistorysViewModel()
        {
            // Tracks changes to the current collection only; assigning a new List leaves IsEmpty
            // unmonitored.
            List.CollectionChanged += List_CollectionChanged;
        }

        private void List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Starts false, so an empty list reads as empty only after its first change.
            IsEmpty = !List.Any();
        }
    }
}
