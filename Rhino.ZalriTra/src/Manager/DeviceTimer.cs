using System.Diagnostics;

namespace Rhino.ZalriTra.Manager
{
    /// <summary>
    /// A deadline polled by a loop. Start moves the deadline on from the previous one, so ticks
    /// keep their rhythm however late they are handled; Restart counts from now.
    /// </summary>
    public class DeviceTimer
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long? _deadline;

        public void Start(int milliseconds)
        {
            _deadline = (_deadline ?? _clock.ElapsedMilliseconds) + milliseconds;
        }

        public void Restart(int milliseconds)
        {
            _deadline = _clock.ElapsedMilliseconds + milliseconds;
        }

        public bool IsTimeout()
        {
            return _deadline != null && _clock.ElapsedMilliseconds >= _deadline;
        }
    }
}
