/*
 * When the control becomes visible, it asks UserService for a bind QR code. On success, the
 * returned data is loaded as the image in imgQrCode. Otherwise hasBindPanel is shown and
 * unBindPanel is collapsed.
 */
using Prism.Events;
using Rhino.ZalriTra.Services;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// 目前技术支持
    /// </summary>
    public partial class SupportView : View
    {
        public SupportView()
        {
            InitializeComponent();
            // Because this handler is tied to IsVisibleChanged, the QR code is requested again
            // every time the view is shown, not once at construction.
            IsVisibleChanged += UcSupport_IsVisibleChanged;
        }
        private async void UcSupport_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so only the change to visible triggers the request; hiding
            // the view does nothing.
            if ((bool)e.NewValue)
            {
                var result = await new UserService().GetBindQrCode();
                if (result.result)
                {
                    // result.data is turned into text and used as an absolute URI, from which the
                    // BitmapImage loads the QR picture.
                    imgQrCode.Source = new BitmapImage(new Uri(result.data.ToString()));
                }
                else
                {
                    hasBindPanel.Visibility = Visibility.Visible;
                    unBindPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnBind_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        private void ImgClose_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           
        }
    }
}
