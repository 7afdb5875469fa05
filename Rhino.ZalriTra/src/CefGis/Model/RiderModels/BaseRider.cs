/*
 * Base for riders placed on the map. Each subclass supplies riderType, which prefixes InMapId, so
 * RiderType.Review with user 7 gives Review-7. IsSelf compares against PubCommData.CurrentUser,
 * and all riders share one static service.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;

namespace Rhino.ZalriTra.CefGis.Model.RiderModels
{
    public abstract class BaseRider
    {
        internal static MapWorkoutService service = new MapWorkoutService();
        public abstract RiderType riderType { get; }

        public int UserId { get; set; }
        public string InMapId => riderType.ToString() + "-" + UserId;
        public string NickName { get; set; }
        public string WxHeadImg { get; set; }
        public double EndDistance { get; set; }
        public bool IsSelf => UserId == PubCommData.CurrentUser.Id;
        public string CircHeadImg => ImageHelper.GetCircHeadImg(WxHeadImg, UserId);

    }
}
