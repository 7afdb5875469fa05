/*
 * Shows one plan entry as a thumbnail and raises SelectOK with its data when clicked. Every
 * DataContext change caches the new value as TrainingPlanData. Any other value hides the control,
 * while a match shows it and reloads the image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// ucPlanWeekOne.xaml 的交互逻辑
    /// </summary>
    public partial class ucPlanWeekOne : View
    {
        public event EventHandler SelectOK = null;
        Model.TrainingPlanData currDataModel;

        public ucPlanWeekOne()
        {
            InitializeComponent();
            this.Loaded += UcPlanWeekOne_Loaded;
            this.DataContextChanged += UcPlanWeekOne_DataContextChanged;
        }

        private void UcPlanWeekOne_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            currDataModel = this.DataContext as Model.TrainingPlanData;
            if (currDataModel == null)
            {
                this.Visibility = Visibility.Hidden;
                return;
            }
            this.Visibility = Visibility.Visible;
            this.Load();

        }

        private void UcPlanWeekOne_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Load()
        {
            // The image is set only when a local thumbnail path is present; otherwise img.Source
            // is not touched.
            if (this.currDataModel == null || String.IsNullOrWhiteSpace(currDataModel.ThumbnailLocal))
            {
                return;
            }
            img.Source = GetImage(currDataModel.id);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.SelectOK != null)
            {
                // The sender is the DataContext, not this control, so handlers receive the clicked
                // entry's data directly.
                this.SelectOK(this.DataContext, e);
            }

        }
    }
}
