/*
 * Shows one tile per discovered ANT device and keeps the tiles in step with the connector's device
 * list. A one-second timer runs only while the view is visible. On each tick, refreshView moves
 * onto the UI thread, adds tiles for new devices, and drops tiles for duplicate heart-rate devices
 * and for devices that are gone. It then updates the receiver status text, the status colour and
 * the loading image. A single shared instance is created lazily through Instance().
 */
using Prism.Events;
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.Model.Enum;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// Interaction logic for DevicesView.xaml
    /// </summary>
    public partial class DevicesView : View
    {
        private static DevicesView instance = null;
        public AntConnector antConnector;

        public DevicesView()
        {
            InitializeComponent();
            // The connector is shared, and every refresh reads its discoveredDevices list.
            antConnector = Devices.ANT.AntConnector.Instance();

            ColumnDefinition_menuCol.Width = new GridLength(1, GridUnitType.Star);

            // The storyboard starts at construction, whether or not the view is visible yet.
            sb = FindResource("Storyboard1") as Storyboard;
            sb.Begin();

            // Subscribing here does not start the timer; Control_IsVisibleChanged starts and stops
            // it.
            updateTimer.Elapsed += updateTimer_Elapsed;

        }

        #region temporary members



        public DateTime ss_lastActivity;

        #endregion

        /// <summary>
        /// The instance is built on the first call, and later calls return that same instance.
        /// </summary>
        public static DevicesView Instance()
        {
            if (instance == null)
            {
                instance = new DevicesView();
            }
            return instance;
        }

        private List<DeviceView> devices = new List<DeviceView>();

        /// <summary>
        /// The 1000 ms interval sets how often tiles and receiver status refresh. Elapsed fires off
        /// the UI thread.
        /// </summary>
        private System.Timers.Timer updateTimer = new System.Timers.Timer(1000);
        private delegate void UpdateUIDelegate();

        Storyboard sb;

        void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Non-bool values are ignored. True starts the refresh and false stops it, so a hidden
            // view does no work.
            if (e.NewValue is bool && (bool)e.NewValue)
                EnableDisplayUpdate();
            else if (e.NewValue is bool)
                DisableDisplayUpdate();
        }

        private void EnableDisplayUpdate()
        {
            updateTimer.Start();
        }

        private void DisableDisplayUpdate()
        {
            updateTimer.Stop();
        }

        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)

        {
            refreshView();
        }

        private void ListBox_statusPanelHolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        public enum panelState
        {
            RecordDisplay,
            RaceFactory,
            Config,
            Racing,
            PostRaceDisplay,
            PostRaceResults,
            ScreenSaverRecordDisplay
        };
        public panelState PanelState;

        public void refreshView()
        {
            // Invoke is needed because the timer fires on a worker thread and the tiles belong to
            // the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                for (int j = 0; j < antConnector.discoveredDevices.Count; j++)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        var item = antConnector.discoveredDevices[j];
                        // A heart-rate device is dropped when another discovered device has the
                        // same device number. For example, with two entries whose number is 12,
                        // both are flagged: an existing tile is removed and no new tile is added.
                        bool delete = antConnector.discoveredDevices.Count(d => d.searchProfile.deviceNumber == item.searchProfile.deviceNumber) > 1 && item.Sensor == SensorType.HeartRate;

                        bool hasTile = false;

                        foreach (DeviceView tile in gdDevices.Children)
                        {
                            if (tile.device == item)
                            {
                                hasTile = true;
                                if (delete)
                                {
                                    // Removing inside the foreach works only because the break
                                    // follows at once, so enumeration stops before the collection
                                    // changes again.
                                    gdDevices.Children.Remove(tile);
                                }
                                break;
                            }
                        }

                        if (!hasTile && !delete)
                        {
                            gdDevices.Children.Add(new DeviceView(antConnector,item));
                        }    
                    }
                }
                
                // This walks backwards so that removing a tile does not shift the indexes still to
                // be visited.
                for (int i = gdDevices.Children.Count - 1; i >= 0; i--)
                {
                    var tile = gdDevices.Children[i] as DeviceView;
                    if (!antConnector.discoveredDevices.Any(d => d == tile.device))
                    {
                        gdDevices.Children.Remove(tile);
                    }
                }

                // The count shown is the number of tiles left after both passes.
                txtDrive.Text = gdDevices.Children.Count.ToString();
                txtANT.Text = antConnector.IsAvailable ? GetLang("Devices.ReceiverWorking") : GetLang("Devices.ReceiverNotWorking");
                imgLoad.Visibility = antConnector.IsAvailable ?  Visibility.Visible : Visibility.Collapsed;

                if (antConnector.IsAvailable)
                    txtANT.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f93086"));
                else
                    txtANT.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCBEC0"));
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only connected devices are asked for their production information.
            foreach (var x in antConnector.discoveredDevices.Where(d => d.State == DeviceState.Connected))
            {
                Console.WriteLine(x.GetProductionInformation());
            }
        }
    }
}
