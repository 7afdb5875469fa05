using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    public partial class CustomWorkoutsView : View
    {
        public CustomWorkoutsView(string origin)
        {
            // InitializeComponent must run first, because it creates the CustomWorkoutsViewModel
            // declared as DataContext in XAML.
            InitializeComponent();
            (DataContext as ViewModels.CustomWorkoutsViewModel).Origin = origin;
        }

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
