/*
 * Holds one room's display fields as text, each raising a change notice through SetProperty;
 * nothing here fills them, so a caller must set them, and Num starts as an empty string.
 */
namespace Rhino.ZalriTra.ViewModels
{
    public class RoomItemViewModel : BaseViewModel
    {
        private string _Name;
        private string _Description;
        private string _Num = "";
        private string _Province;
        private string _City;
        private string _Area;
        public string Name { get => _Name; set => SetProperty(ref _Name, value); }
        public string Description { get => _Description; set => SetProperty(ref _Description, value); }
        public string Num { get => _Num; set => SetProperty(ref _Num, value); }
        public string Province { get => _Province; set => SetProperty(ref _Province, value); }
        public string City { get => _City; set => SetProperty(ref _City, value); }
        public string Area { get => _Area; set => SetProperty(ref _Area, value); }
        public RoomItemViewModel()
        {
        }
    }
}
