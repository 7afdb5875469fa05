using System;
using System.IO;

namespace Rhino.ZalriTra.Services.Helper
{
    /// <summary>
    /// The folders of the user's data: the database, workout files, ride records and logs.
    /// </summary>
    public static class FileHelper
    {
        public enum DataDir
        {
            WorkoutRecords
        }

        /// <summary>
        /// The data root, a folder in the user's documents unless set otherwise.
        /// </summary>
        public static string Root { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RhinoZalriTra");

        public static string GetDataDire()
        {
            Directory.CreateDirectory(Root);
            return Root;
        }

        /// <summary>
        /// A folder under the data root, created when missing.
        /// </summary>
        public static string GetDataDire(string dir)
        {
            var path = Path.Combine(GetDataDire(), dir);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetDataDire(DataDir dir)
        {
            return GetDataDire(dir.ToString());
        }

        /// <summary>
        /// Deletes the file if it exists; errors are thrown only when throwOnError is set.
        /// </summary>
        public static void Delete(string path, bool throwOnError)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception) when (!throwOnError)
            {
            }
        }
    }
}
