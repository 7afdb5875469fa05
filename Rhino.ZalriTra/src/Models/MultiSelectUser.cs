/*
 * Plain data holder for a user's id, nickname, head image, a continue mark and an optional route
 * id.
 */
namespace Rhino.ZalriTra.Models
{
    public class MultiSelectUser
    {
        public string Id { get; set; }
        public string WxHeadImg { get; set; }
        public string NickName { get; set; }
        public string ContinueMark { get; set; }
        public int? RouteId { get; set; }
    }
}
