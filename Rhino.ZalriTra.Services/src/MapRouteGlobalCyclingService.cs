/*
 * Fetches global cycling route data through a MapRouteGlobalCyclingApi created in the constructor
 * and returns its JsonResult as is.
 */
using Rhino.ZalriTra.Services.Apis;
using Rhino.ZalriTra.Services.Apis.Models;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 地图路线-全球骑行
    /// </summary>
    public class MapRouteGlobalCyclingService
    {

        private readonly MapRouteGlobalCyclingApi _mapRouteGlobalCyclingApi;
        /// <summary>
        /// 地图路线-全球骑行
        /// </summary>
        public MapRouteGlobalCyclingService()
        {
            _mapRouteGlobalCyclingApi = new MapRouteGlobalCyclingApi();
        }


        public JsonResult<MapRouteGlobalCyclingResultModel> Get()
        {
            // No arguments are sent, so which routes come back is decided by the API call.
            return _mapRouteGlobalCyclingApi.Get();
        }
    }
}
