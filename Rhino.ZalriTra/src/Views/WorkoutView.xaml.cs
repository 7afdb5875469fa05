/*
 * Shows one training plan's detail, with the plan given to the constructor as the binding source.
 * The thumbnail is loaded by plan id only when a local thumbnail path is set. The favourite
 * control gets the plan id, and the video icon appears only when there is a preview link. Clicking
 * the image calls CloseRight(false), and the start button begins training with the plan.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// Interaction logic for WorkoutView.xaml
    /// </summary>
    public partial class WorkoutView : View
    {
        private TrainingPlanData currDataModel;

        public int sfsc;


        public WorkoutView(TrainingPlanData model)
        {
            this.currDataModel = model;
            // Set before InitializeComponent, so elements created from the XAML inherit the plan
            // as their binding source.
            this.DataContext = model;
            this.InitializeComponent();

            if (!string.IsNullOrEmpty(currDataModel.ThumbnailLocal))
            {
                img.Source = GetImage(currDataModel.id);
            }

            ImgSC.Id = model.id;
            this.videoIco.Visibility = string.IsNullOrWhiteSpace(model.VideoPreviewLink) ? Visibility.Collapsed : Visibility.Visible;
            this.Loaded += UcWorkOutInfo_Loaded;
        }
        /// <summary>
        /// 加载时给控件宽度赋值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcWorkOutInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the column width to 940 each time the view is loaded.
            gdc1.Width = 940;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.CloseRight(false);
        }

        private void Border_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The button is made unable to take focus before training starts with the plan held
            // since construction.
            btnStart.Focusable = false;
            StartTrain(currDataModel);
        }

    }
   
}
