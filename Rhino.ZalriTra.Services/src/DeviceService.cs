/*
 * Reads a single device row for one member from the local SQLite database.
 */
using Rhino.ZalriTra.Model;
using System.Linq;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// ANT/网络设备
    /// </summary>
    public class DeviceService : ServiceBase<Device>
    {
        /// <summary>
        /// 获取指定id对应的设备
        /// </summary>
        /// <param name="memberId"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public Device Get(int memberId, string deviceId)
        {
            var db = GetSQLiteConnection();
            // Matches on member and device id together; the result is null when absent, and
            // SingleOrDefault throws if the pair is stored twice.
            return db.Query<Device>("select * from Device where MemberId = ? and DeviceId = ?", memberId, deviceId).SingleOrDefault();
        }
    }
}
