namespace Rhino.ZalriTra.Devices
{
    /// <summary>
    /// State of a discovered device. Disconnected, Connecting and Connected are also the names of
    /// DeviceView's visual states.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// Found by the scan (or let go by the user); no channel of its own.
        /// </summary>
        Disconnected,
        /// <summary>
        /// Its channel is open and waits for the first page.
        /// </summary>
        Connecting,
        /// <summary>
        /// Its pages arrive and are decoded.
        /// </summary>
        Connected,
        /// <summary>
        /// It went out of range while connected; its channel searches for it again.
        /// </summary>
        Searching
    }
}
