using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    public partial class CustomWorkoutsView : View
    {
        public CustomWorkoutsView(string origin)
        {
            // InitializeComponent must run first, because it auto-wires the CustomWorkoutsViewModel
            // as DataContext.
            InitializeComponent();
            (DataContext as ViewModels.CustomWorkoutsViewModel).Origin = origin;
        }

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {
            // A null workout opens the editor empty, for a new one.
            (DataContext as ViewModels.CustomWorkoutsViewModel).EditCommand.Execute(null);

        }
    }
}
