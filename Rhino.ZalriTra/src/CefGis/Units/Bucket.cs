using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using System.Collections.Generic;

namespace Rhino.ZalriTra.CefGis.Units
{
    /// <summary>
    /// Speed/distance bucket; only Color and Precent are serialized, Min, Max and Container stay
    /// on the .NET side.
    /// </summary>
    public class Bucket
    {
        [JsonIgnore]
        public int Min { get; set; }
        [JsonIgnore]
        public int Max { get; set; }
        public string Color { get; set; }
        public double Precent { get; set; }
        [JsonIgnore]
        public List<Record> Container { get; set; }
    }

    public class Record
    {
        public double Speed { get; set; }

        public double Distance { get; set; }
    }
}
