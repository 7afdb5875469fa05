/*
 * Manages one show-image slot of a room, picked by room Id and index. An existing image is shown
 * from its URL. SaveImg uploads new bytes and then previews them, and DeleteImg clears the slot.
 * Both go through RoomService.SaveShowImg, and both change the view only after the service
 * succeeds.
 */
using System.IO;
using System.Windows.Media;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.ViewModels
{
    public class RoomShowImgViewModel : BaseViewModel
    {
        private bool _HasImg;
        private ImageSource _Source;
        private bool _CanEdit;
        private int _roomId;
        private int _index;
        private string _url = "";
        private RoomService _roomService;
        public bool HasImg { get => _HasImg; set => SetProperty(ref _HasImg, value); }
        public ImageSource Source
        {
            get => _Source;
            set => SetProperty(ref _Source, value);
        }
        public bool CanEdit { get => _CanEdit; set => SetProperty(ref _CanEdit, value); }
        public RoomShowImgViewModel(int roomId, bool canEdit, int index, string url = "")
        {
            _roomService = new RoomService();
            _roomId = roomId;
            _index = index;
            _url = url;
            this.CanEdit = canEdit;
            HasImg = !string.IsNullOrWhiteSpace(url);
            if (HasImg)
            {
                Source = BitmapFromRemoteUrl(url);
            }
        }


        public async void SaveImg(byte[] bytes)
        {
            // The limit is 2 * 1024 * 1024 = 2,097,152 bytes, so a file of exactly that size
            // passes.
            if (bytes.Length > (2 * 1024 * 1024))
            {
                ShowErrMsg("文件太大");
                return;
            }
            var res = await _roomService.SaveShowImg(_roomId, _index, bytes);
            if (!res.result)
            {
                ShowErrMsg(res.errMsg);
                return;
            }
            var bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            bi.StreamSource = new MemoryStream(bytes);
            bi.EndInit();
            Source = bi;
            HasImg = true;
        }

        public async void DeleteImg()
        {
            // The delete path calls SaveShowImg with no image bytes.
            var res = await _roomService.SaveShowImg(_roomId, _index);
            if (!res.result)
            {
                ShowErrMsg(res.errMsg);
                return;
            }
            _url = "";
            // Source keeps the old image; setting HasImg to false is what hides it.
            HasImg = false;
        }
    }
}
