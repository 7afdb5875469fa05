/*
 * Modes for sending ride data, each given an explicit value from 0 to 3.
 */
namespace Rhino.ZalriTra.CefGis.Model
{
    public enum SendDataMode
    {
        Freedom = 0,

        Resistance = 1,

        Track = 2,

        //速度按路线坡度计算
        Server = 3
    }
}
