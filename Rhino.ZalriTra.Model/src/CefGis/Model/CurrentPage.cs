/*
 * Identifies the shown page, with fixed values from 0 (index) to 5 (cycling).
 */
namespace Rhino.ZalriTra.CefGis.Model
{
    public enum CurrentPage
    {
        index = 0,
        list = 1,
        detial = 2,
        review = 3,
        competition = 4,
        cycling = 5
    }
}
