/*
 * Loads a paged list of rooms, filtered by a search word: either all rooms or only those the user
 * joined. Each Load call fetches the next page and appends it to List. pageIndex starts at -1, so
 * the first call asks for page 0 and clears the list first. Changing SearchWord resets pageIndex
 * to -1 and reloads, and the isLoading flag lets only one request run at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.ViewModels
{
    public class RoomListViewModel : BaseViewModel
    {
        private string _SearchWord = "";
        private ObservableCollection<Room> _List = new ObservableCollection<Room>();
        private int pageIndex = -1;
        private bool? _IsEmpty;
        private bool isLoading;
        /// <summary>
        /// Any value other than "all" selects the joined-rooms query.
        /// </summary>
        private string _type = "all";
        private readonly RoomService _roomService;
        public string SearchWord
        {
            get => _SearchWord;
            set
            {
                if (_SearchWord == value) { return; }
                SetProperty(ref _SearchWord, value);
                // If a load is already running, the Load below returns at once, and the -1 is
                // picked up after that load's await.
                pageIndex = -1;
                Load();
            }
        }
        public bool? IsEmpty { get => _IsEmpty; set => SetProperty(ref _IsEmpty, value); }
        public ObservableCollection<Room> List
        {
            get => _List;
            set => SetProperty(ref _List, value);
        }


        public RoomListViewModel(string type)
        {
            _roomService = new RoomService();
            _type = type;
            Load();
        }

        public async void Load()
        {
            if (isLoading) { return; }
            isLoading = true;
            pageIndex++;
            if (pageIndex == 0) { List.Clear(); }
            var res = _type == "all" ? await _roomService.GetRemoteList(pageIndex, SearchWord) : await _roomService.GetRemoteMyJoin(pageIndex, SearchWord);
            isLoading = false;
            // The search word changed while this page loaded: drop it and load the new word's
            // first page.
            if (pageIndex == -1)
            {
                Load();
                return;
            }
            if (!res.result)
            {
                // The failed page is asked for again by the next load.
                pageIndex--;
                ShowErrMsg(res.errMsg);
                return;
            }
            List.AddRange(res.data);
            // IsEmpty stays null until the first page arrives.
            IsEmpty = !List.Any();
        }
    }
}
