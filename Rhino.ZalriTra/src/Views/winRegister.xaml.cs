/*
 * A window that closes itself when its grid gets a left mouse press, or when either the rbSub or
 * the rbSub1 radio button becomes checked.
 */
using System.Windows;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// winRegister.xaml 的交互逻辑
    /// </summary>
    public partial class winRegister : Window
    {
        public winRegister()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MouseLeftButtonDown bubbles, so a press on any child of the grid that does not handle
        /// the event also closes the window.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void rbSub1_Checked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void rbSub_Checked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
