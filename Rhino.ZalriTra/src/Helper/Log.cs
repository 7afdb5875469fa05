/*
 * Writes timestamped info lines and exception reports to per-day text files in the Logs data
 * folder, and reads back today's info file. Every public writer funnels into the private
 * ErrorLog(fileName, msg), which creates the file if needed and hands the text to Write. Write and
 * ReadLog share one lock, so within this process a read and a write do not overlap.
 */
using Rhino.ZalriTra.Services.Helper;
using System;
using System.IO;
using System.Text;

namespace Rhino.ZalriTra.Helper
{
    public class Log
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Info entries go to the day's file without the -err suffix, which is the file ReadLog
        /// reads; the message is also echoed to the console.
        /// </summary>
        public static void LogInfo(string msg)
        {
            msg = DateTime.Now.ToString() + " " + msg;
            var fileName = DateTime.Now.ToString("yy-MM-dd") + ".txt";
            ErrorLog(fileName, msg);
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Unlike LogInfo, no timestamp is added here; the text goes to the day's -err file.
        /// </summary>
        public static void ErrorLog(string msg)
        {
            var fileName = DateTime.Now.ToString("yy-MM-dd") + "-err.txt";
            ErrorLog(fileName, msg);
        }

        /// <summary>
        /// Records both the short message and the full ToString text; a null exception yields empty
        /// values instead of throwing.
        /// </summary>
        public static void ErrorLog(Exception exception)
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Format("message:{0}", exception?.Message));
            var fullMessage = exception == null ? string.Empty : exception.ToString();
            builder.AppendLine(string.Format("fullMessage:{0}", fullMessage));

            var msg = builder.ToString();

            ErrorLog(msg);
        }

        static void ErrorLog(string fileName, string msg)
        {
            var path = Path.Combine(FileHelper.GetDataDire("Logs"), fileName);
            if (!File.Exists(path))
            {
                File.AppendAllText(path, "");
            }

            Write(path, msg);
        }

        public static string ReadLog()
        {
            var fileName = DateTime.Now.ToString("yy-MM-dd") + ".txt";
            var path = Path.Combine(FileHelper.GetDataDire("Logs"), fileName);
            // Under the writers' lock, so a read never meets a write in progress.
            lock (_lock)
            {
                if (File.Exists(path))
                {
                    return File.ReadAllText(path);
                }
            }

            return "";
        }

        static void Write(string path, string content)
        {
            lock (_lock)
            {
                // Failures inside the write are swallowed, so a logging error does not reach the
                // caller.
                try
                {
                    // FileMode.Append opens at the end of the file and creates it if it is
                    // missing.
                    using (var fileStream = new FileStream(path, FileMode.Append))
                    {
                        using (StreamWriter sw = new StreamWriter(fileStream))
                        {
                            sw.WriteLine(content);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
