/*
 * Builds the OutUser snapshot that places an online rider on the map. For the local rider, the
 * distances passed in are converted to a point with turfHelper.Along, and the marker only moves
 * forward while the state is Cycling. For every other rider, the values already stored on the
 * model are copied without any calculation.
 */
using GeoJSON.Net.Geometry;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;

namespace Rhino.ZalriTra.CefGis.Model.RiderModels
{
    public class OnlineRiderModel:BaseRider
    {
        public override RiderType riderType => RiderType.Online;


        /// <summary>
        /// For riders other than the local one, PreDistance and Point are returned unchanged, so
        /// whatever sets them decides where those riders appear.
        /// </summary>
        public double PreDistance { get; set; }
        public GeographicPosition Point { get; set; }

        /// <summary>
        /// For the local rider the position is computed from the supplied distances; other riders
        /// use their last received values.
        /// </summary>
        public OutUser GetOutUser(double preDistance,double currentDistance, TurfHelper turfHelper, CyclingStateEnum cyclingState)
        {
            if (IsSelf)
            {
                OutUser result = new OutUser
                {
                    NickName = this.NickName,
                    WxHeadImg = this.WxHeadImg,
                    UserId = this.UserId,
                    InMapId = this.InMapId,
                    PreDistance = preDistance,
                    NextDistance = currentDistance,
                    Point = turfHelper.Along(currentDistance),
                };
                // Anything but riding keeps the marker at the previous distance instead of moving
                // it forward.
                if(cyclingState != CyclingStateEnum.Cycling)
                {
                    // Both NextDistance and Point fall back to preDistance, so PreDistance equals
                    // NextDistance and the marker shows no movement for this tick.
                    result.NextDistance = preDistance;
                    result.Point = turfHelper.Along(preDistance);
                }

                return result;
            }


            // The arguments are ignored here; only the stored PreDistance, EndDistance and Point
            // are used.
            return new OutUser
            {
                NickName = this.NickName,
                WxHeadImg = this.WxHeadImg,
                UserId = this.UserId,
                InMapId = this.InMapId,
                PreDistance = this.PreDistance,
                NextDistance = this.EndDistance,
                Point = this.Point,
            };

        }

    }

    public class OnlineRiderVirtualModel
    {
    }
}
