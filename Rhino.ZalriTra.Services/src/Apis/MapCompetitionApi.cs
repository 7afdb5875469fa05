/*
 * Reads competition details and its ranking list through synchronous GETs, and copies each reply's
 * result and errMsg into a typed envelope.
 */
using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services.Apis.Models;
using System.Collections.Generic;

namespace Rhino.ZalriTra.Services.Apis
{
    internal class MapCompetitionApi : ApiBase
    {
        public JsonResult<Models.MapCompetition> GetById(int id)
        {
            var result = Get<JsonResult<Models.MapCompetition>>("/MapCompetition/GetDetail?id=" + id);
            return result;
        }

        public JsonResult<List<CompetitionRankingResultModel>> GetRankingList(int id)
        {
            // Data arrives untyped; its list member is re-serialized and read as the typed list.
            // The single page of 999 rows caps the ranking length.
            var result = Get<JsonResult<dynamic>>(string.Format("/MapRecord/GetCompetitionRanking?id={0}&pageIndex=0&pageSize=999", id));
            JsonResult<List<CompetitionRankingResultModel>> jsonResult = new JsonResult<List<CompetitionRankingResultModel>>
            {
                result = result.result,
                errMsg = result.errMsg,
                data = JsonConvert.DeserializeObject<List<CompetitionRankingResultModel>>(JsonConvert.SerializeObject(result.data.list))
            };
            return jsonResult;
        }
    }
}
