/*
 * Compares received message models by MemberId alone, so a sequence can be reduced to one entry
 * per member. A null model equals only another null and hashes to zero.
 */
using Rhino.ZalriTra.Model;
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.Model
{
    public class OnlineUserComparer : IEqualityComparer<ReceiveMsgModel>
    {
        public bool Equals(ReceiveMsgModel x, ReceiveMsgModel y)
        {
            if (x == null)
            {
                return y == null;
            }

            return x.MemberId == y.MemberId;
        }

        public int GetHashCode(ReceiveMsgModel obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return obj.MemberId.GetHashCode();
        }
    }
}
