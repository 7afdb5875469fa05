/*
 * Replays a rider from saved record lines, one TargetData.Write line per tick. It turns a replay
 * tick into an OutUser carrying the previous and next distances and the route point at the next
 * distance.
 */
using GeoJSON.Net.Geometry;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;

namespace Rhino.ZalriTra.CefGis.Model.RiderModels
{
    public class ReviewRiderModel:BaseRider
    {
        public override RiderType riderType =>RiderType.Review;

        public GeographicPosition Point { get; set; }
        public string[] record { get; set; }

        public OutUser GetOutUser(int ticks, TurfHelper turfHelper)
        {
            // Ticks count from 1, so tick n reads line n-1, and ticks at or past the end stay on
            // the last line. At tick 0, data stays null; this works only because NextDistance
            // takes its ticks == 0 branch.
            TargetData data = null;
            if (ticks >= record.Length)
            {
                data = TargetData.Read(record[record.Length - 1]);
            }
            else if (ticks > 0)
            {
                data = TargetData.Read(record[ticks - 1]);
            }

            double preDistance = ticks == 1 || ticks == 0 ? 0 : ticks > record.Length ? TargetData.Read(record[record.Length - 1])._Distance : TargetData.Read(record[ticks - 2])._Distance;

            OutUser outUser = new OutUser
                {
                    UserId = this.UserId,
                    InMapId = this.InMapId,
                    PreDistance = preDistance,
                    NextDistance = ticks == 0 ? 0 : data._Distance,//回看起始距离为0， 有数据那么记录中的数据就是骑手的下一个位置
                    NickName = this.NickName,
                    WxHeadImg = this.WxHeadImg,
                };
            outUser.Point = turfHelper.Along(outUser.NextDistance);

            return outUser;
        }
    }
}
