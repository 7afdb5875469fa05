/*
 * Forwards Strava link requests to a CloudApi created for each service instance and returns its
 * JsonResult unchanged.
 */
using Rhino.ZalriTra.Services.Apis;

namespace Rhino.ZalriTra.Services
{
    public class CloudService
    {
        private readonly CloudApi _cloudApi;

        public CloudService()
        {
            _cloudApi = new CloudApi();
        }

        /// <summary>
        /// 保存stravaCode
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public JsonResult SaveStravaCode(string code)
        {
            // The code goes to the API as given, with no check made here.
            return _cloudApi.SaveStravaCode(code);
        }

        /// <summary>
        /// 断开strava链接
        /// </summary>
        /// <returns></returns>
        public JsonResult DisconnectStrava()
        {
            return _cloudApi.DisconnectStrava();
        }
    }
}
