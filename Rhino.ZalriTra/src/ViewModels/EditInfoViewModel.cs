/*
 * Lets the user edit their profile and save it to the server. The constructor copies the current
 * user from PubCommData into bindable properties, fills the country list from an embedded JSON
 * resource and shows the stored head image. UploadImgCommand picks a local picture and keeps it in
 * the image field. SaveCommand writes the properties back into the copy and sends it, with the
 * picked file's path, to UserService.UpdateAndSync. After a successful save, the shared current
 * user is replaced and an UpdateUserInfoEvent is published. CancelCommand switches the main window
 * back to the "my" view.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Rhino.ZalriTra.ViewModels
{
    public class EditInfoViewModel : BaseViewModel
    {
        private string _NickName;
        public string NickName
        {
            get { return _NickName; }
            set { SetProperty(ref _NickName, value); }
        }

        private int _Sex;
        public int Sex
        {
            get { return _Sex; }
            set { SetProperty(ref _Sex, value); }
        }

        /// <summary>
        /// Filled once in the constructor from GetCountrys, while Country holds the chosen name.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> _Countrys = new System.Collections.ObjectModel.ObservableCollection<string>();
        public System.Collections.ObjectModel.ObservableCollection<string> Countrys
        {
            get { return _Countrys; }
            set { SetProperty(ref _Countrys, value); }
        }

        private string _Country;
        public string Country
        {
            get { return _Country; }
            set { SetProperty(ref _Country, value); }
        }

        private int _Ftp;
        public int Ftp
        {
            get { return _Ftp; }
            set { SetProperty(ref _Ftp, value); }
        }

        private double _Weight;
        public double Weight
        {
            get { return _Weight; }
            set { SetProperty(ref _Weight, value); }
        }

        private int _MaxHeartRate;
        public int MaxHeartRate
        {
            get { return _MaxHeartRate; }
            set { SetProperty(ref _MaxHeartRate, value); }
        }

        private double _BicycleWeight;
        public double BicycleWeight
        {
            get { return _BicycleWeight; }
            set { SetProperty(ref _BicycleWeight, value); }
        }

        private int _WheelDiameter;
        public int WheelDiameter
        {
            get { return _WheelDiameter; }
            set { SetProperty(ref _WheelDiameter, value); }
        }

        /// <summary>
        /// Shows either the stored remote image or the file just picked by UploadImgCommand.
        /// </summary>
        private ImageSource _HeadImg;
        public ImageSource HeadImg
        {
            get { return _HeadImg; }
            set { SetProperty(ref _HeadImg, value); }
        }

private string _Contact;
        public string Contact
        {
            get { return _Contact; }
            set { SetProperty(ref _Contact, value); }
        }

        private string _ContactPhone;
        public string ContactPhone
        {
            get { return _ContactPhone; }
            set { SetProperty(ref _ContactPhone, value); }
        }

        private string _ContactAddress;
        public string ContactAddress
        {
            get { return _ContactAddress; }
            set { SetProperty(ref _ContactAddress, value); }
        }

        private int _Sensitivity;
        public int Sensitivity
        {
            get { return _Sensitivity; }
            set { SetProperty(ref _Sensitivity, value); }
        }


        public ICommand SaveCommand { get; private set; }
        public ICommand UploadImgCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        private readonly UserService _userService;

        /// <summary>
        /// Set only by UploadImgCommand. While it is null, Save sends an empty path instead of a
        /// file.
        /// </summary>
        BitmapImage image;
        public EditInfoViewModel(IContainerExtension container) : base(container)
        {
            _userService = container.Resolve<UserService>();
            // The JSON round trip makes a separate t_user. Edits go into this copy and do not
            // touch PubCommData.CurrentUser until a save succeeds.
            var currUser = JsonConvert.DeserializeObject<t_user>(JsonConvert.SerializeObject(PubCommData.CurrentUser));
            NickName = currUser.Nickname;
            Sex = currUser.Sex;
            Country = currUser.Country;
            Ftp = currUser.FTP;
            Weight = currUser.Weight;
            MaxHeartRate = currUser.MaxHeartRate;
            BicycleWeight = currUser.BicycleWeight;
            WheelDiameter = currUser.WheelDiameter;
            Contact = currUser.Contact;
            ContactPhone = currUser.ContactPhone;
            ContactAddress = currUser.ContactAddress;
            Sensitivity = currUser.Sensitivity;
            Countrys.AddRange(GetCountrys());

            // A blank WxHeadImg leaves HeadImg null rather than building a Uri from it.
            if (!string.IsNullOrWhiteSpace(currUser.WxHeadImg))
            {
                HeadImg = new BitmapImage(new Uri(currUser.WxHeadImg));
            }

            // The captured currUser persists across clicks, so each save starts from the values of
            // the previous attempt.
            SaveCommand = new DelegateCommand(async () =>
            {
                currUser.Nickname = NickName;
                currUser.Sex = Sex;
                currUser.Country = Country;
                currUser.FTP = Ftp;
                currUser.Weight = Weight;
                currUser.MaxHeartRate = MaxHeartRate;
                currUser.BicycleWeight = BicycleWeight;
                currUser.WheelDiameter = WheelDiameter;
                // Null contact fields are sent as empty strings. The numeric and other fields are
                // copied as they are.
                currUser.Contact = Contact ?? "";
                currUser.ContactPhone = ContactPhone ?? "";
                currUser.ContactAddress = ContactAddress ?? "";
                currUser.Sensitivity = Sensitivity;
                
                // UriSource.LocalPath turns the file Uri built in UploadImgCommand back into a
                // plain file path.
                var rs = await _userService.UpdateAndSync(currUser, image != null ? image.UriSource.LocalPath : "");
                // On failure the error is shown and the shared user stays as it was. currUser
                // keeps the edited values, so a retry sends them again.
                if (!rs.result)
                {
                    ShowErrMsg(rs.errMsg);
                    return;
                }
                // A fresh copy is stored, so later edits to currUser cannot reach the shared user
                // without another successful save.
                PubCommData.CurrentUser = JsonConvert.DeserializeObject<t_user>(JsonConvert.SerializeObject(currUser));
                // Other views subscribed to this event can re-read PubCommData.CurrentUser.
                EventAggregator.GetEvent<UpdateUserInfoEvent>().Publish();
                ShowMsg(GetLang("Common.UpdateSuccessful"),"",true);
            });

            UploadImgCommand = new DelegateCommand(() =>
            {
                var openFileDialog = new OpenFileDialog();
                // Only .bmp and .jpg files are offered in the dialog.
                openFileDialog.Filter = "图像文件(*.bmp, *.jpg)|*.bmp;*.jpg";
                if (openFileDialog.ShowDialog() == true)
                {
                    // The picture shows at once but is uploaded only when Save runs.
                    image = new BitmapImage(new Uri(openFileDialog.FileName));
                    HeadImg = image;
                }
            });

            CancelCommand = new DelegateCommand(() =>
            {
                MainWindow.getInstance().Switch("my");
            });
        }

        /// <summary>
        /// Reads the embedded resource into a byte array sized to the stream length, decodes it as
        /// UTF-8 and parses it as a JSON array. It then takes the "country" string of each element
        /// in order. If the resource is missing, the list is empty and the country picker has no
        /// entries.
        /// </summary>
        private List<string> GetCountrys()
        {
            var res = new List<string>();
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Rhino.ZalriTra.Resources.country-by-abbreviation.json");
            if (stream != null)
            {
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                stream.Close();
                var jArray = JArray.Parse(Encoding.UTF8.GetString(bytes));
                foreach (var item in jArray)
                {
                    res.Add(item.Value<string>("country"));
                }
            }
            return res;
        }
    }
}
