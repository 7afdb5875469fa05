/*
 * Shows a modal window with three choices. The static cindex records which choice closed it: 0 for
 * bdNo, 1 for bddiscard and 2 for bdYES. Only bdYES sets a true dialog result, so callers that
 * need to tell the other two apart must read cindex.
 */
using System.Windows;

namespace Rhino.ZalriTra
{
    /// <summary>
    /// WindowsOne.xaml 的交互逻辑
    /// </summary>
    public partial class WindowsOne : Window
    {
       public static int cindex = 0;
        public WindowsOne()
        {
            InitializeComponent(); 
        }
  

        /// <summary>
        /// No owner is set, so the dialog is not tied to any other window.
        /// </summary>
        public static bool? Show() { 
            WindowsOne msgBox = new WindowsOne(); 
            return msgBox.ShowDialog();
        }
         
        private void Border_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // The element's Name selects the branch; a click from an element with any other name
            // does nothing and leaves the dialog open.
            string name = (sender as FrameworkElement).Name;
            switch (name)
            {
                case "bdNo":
                    cindex = 0;
                    DialogResult = false;
                    Close();
                    break;
                case "bddiscard":
                    cindex = 1;
                    DialogResult = false;
                    Close();
                    break;
                case "bdYES":
                    cindex = 2;
                    DialogResult = true;
                    Close();
                    break;
            }
        }
    }
}
