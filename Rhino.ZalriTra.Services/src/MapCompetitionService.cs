/*
 * Passes special-competition queries straight to a MapCompetitionApi owned by each service
 * instance and returns the server's JsonResult wrappers unchanged.
 */
using Rhino.ZalriTra.Services.Apis;
using System.Collections.Generic;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 特殊赛事相关接口
    /// </summary>
    public class MapCompetitionService
    {
        private readonly MapCompetitionApi mapCompetitionApi;

        public MapCompetitionService()
        {
            mapCompetitionApi = new MapCompetitionApi();
        }

        /// <summary>
        /// 获取赛事详情
        /// </summary>
        /// <returns></returns>
        public JsonResult<Apis.Models.MapCompetition> GetById(int id)
        {
            return mapCompetitionApi.GetById(id);
        }

        /// <summary>
        /// 获取赛事排位数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult<List<Apis.Models.CompetitionRankingResultModel>> GetRankingList(int id)
        {
            // This service keeps no copy of the rankings; each call goes through the API object.
            return mapCompetitionApi.GetRankingList(id);
        }
    }
}
