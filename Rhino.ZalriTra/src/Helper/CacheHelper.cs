/*
 * Stores and reads text files in a ZalriTra folder under the system temp path; the static
 * constructor creates that folder before first use.
 */
using System.IO;

namespace Rhino.ZalriTra.Helper
{
    public class CacheHelper
    {
        static CacheHelper()
        {
            var path = Path.GetTempPath() + "/ZalriTra";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public string Get(string dir, string fileName)
        {
            // The path is built from fileName alone, and null means no such cached file exists.
            string path = Path.GetTempPath() + "/ZalriTra" + "/" + fileName;
            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }
            return null;
        }

        public void Set(string fileName, string content)
        {
            // Replaces any existing file of that name.
            File.WriteAllText(Path.GetTempPath() + "/ZalriTra" + "/" + fileName, content);
        }
    }
}
