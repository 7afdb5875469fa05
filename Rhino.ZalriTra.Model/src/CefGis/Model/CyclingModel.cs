/*
 * Lists the riding modes, numbered 0 to 4, from single ride to global cycling.
 */
using System;

namespace Rhino.ZalriTra.CefGis.Model
{
    public enum CyclingModel
    {
        Single = 0,
        Online = 1,
        Review = 2,
        Competition = 3,
        GlobalCycling = 4,
    }
}
