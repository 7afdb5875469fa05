/*
 * Request and response shapes for a place search. BMapQuery carries the query, region and output
 * parameters. BaiduMapApiResult holds a status, a message and a list of results, each with a name,
 * a uid and a latitude/longitude pair.
 */
using System.Collections.Generic;

namespace Rhino.ZalriTra.Model
{
    public class BMapQuery
    {
        public string query { get; set; }
        public string region { get; set; }
        public string output { get; set; }
    }

    public class BaiduMapApiResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public List<BMapResult> results { get; set; }
    }

    public class BMapResult
    {
        public string name { get; set; }
        public BMapLocation location { get; set; }
        public string uid { get; set; }
    }

    public class BMapLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
