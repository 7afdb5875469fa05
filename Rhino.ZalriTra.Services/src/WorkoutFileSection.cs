/*
 * Enumerates workout file sections, valued 0 to 7 in order; NoChange's explicit 6 matches implicit
 * numbering.
 */
using System.Xml.Serialization;

namespace Rhino.ZalriTra.Services
{
    enum WorkoutFileSection
    {
        None = 0,
        Header,
        Data,
        Text,
        Interval,
        Mode,
        NoChange = 6,
        PeakPowerPhaseTarget,
    }
}
