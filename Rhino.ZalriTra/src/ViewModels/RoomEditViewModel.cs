/*
 * Backs a form that creates or edits a room. The constructor fills the fields from an existing
 * room, or leaves them blank for a new one. The save command checks the fields and sends a new
 * Room through RoomService. Choosing a province refills the city list, and choosing a city refills
 * the area list, both looked up through CityHelper, so the three must be set in that order. A
 * picked logo arrives as raw bytes through Bytes, which also builds the preview image. An existing
 * room's logo is only shown from its URL, so its bytes stay null.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Prism.Commands;
using Rhino.ZalriTra.Helper;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.ViewModels
{
    public class RoomEditViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays 0 for a new room; the save command reads 0 or less as creating, which makes the
        /// logo image required.
        /// </summary>
        private int Id;
        private string _Name;
        private string _Description;
        /// <summary>
        /// Starts at the first of the Nums choices; the constructor sets it again for a new room.
        /// </summary>
        private string _Num = "50";
        private string _Province;
        private string _City;
        private string _Area;
        private ObservableCollection<string> _Provinces = new ObservableCollection<string>();
        private ObservableCollection<string> _Citys = new ObservableCollection<string>();
        private ObservableCollection<string> _Areas = new ObservableCollection<string>();
        private byte[] _bytes;
        private bool _HasImg;
        private ImageSource _Source;
        private readonly RoomService _roomService;
        public string Name { get => _Name; set => SetProperty(ref _Name, value); }
        public string Description { get => _Description; set => SetProperty(ref _Description, value); }
        public string Num { get => _Num; set => SetProperty(ref _Num, value); }
        public string Province
        {
            get => _Province;
            set
            {
                SetProperty(ref _Province, value);
                // The city list is cleared and rebuilt on every assignment, even when SetProperty
                // sees no change, while the chosen City and the area list are left as they were.
                this.Citys.Clear();
                this.Citys.AddRange(CityHelper.GetCity(value));
            }
        }

        public ObservableCollection<string> Provinces
        {
            get => _Provinces;
            set => SetProperty(ref _Provinces, value);
        }
        public string City
        {
            get => _City;
            set
            {
                SetProperty(ref _City, value);
                // Areas are looked up with the current Province, so Province must be set before
                // City, as the constructor does.
                this.Areas.Clear();
                this.Areas.AddRange(CityHelper.GetArea(Province, value));
            }
        }
        public ObservableCollection<string> Citys
        {
            get => _Citys;
            set => SetProperty(ref _Citys, value);
        }
        public string Area { get => _Area; set => SetProperty(ref _Area, value); }
        public ObservableCollection<string> Areas
        {
            get => _Areas;
            set => SetProperty(ref _Areas, value);
        }
        /// <summary>
        /// Num holds one of these texts and is turned into an int only when saving.
        /// </summary>
        public string[] Nums => new string[] { "50", "200", "1000" };

        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                // The whole byte array becomes the image stream at once, and the same bytes are
                // later sent as the room's Data.
                _bytes = value;
                var bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.StreamSource = new MemoryStream(_bytes);
                bi.EndInit();
                Source = bi;
                HasImg = true;
            }
        }
        public bool HasImg { get => _HasImg; set => SetProperty(ref _HasImg, value); }
        public ImageSource Source
        {
            get => _Source;
            set => SetProperty(ref _Source, value);
        }
        public ICommand SaveCommand { get; private set; }

        public RoomEditViewModel(Room room)
        {
            _roomService = new RoomService();
            this.Provinces.AddRange(CityHelper.GetProvince());
            if (room != null)
            {
                Id = room.Id;
                Name = room.Name;
                Description = room.Description;
                Num = room.Num.ToString();
                // Order matters here: assigning Province fills Citys, then assigning City fills
                // Areas, and only then is Area set.
                Province = room.Province;
                this.City = room.City;
                this.Area = room.Area;
                // The remote logo is shown without loading its bytes, so Bytes stays null; an edit
                // doesn't require an image, and Data is then sent as null.
                HasImg = !string.IsNullOrWhiteSpace(room.LogoUrl);
                if (HasImg)
                {
                    Source = BitmapFromRemoteUrl(room.LogoUrl);
                }
            }
            else
            {
                Num = "50";
            }

            SaveCommand = new DelegateCommand(async () =>
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    ShowErrMsg(GetLang("RoomEdit.NameIsRequired"));
                    return;
                }
                // Example: a new room has Id 0, so a missing image stops the save, while an edit
                // with Id 5 skips this check.
                if (Id <= 0)
                {
                    if (Bytes == null || !Bytes.Any())
                    {
                        ShowErrMsg(GetLang("RoomEdit.ImgIsRequired"));
                        return;
                    }
                }
                // The author fields come from the signed-in user held in PubCommData, and Created
                // is the local time of this save.
                var info = new Room()
                {
                    Id = Id,
                    Name = Name,
                    Description = Description,
                    MemberId = PubCommData.CurrentUser.Id,
                    MemberHeadImg = PubCommData.CurrentUser.WxHeadImg,
                    MemberNickName = PubCommData.CurrentUser.Nickname,
                    Num = Convert.ToInt32(Num),
                    Province = Province,
                    City = City,
                    Area = Area,
                    Created = DateTime.Now,
                    Data = Bytes
                };
                await _roomService.AddAndSync(info);
                // Listeners get info.Id as it stands after AddAndSync returns.
                EventAggregator.GetEvent<RoomUpdateEvent>().Publish(info.Id);
                ShowMsg(GetLang("Common.SaveSuccessMsg"), "", true);
                CloseRight(false);
            });
        }


    }
}
