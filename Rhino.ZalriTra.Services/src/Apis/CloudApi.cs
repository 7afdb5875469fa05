/*
 * Posts JSON synchronously to Cloud endpoints that save or disconnect a Strava code, and returns
 * the server's result and errMsg envelope.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;

namespace Rhino.ZalriTra.Services.Apis
{
    public class CloudApi : ApiBase
    {
        public JsonResult SaveStravaCode(string code)
        {
            return Post<JsonResult>("Cloud/SaveStravaCode",new { code = code });
        }
        public JsonResult DisconnectStrava()
        {
            return Post<JsonResult>("Cloud/DisconnectStrava", null);
        }

    }
}
