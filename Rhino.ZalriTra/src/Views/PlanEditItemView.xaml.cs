/*
 * One slot of a plan editor that is either empty, showing an add button, or holding a
 * TrainingPlanData shown in the inner plan element. Setting DataContext drives everything: the
 * change handler swaps visibility and caches the model, the add button sets it from a workout
 * picked in a side dialog, and the remove button clears it to null. The remove overlay appears on
 * hover only while a model is cached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlanEditItemView.xaml 的交互逻辑
    /// </summary>
    public partial class PlanEditItemView : View
    {
        Model.TrainingPlanData model;
        public PlanEditItemView()
        {
            InitializeComponent();
            this.DataContextChanged += TrainingPlanEditItemView_DataContextChanged;
        }

        /// <summary>
        /// A DataContext that is neither null nor TrainingPlanData leaves the slot's visibility and
        /// the cached model unchanged.
        /// </summary>
        private void TrainingPlanEditItemView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                this.addBtn.Visibility = Visibility.Visible;
                this.plan.Visibility = Visibility.Hidden;
                this.model = null;
                return;
            }
            if (this.DataContext is Model.TrainingPlanData)
            {
                this.addBtn.Visibility = Visibility.Hidden;
                this.plan.Visibility = Visibility.Visible;
                this.model = this.DataContext as Model.TrainingPlanData;
                this.plan.DataContext = this.DataContext;
            }
        }

        private void AddBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dlg = new SelectWorkoutDialog((workout) =>
            {
                // Assigning the picked workout reruns the DataContext handler, which shows the
                // plan and hides the add button.
                this.DataContext = workout;
                this.CloseRight(false);
            });
            this.OpenRight(dlg);
        }

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.model != null)
            {
                this.removeGrid.Visibility = Visibility.Visible;
            }
        }

        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.model != null)
            {
                this.removeGrid.Visibility = Visibility.Hidden;
            }
        }

        private void RemoveBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Setting null returns the slot to its empty state through the DataContext handler.
            // The overlay is hidden here because MouseLeave no longer acts once the model is null.
            this.DataContext = null;
            this.removeGrid.Visibility = Visibility.Hidden;
        }
    }
}
