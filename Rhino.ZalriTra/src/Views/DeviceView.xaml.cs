/*
 * Shows one ANT device as a card whose visual state follows the device's connection state, plus
 * hover states. The view model reports each state change through a callback that switches the
 * named visual state on the UI thread. Mouse enter and leave then add a hover look on top of the
 * current state.
 */
using Rhino.ZalriTra.Devices;
using Rhino.ZalriTra.Devices.ANT;
using Rhino.ZalriTra.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// DeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceView : View
    {
        /// <summary>
        /// Built in the constructor around the passed device; it is the object that raises the
        /// state callbacks.
        /// </summary>
        private DeviceViewModel ViewModel;
        private AntConnector antConnector;
        public AbstractAntDevice device;
        public DeviceView(AntConnector connector, AbstractAntDevice device)
        {
            this.InitializeComponent();
            // The callback can be raised off the UI thread, so it goes through Dispatcher.Invoke,
            // and any exception from that call is swallowed, so a failed state change leaves the
            // card as it was.
            ViewModel = new DeviceViewModel(device, (state) =>
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        _ = VisualStateManager.GoToState(this, $"{state}", false);
                    });
                }
                catch
                {
                }
            });
            // The state name must match an x:Name in the "State" group: Disconnected, Connecting,
            // Connected or Searching.
            _ = VisualStateManager.GoToState(this, $"{device.State}", false);
            this.DataContext = ViewModel;

            antConnector = connector;

            this.device = device;
            // The hover handlers are wired in code after the first GoToState, so a hover check
            // always finds a current state set.
            this.MouseEnter += this.DeviceView_MouseEnter;
            this.MouseLeave += this.DeviceView_MouseLeave;
        }
        private void DeviceView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving always goes to NormalHover, whatever the connection state.
            VisualStateManager.GoToState(this, "NormalHover", false);
        }

        private void DeviceView_MouseEnter(object sender, MouseEventArgs e)
        {
            this.MouseOverChecks();
        }

        private void MouseOverChecks()
        {
            // Reads the current state of the "State" group, which the callback keeps in step with
            // the device.
            VisualState currentState = State.CurrentState;



            // Only Disconnected and Connected have hover looks, so hovering over a Connecting or
            // Searching card changes nothing.
            if (currentState.Name == $"{DeviceState.Disconnected}")
            {
                VisualStateManager.GoToState(this, "DisconnectedHover", false);
            }
            else if (currentState.Name == $"{DeviceState.Connected}")
            {
                VisualStateManager.GoToState(this, "ConnectedHover", false);
            }
        }
    }
}
