/*
 * Fetches the global cycling route result with one synchronous GET and returns the server's
 * envelope unchanged.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;

namespace Rhino.ZalriTra.Services.Apis
{
    internal class MapRouteGlobalCyclingApi : ApiBase
    {
        public JsonResult<MapRouteGlobalCyclingResultModel> Get()
        {
            var result = Get<JsonResult<MapRouteGlobalCyclingResultModel>>("MapRouteGlobalCycling/Get");
            return result;
        }
    }
}
