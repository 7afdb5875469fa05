/*
 * Hosts the plan section: radio buttons choose which plan page fills the main grid, and a
 * navigation event can pick a tab by URL. The page for the checked button is created fresh into
 * gdMain each time, replacing the previous one. The navigation subscription is held in a token and
 * disposed when the view unloads.
 */
using Prism.Events;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlanMainView.xaml 的交互逻辑
    /// </summary>
    public partial class PlanMainView : View
    {
        /// <summary>
        /// Kept so the FirstNavEvent handler can be removed in the Unloaded handler.
        /// </summary>
        private SubscriptionToken sub;
        public PlanMainView()
        {
            InitializeComponent();
            sub = EventAggregator.GetEvent<FirstNavEvent>().Subscribe((url) =>
            {
                if (url.Split('/').Length==0)
                {
                    return;
                }
                // Only these two exact paths select a tab; any other URL is ignored and the
                // current tab stays.
                switch (url)
                {
                    case "/xljh/wdjh":
                        myJoin.IsChecked = true;
                        break;
                    case "/xljh/syjh":
                        official.IsChecked = true;
                        break;
                }
            }, ThreadOption.UIThread);
            // Checking the default tab after the subscription is set up raises Checked, so the
            // official plan page is already showing on first display.
            official.IsChecked = true;
            this.Unloaded += PlanMainView_Unloaded;
        }

        private void PlanMainView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposing the token unsubscribes, so a later FirstNavEvent no longer reaches a view
            // that has been taken off screen.
            sub.Dispose();
        }

        private void rbwdxl_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button's x:Name picks the page, so the case labels must match the names
            // given in XAML.
            string name = (sender as RadioButton).Name;
            // Clearing first keeps exactly one page in the grid, and each switch builds a new page
            // instead of reusing the old one.
            this.gdMain.Children.Clear();

            switch (name)
            {
                case "official":

                    var trainPlanView = new PlanOfficialView();
                    this.gdMain.Children.Add(trainPlanView);
                    break;

                case "custom":
                    var customPlanView = new CustomPlanView("训练计划");
                    this.gdMain.Children.Add(customPlanView);
                    break;

                case "xlhg":
                    var lshgView = new TrainHistorysView();
                    this.gdMain.Children.Add(lshgView);
                    break;

                case "myJoin":
                    var myPlan = new MyPlanView();
                    this.gdMain.Children.Add(myPlan);
                    break;

                default:
                    break;
            }
        }
    }
}
