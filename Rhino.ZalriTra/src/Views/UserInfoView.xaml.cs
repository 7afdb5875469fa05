/*
 * Hosts one of three sub-views in the grid gdMain, chosen by which radio button is checked, and
 * checks rbzh on load so ProfileView shows first. Each check clears the grid and adds a new
 * instance of the matching view; a button with any other name just leaves the grid empty.
 * ProfileView receives Close so it can shut the hosting window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// UserInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoView : View
    {
        public UserInfoView()
        {
            InitializeComponent();
            this.Loaded += UserInfo_Loaded;
        }
    
        private void UserInfo_Loaded(object sender,RoutedEventArgs e)
        {
            rbzh.IsChecked = true;
        }
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            gdMain.Children.Clear();
            switch ((sender as RadioButton).Name)
            {
                case "rbzh":
                    ProfileView upw = new ProfileView(Close);
                    gdMain.Children.Add(upw);
                    break;
                case "rbsz":
                    ucSetting usz = new ucSetting();
                    gdMain.Children.Add(usz);
                    break;
                case "rbzc":
                    SupportView bz = new SupportView();
                    gdMain.Children.Add(bz);
                    break;
                default:
                    break;
            }

        }
        private void Close()
        {
            // Close does nothing unless this view is the direct content of a Window.
            if (this.Parent is Window)
            {
                (this.Parent as Window).Close();
            }
        }
    }
}
