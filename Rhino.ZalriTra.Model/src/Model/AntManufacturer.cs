/*
 * Manufacturer record keyed by a caller-supplied integer Id, because the key carries PrimaryKey
 * but not AutoIncrement.
 */
using System;
using SQLite;

namespace Rhino.ZalriTra.Model
{
    public class AntManufacturer:BaseEntity
    {

        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime Updated { get; set; }
    }
}
