/*
 * Key-value setting row, keyed by a unique string Id under SQLite's PrimaryKey.
 */
using SQLite;

namespace Rhino.ZalriTra.Model
{
    public class GlobalSetting:BaseEntity
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }
    }
}
