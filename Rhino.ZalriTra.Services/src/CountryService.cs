/*
 * Groups country data; the nested Country type pairs a display name with an integer code, both set
 * by its constructor and left writable.
 */
using Microsoft.Win32;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 国家
    /// </summary>
    public class CountryService
    {
        /// <summary>
        /// 国家
        /// </summary>
        public class Country
        {
            public Country(string name, int code)
            {
                Name = name;
                Code = code;
            }
            public string Name { get; set; }

            public int Code { get; set; }

        }
    }
}
