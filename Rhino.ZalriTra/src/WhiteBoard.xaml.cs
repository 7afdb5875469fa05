/*
 * Builds a borderless window sized by the caller, centered on screen, hidden from the taskbar,
 * with the caller's resize mode.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra
{
    /// <summary>
    /// WhiteBoard.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoard : Window
    {
        public WhiteBoard(int width, int height, ResizeMode resizeMode)
        {
            Width = width;
            Height = height;
            ResizeMode = resizeMode;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Runs after the property assignments, so any of these properties also set in the XAML
            // take the XAML value.
            InitializeComponent();
        }
    }
}
