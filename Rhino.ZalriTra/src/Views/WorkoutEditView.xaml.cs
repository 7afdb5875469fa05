/*
 * Hosts a workout editor whose code-behind keeps an inner scroll viewer sized to its grid and lets
 * the mouse wheel scroll it from over the data grid.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Rhino.ZalriTra.Model.WorkoutData;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// WorkoutEditView.xaml 的交互逻辑
    /// </summary>
    public partial class WorkoutEditView : View
    {
        public WorkoutEditView()
        {
            InitializeComponent();

         
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void CbPublic_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Moves the outer viewer by the wheel delta, so a positive Delta from wheeling up
            // lowers the offset; the event is not marked handled.
            this.sv.ScrollToVerticalOffset(this.sv.VerticalOffset - e.Delta);
        }

        private void gd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the viewer a fixed 68 shorter than the grid's rendered height each time the
            // grid resizes.
            this.sv.Height = this.gd.ActualHeight - 68;
        }
    }
}
