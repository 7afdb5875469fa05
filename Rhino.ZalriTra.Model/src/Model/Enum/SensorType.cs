/*
 * Sensor kinds; None is 0 and the rest count up in declared order, so Power is 3.
 */
using System;

namespace Rhino.ZalriTra.Model.Enum
{
    public enum SensorType
    {
        None = 0,
        Cadence,
        HeartRate,
        Power,
        Speed,
        SpeedCadence,
        Trainer,
        VirtualPower
    }
}
