/*
 * Lists the current user's rooms page by page from RoomService.GetRemoteMyList, starting with the
 * first page in the constructor. Each Load advances pageIndex, clears the list on page 0 and
 * appends the returned page. It then recomputes IsEmpty and CanAdd from the whole list.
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

namespace Rhino.ZalriTra.ViewModels
{
    public class MyRoomsViewModel : BaseViewModel
    {
        private bool _ShowDetail;
        public bool ShowDetail
        {
            get { return _ShowDetail; }
            set { SetProperty(ref _ShowDetail, value); }
        }
        /// <summary>
        /// Null until the first load finishes, then true or false, so the view can tell "not
        /// loaded" from "no rooms".
        /// </summary>
        private bool? _IsEmpty;
        public bool? IsEmpty
        {
            get { return _IsEmpty; }
            set { SetProperty(ref _IsEmpty, value); }
        }
        private bool _CanAdd;
        public bool CanAdd
        {
            get { return _CanAdd; }
            set { SetProperty(ref _CanAdd, value); }
        }

        public ObservableCollection<Room> _List = new ObservableCollection<Room>();
        public ObservableCollection<Room> List
        {
            get { return _List; }
            set
            {
                SetProperty(ref _List, value);
            }
        }

        /// <summary>
        /// Setting this to -1 before calling Load restarts from page 0 with a cleared list.
        /// </summary>
        public int pageIndex = -1;
        private readonly RoomService _roomService;

        public MyRoomsViewModel()
        {
            _roomService = new RoomService();
            Load();
        }

        bool isLoading = false;
        /// <summary>
        /// async void: exceptions from the service are not observed by callers, and isLoading stays true
        /// if one occurs.
        /// </summary>
        public async void Load()
        {
            if (isLoading)
            {
                return;
            }
            isLoading = true;

            pageIndex++;

            if (pageIndex == 0)
            {
                List.Clear();
            }

            var rs = await _roomService.GetRemoteMyList(pageIndex);
            if (rs.result)
            {
                List.AddRange(rs.data);
            }
            else
            {
                // The failed page is asked for again by the next load.
                pageIndex--;
            }
            IsEmpty = !List.Any();

            // True only when no listed room has the current user's Id as MemberId. An empty list
            // gives true.
            this.CanAdd = List.All(m => m.MemberId != PubCommData.CurrentUser.Id);

            isLoading = false;
        }

    }
}
