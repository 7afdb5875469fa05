/*
 * Ride lifecycle states; Cycling and Stop take the implicit values 1 and 2.
 */
namespace Rhino.ZalriTra.CefGis.Model
{
    public enum CyclingStateEnum
    {
        Prepare=0,

        Cycling,

        Stop
    }
}
