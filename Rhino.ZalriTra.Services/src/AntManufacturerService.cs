/*
 * Resolves ANT manufacturer names from a table loaded once into a static list shared by all
 * instances.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// ANT制造商
    /// </summary>
    public class AntManufacturerService: ServiceBase<AntManufacturer>
    {
        private static List<AntManufacturer> all;

        private List<AntManufacturer> GetList()
        {
            if (all == null)
            {
                using (var conn = GetSQLiteConnection())
                {
                    all = conn.Table<AntManufacturer>().ToList();
                }
            }

            return all;
        }

        public string GetName(int id)
        {
            // An unknown id gives an empty string, and two rows with one id make SingleOrDefault
            // throw.
            var model = GetList().SingleOrDefault(d => d.Id == id);
            return model?.Name ?? "";
        }
    }
}
