/*
 * Tracks a remote endpoint with its route id and last activity, plus a timeout test and an
 * endpoint match.
 */
using System;
using System.Net;

namespace Rhino.ZalriTra.Model
{
    public class HostModel
    {
        public IPEndPoint IPEndPoint { get; set; }

        public DateTime LastActiveTime { get; set; }

        /// <summary>
        /// Becomes true once more than 20 seconds pass since LastActiveTime, measured in local
        /// time; an unset LastActiveTime (DateTime.MinValue) is always expired.
        /// </summary>
        public bool Expire => DateTime.Now.Subtract(LastActiveTime).TotalSeconds > 20;

        public int RouteId { get; set; }

        /// <summary>
        /// Matches on address text and port; it overloads rather than overrides Equals(object), so
        /// collection lookups still use reference equality.
        /// </summary>
        public bool Equals(IPEndPoint obj)
        {
            return obj.Address.ToString() == IPEndPoint.Address.ToString() && obj.Port == IPEndPoint.Port;
        }
    }
}
