using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;

namespace Rhino.ZalriTra.Services.Helper
{
    /// <summary>
    /// The program's settings, read from the appSettings of its config file (App.config).
    /// Each one can be set again at run time.
    /// </summary>
    public static class ConfigHelper
    {
        public static string AppVersion { get; set; } = "";
        /// <summary>
        /// Base url of the cloud API; relative urls are appended to it, so it ends with "/".
        /// </summary>
        public static string Host { get; set; } = Setting("Host");
        public static string OssHost { get; set; } = Setting("OssHost");
        static string dbPath;
        /// <summary>
        /// The database, container.sqlite in the data folder unless set otherwise.
        /// </summary>
        public static string DbPath
        {
            get => dbPath ?? Path.Combine(FileHelper.GetDataDire(), "container.sqlite");
            set => dbPath = value;
        }
        public static string MapHtmlPath { get; set; } = Setting("MapHtmlPath");
        public static string MapboxAccessToken { get; set; } = Setting("MapboxAccessToken");
        public static bool IsNeedContectedToDevice { get; set; } = Setting("IsNeedContectedToDevice") != "false";
        public static bool ShowDevTools { get; set; } = Setting("ShowDevTools") == "true";
        /// <summary>
        /// Ids of the FTP test workouts, a comma separated list.
        /// </summary>
        public static ICollection<int> FtpTest { get; set; } = Setting("FtpTest").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(CommonHelper.ConvertToInt).ToList();
        /// <summary>
        /// Power used while riding without a device.
        /// </summary>
        public static double TestPower { get; set; } = double.TryParse(Setting("TestPower"), out var power) ? power : 0;
        public static IPEndPoint TcpAddress { get; set; } = EndPoint(Setting("TcpAddress"));
        public static IPEndPoint UdpAddress { get; set; } = EndPoint(Setting("UdpAddress"));

        static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        /// <summary>
        /// "host:port", for example "127.0.0.1:11001"; null when not set.
        /// </summary>
        static IPEndPoint EndPoint(string value)
        {
            var index = value.LastIndexOf(':');
            if (index < 0)
            {
                return null;
            }
            var host = value.Substring(0, index);
            var address = IPAddress.TryParse(host, out var ip) ? ip : Dns.GetHostAddresses(host).First();
            return new IPEndPoint(address, int.Parse(value.Substring(index + 1)));
        }
    }
}
