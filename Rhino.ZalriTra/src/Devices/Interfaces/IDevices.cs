namespace Rhino.ZalriTra.Devices.Interfaces
{
    public interface ISpeedDevice
    {
        /// <summary>
        /// km/h.
        /// </summary>
        double Speed { get; }
    }

    public interface IPowerDevice
    {
        /// <summary>
        /// Watts; -1 when there is no reading.
        /// </summary>
        int Power { get; }
    }

    public interface ICadenceDevice
    {
        /// <summary>
        /// rpm; -1 when there is no reading.
        /// </summary>
        int Cadence { get; }
    }

    public interface IHeartRateDevice
    {
        /// <summary>
        /// bpm; -1 when there is no reading.
        /// </summary>
        int HeartRate { get; }
    }

    public interface IRequiresRiderWeight
    {
        /// <summary>
        /// kg.
        /// </summary>
        double RiderWeight { get; set; }
    }
}
