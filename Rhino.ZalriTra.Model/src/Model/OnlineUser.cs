/*
 * Rider state for display: identity, weight, route, position, completion and distances, plus
 * values derived for a map key, for whether the rider is the current user and for whether updates
 * have stopped.
 */
using Rhino.ZalriTra.Model;
using System;
using System.Collections.Generic;

namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// 内塞最终显示界面的模型
    /// </summary>
    public class OnlineUser
    {

        public int Id { get; set; }

        /// <summary>
        /// Built on each read; for example, Id 42 gives "Online-42".
        /// </summary>
        public string InMapId { get { return "Online-" + Id.ToString(); } }

        public bool IsVirtual { get; set; }

        public string Name { get; set; }

        public double Weight { get; set; }

        public string HeadImage { get; set; }

        public int RouteId { get; set; }

        public int FTP { get; set; }

        /// <summary>
        /// 当前点位置LngLat
        /// </summary>
        public double[] Point { get; set; }

        //优先标签
        public List<KeyPair> Hide { get; set; }

        public bool IsCompleted { get; set; }

        public double PreDistance { get; set; }

        public double EndDistance { get; set; }

        public double Speed { get; set; }

        /// <summary>
        /// Reads PubCommData.CurrentUser.Id on every access, so the result follows whichever user
        /// is current at that moment.
        /// </summary>
        public bool IsSelf => Id == PubCommData.CurrentUser.Id;

        public double WeightKg { get; set; }

        public int CompetitionId { get; set; }


        public bool Saved { get; set; }//是否保存

        public DateTime LastActiveTime { get; set; }

        /// <summary>
        /// True after more than 3 seconds without an update; LastActiveTime must come from local
        /// DateTime.Now, and an unset value always counts as lost.
        /// </summary>
        public bool IsLost => (DateTime.Now - LastActiveTime).TotalSeconds > 3;

    }

    public class KeyPair
    {
        public object Key { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The only constructor, so every KeyPair gets both key and value when it is created.
        /// </summary>
        public KeyPair(object key, object value)
        {
            Key = key;
            Value = value;
        }
    }
}
