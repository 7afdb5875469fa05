/*
 * Finds the ANT device detail row for one manufacturer and model pair in the local SQLite
 * database.
 */
using Rhino.ZalriTra.Model;
using System.Linq;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// ANT设备
    /// </summary>
    public class DeviceDetailService : ServiceBase<DeviceDetail>
    {
        /// <summary>
        /// 获取ANT设备
        /// </summary>
        /// <param name="antManufacturerId"></param>
        /// <param name="antModelId"></param>
        /// <returns></returns>
        public DeviceDetail Get(int antManufacturerId, int antModelId)
        {
            var db = GetSQLiteConnection();
            // The arguments bind to the ? placeholders in order; no match gives null, and more
            // than one matching row throws.
            return db.Query<DeviceDetail>("select * from DeviceDetail WHERE AntManufacturerId = ? AND AntModelId = ?", antManufacturerId, antModelId).SingleOrDefault();
        }
    }
}
