/*
 * Describes a nearby rider for display and supplies an equality comparer that treats two riders as
 * the same when their Name values match. The comparer can be passed to Distinct or to set
 * operations to keep one entry per name. A null rider equals only another null and hashes to zero.
 */
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.Model
{
    /// <summary>
    /// 附近用户
    /// </summary>
    public class NearRiderModel
    {
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string Headimage { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public double Near { get; set; }
        /// <summary>
        /// 体重
        /// </summary>
        public string KGWeight { get; set; }
        /// <summary>
        /// 速度
        /// </summary>
        public double Speed { get; set; }
        /// <summary>
        /// 国家图标
        /// </summary>
        public string CountryImg { get; set; }
        /// <summary>
        /// 是否自己
        /// </summary>
        public bool IsSelf { get; set; }

    }

    public class NearUserComparer : IEqualityComparer<NearRiderModel>
    {
        public bool Equals(NearRiderModel x, NearRiderModel y)
        {
            if (x == null)
            {
                return y == null;
            }
            // Only Name is compared, so two riders with different Near, Speed or other fields
            // still count as equal.
            return x.Name == y.Name;
        }

        public int GetHashCode(NearRiderModel obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // The hash uses Name alone, matching Equals, so riders that are equal by name always
            // produce the same hash.
            return obj.Name.GetHashCode();
        }
    }
}
