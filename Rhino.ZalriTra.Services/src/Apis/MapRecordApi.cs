/*
 * Declares no members; it only inherits ApiBase's shared client and helpers.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;

namespace Rhino.ZalriTra.Services.Apis
{
    public class MapRecordApi : ApiBase
    {
    }
}
