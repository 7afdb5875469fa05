using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra
{
    /// <summary>
    /// WhiteBoard.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoard : Window
    {
        /// <summary>
        /// The ResizeMode argument is applied as given, whatever its name suggests.
        /// </summary>
        public WhiteBoard(int width, int height, ResizeMode NoResize)
        {
            Width = width;
            Height = height;
            ResizeMode = NoResize;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
    }
}
