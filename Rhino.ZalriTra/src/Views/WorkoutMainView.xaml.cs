using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Prism.Ioc;

namespace Rhino.ZalriTra.Views
{
    public partial class WorkoutMainView : View
    {
        Storyboard sb1;
        Storyboard sb2;

        Prism.Events.SubscriptionToken sub;

        /// <summary>
        /// Passed to FavoriteWorkoutsView when the My workouts tab is built; the FirstNavEvent
        /// handler replaces it with the other value.
        /// </summary>
        private string myWorkoutType = "我的收藏";

        public WorkoutMainView()
        {
            InitializeComponent();
            this.Loaded += UserControl_Loaded;
            this.Unloaded += XLKC_Unloaded;

            // UIThread delivery lets the handler touch rbMyWorkout. The value must be set before
            // IsChecked, because checking raises rbwdxl_Checked, which reads it. The tab is
            // unchecked first, so an already checked tab raises Checked too and is rebuilt.
            sub = EventAggregator.GetEvent<FirstNavEvent>().Subscribe((url) =>
            {
                if (url == "/xlkc/wdkc")
                {
                    myWorkoutType = "我的创建";
                    rbMyWorkout.IsChecked = false;
                    rbMyWorkout.IsChecked = true;
                }
            }, Prism.Events.ThreadOption.UIThread);

            // Runs in the constructor, so a rider whose FTP is zero or less gets the FTP panel
            // before the view loads. A null user skips this.
            var user = PubCommData.CurrentUser;
            if (user != null && user.FTP <= 0)
            {
                FtpSettingView view = Container.Resolve<FtpSettingView>();
                OpenRight(view, new Thickness(0, 260, 0, 240));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if either key is absent.
            sb1 = this.FindResource("Storyboard1") as Storyboard;
            sb2 = this.FindResource("Storyboard2") as Storyboard;
            
            Console.WriteLine("loaded");
            // Checking the first tab raises rbwdxl_Checked, which builds the workout list; if it
            // is already checked, no event is raised.
            rbWorkoutList.IsChecked = true;
        }

        private void XLKC_Unloaded(object sender, RoutedEventArgs e)
        {
            // The token is released here but taken only in the constructor.
            sub.Dispose();
        }

        private void rbwdxl_Checked(object sender, RoutedEventArgs e)
        {
            // Every tab switch leaves room detail mode and builds a fresh child view, so no list
            // keeps its state across switches.
            gdDetail.Children.Clear();
            gdDetail.Visibility = Visibility.Collapsed;
            var cName = (sender as RadioButton).Name;
            gdMain.Visibility = Visibility.Visible;
            gdMain.Children.Clear();
            // Cases match the RadioButton x:Name; a name with no case leaves gdMain empty.
            switch (cName)
            {
                case "rbWorkoutList":
                    var view = new AllWorkoutsView();
                    gdMain.Children.Add(view);
                    break;
                case "rbMyWorkout":
                    var favorite = new FavoriteWorkoutsView(myWorkoutType);
                    gdMain.Children.Add(favorite);
                    break;
                case "rbCustomWorkout":
                    var customWorkout = new CustomWorkoutsView("训练课程");
                    gdMain.Children.Add(customWorkout);
                    break;
                case "rbPlanList":
                    var planView = new PlanOfficialView();
                    gdMain.Children.Add(planView);
                    break;
                case "rbCustomPlan":
                    var planCustomView = new CustomPlanView("训练计划");
                    gdMain.Children.Add(planCustomView);
                    break;
                case "rbTrainHistory":
                    var history = new TrainHistorysView();
                    gdMain.Children.Add(history);
                    break;
                case "myJoin":
                    var joinPlanView = new MyPlanView();
                    gdMain.Children.Add(joinPlanView);
                    break;
                case "allRooms":
                    gdMain.Children.Add(new RoomListView(this, "all"));
                    break;
                case "joinedRooms":
                    gdMain.Children.Add(new RoomListView(this, "join"));
                    break;
                case "myRooms":
                    gdMain.Children.Add(new MyRoomsView(this));
                    break;

                case "customWorkout":
                    var roomCustomWorkout = new CustomWorkoutsView("功率房课程");
                    gdMain.Children.Add(roomCustomWorkout);
                    break;
                case "customPlan":
                    var roomPlanCustomView = new CustomPlanView("功率房计划");
                    gdMain.Children.Add(roomPlanCustomView);
                    break;
            }


        }

        private void KCDetail_MouseSelect(object sender, EventArgs e)
        {
            // sb2 stays null until Loaded has run.
            if (sb2 != null)
            {
                sb2.Begin();
            }
        }

        public void GotoDetail(Room room)
        {
            // The list is hidden, not cleared, so it stays behind the detail until another tab is
            // checked.
            gdMain.Visibility = Visibility.Collapsed;
            gdDetail.Children.Clear();
            gdDetail.Visibility = Visibility.Visible;
            var detail = new RoomDetailView(room);
            gdDetail.Children.Add(detail);
        }
    }
}
