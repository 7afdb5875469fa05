/*
 * Lets the user attach one image to a slot or remove it, handing the storage work to a
 * RoomShowImgViewModel taken from the data context once the view has loaded. A click on an empty
 * slot opens a file picker for jpg, png or jpeg files, reads the whole file into memory and passes
 * the bytes to the view model. Hovering shows a remove control, and a confirmed click on it asks
 * the view model to delete the image.
 */
using Microsoft.Win32;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.ViewModels;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// RoomShowImgItemView.xaml 的交互逻辑
    /// </summary>
    public partial class RoomShowImgItemView : View
    {
        private RoomShowImgViewModel ViewModel;
        public RoomShowImgItemView()
        {
            InitializeComponent();


            //初始化ViewModel
            this.Loaded += RoomShowImgItemView_Loaded;
        }

        private void RoomShowImgItemView_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured on Loaded; the mouse handlers below use this reference and so rely on
            // Loaded having run with a view model bound.
            this.ViewModel = this.DataContext as RoomShowImgViewModel;
        }

        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A slot that already holds an image ignores the click, so replacing an image means
            // removing it first.
            if (ViewModel.HasImg)
            {
                return;
            }


            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.DefaultExt = ".jpg"; openFileDialog.Filter = "图片|*.jpg;*.png;*.jpeg";
            if (openFileDialog.ShowDialog() == true)
            {
                using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized to the whole file and filled in one Read call before the
                    // bytes are handed on.
                    byte[] content = new byte[fs.Length];
                    fs.Read(content, 0, content.Length);

                    ViewModel.SaveImg(content);
                }
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            removeWrap.Visibility = Visibility.Visible;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            removeWrap.Visibility = Visibility.Collapsed;
        }

        private void RemoveBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var confirmRes = this.ShowConfirmMsg("确认要删除吗？");
            if (!confirmRes)
            {
                return;
            }


            ViewModel.DeleteImg();
        }
    }
}
