/*
 * Holds pools of nicknames and head images, and a single virtual rider with an id, a nickname and
 * an icon.
 */
using System.Collections.Generic;

namespace Rhino.ZalriTra.Model
{
    public class VirtualUserList
    {
        public List<string> NickNames { get; set; }
        public List<string> HeadImages { get; set; }
    }

    public class VirtualUser
    {
        public int Id { get; set; }
        public string nickname { get; set; }
        public string icon { get; set; }
    }
}
