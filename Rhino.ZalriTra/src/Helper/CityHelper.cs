/*
 * Loads an embedded JSON tree of provinces, their cities and their areas once, in the static
 * constructor, and answers name lookups down that tree. GetProvince lists the top-level names.
 * GetCity and GetArea descend by exact name match and return an empty list for blank input or an
 * unknown name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Rhino.ZalriTra.Helper
{
    public class CityHelper
    {
        private static string cityJson = null;

        static CityHelper()
        {
            // The whole embedded resource is read into a byte array and decoded as UTF-8; if the
            // resource is not found, cityJson stays null.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Rhino.ZalriTra.Resources.pca-code.json");
            if (stream != null)
            {
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                stream.Close();
                cityJson = Encoding.UTF8.GetString(bytes);
            }

            Infos = JsonConvert.DeserializeObject<List<ProvinceInfo>>(cityJson);
        }

        /// <summary>
        /// Declared after the static constructor but assigned inside it, so it is filled before any
        /// static method reads it.
        /// </summary>
        private static readonly IList<ProvinceInfo> Infos;

        public static IList<string> GetProvince()
        {
            return Infos.Select(p => p.name).ToList();
        }

        public static IList<string> GetCity(string province)
        {
            if (string.IsNullOrWhiteSpace(province))
            {
                return new List<string>();
            }

            // SingleOrDefault throws if two provinces share a name, rather than picking one of
            // them.
            ProvinceInfo provinceInfo = Infos.SingleOrDefault(p => p.name == province);
            if (provinceInfo == null)
            {
                return new List<string>();
            }

            return provinceInfo.childs.Select(c => c.name).ToList();
        }

        /// <summary>
        /// Only city is checked for blank; a blank or unknown province finds no match and falls
        /// through to the empty list.
        /// </summary>
        public static IList<string> GetArea(string province, string city)
        {
            if (!string.IsNullOrWhiteSpace(city))
            {
                ProvinceInfo provinceInfo = Infos.SingleOrDefault(p => p.name == province);
                if (provinceInfo != null)
                {
                    CityInfo cityInfo = provinceInfo.childs.SingleOrDefault(c => c.name == city);
                    if (cityInfo != null)
                    {
                        return cityInfo.childs.Select(s => s.name).ToList();
                    }
                }
            }

            return new List<string>();
        }
    }

    /// <summary>
    /// One top-level JSON entry; childs holds its cities.
    /// </summary>
    class ProvinceInfo
    {
        public string code { get; set; }
        public string name { get; set; }
        public IList<CityInfo> childs { get; set; }
    }

    /// <summary>
    /// One city entry; childs holds its areas.
    /// </summary>
    class CityInfo
    {
        public string code { get; set; }
        public string name { get; set; }
        public IList<AreaInfo> childs { get; set; }
    }

    /// <summary>
    /// Leaf entry with no further children.
    /// </summary>
    class AreaInfo
    {
        public string code { get; set; }
        public string name { get; set; }
    }
}
