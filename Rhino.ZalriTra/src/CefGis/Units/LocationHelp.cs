/*
 * Finds the machine's addresses and the user's position. InitLocation fills PubCommData.location
 * from an IP lookup, falling back to text geocoding of the user's area or city. Two
 * GeoCoordinateWatcher starters report a position through GetLatLng. Both share locker and isGet,
 * so the event is raised at most once per process, whichever watcher reports first.
 */
using System;
using System.Linq;
using System.Net;

namespace Rhino.ZalriTra.CefGis.Units
{
    public class LocationHelp
    {
        /// <summary>
        /// Raised with latitude then longitude. It is invoked directly, so it should have a
        /// subscriber before either watcher is started.
        /// </summary>
        public static event Action<double,double> GetLatLng;
        private static System.Device.Location.GeoCoordinateWatcher watcher;

        private static readonly object locker = new object();
        /// <summary>
        /// Never reset, so after the first report later positions are ignored.
        /// </summary>
        private static bool isGet = false;
        public static string GetIpAddress()
        {
            string hostName = Dns.GetHostName();   //获取本机名
            IPHostEntry localhost = Dns.GetHostEntry(hostName);
            // Takes the last IPv4 entry; the result is an empty string when there is none.
            IPAddress localaddr = localhost.AddressList.Where(m => m.AddressFamily.ToString() == "InterNetwork").LastOrDefault();
            string ipstr = localaddr?.ToString() ?? string.Empty;
            return ipstr;
        }
        public static string GetOutIpAddress()
        {
            return WebServiceHelper.GetOutIp();
        }
        public static void InitLocation()
        {
            var result=WebServiceHelper.GetBaiduIpToLocation();
            if(result!=null)
            {
                // Stored as y then x, the same latitude-first order the fallback uses.
                Rhino.ZalriTra.Model.PubCommData.location = new double[] { result.content.point.y, result.content.point.x };
                Rhino.ZalriTra.Model.PubCommData.Address=result.content.address;
            }
            else
            {
                try
                {
                    // The query is the Area, or the City when Area is empty. The region is the
                    // City, or the Province when City is empty.
                    var mapResult = WebServiceHelper.GetLocationByText(new Rhino.ZalriTra.Model.BMapQuery
                    {
                        output = "json",
                        query = string.IsNullOrEmpty(Rhino.ZalriTra.Model.PubCommData.CurrentUser.Area) ? Rhino.ZalriTra.Model.PubCommData.CurrentUser.City : Rhino.ZalriTra.Model.PubCommData.CurrentUser.Area,
                        region = string.IsNullOrEmpty(Rhino.ZalriTra.Model.PubCommData.CurrentUser.City) ? Rhino.ZalriTra.Model.PubCommData.CurrentUser.Province : Rhino.ZalriTra.Model.PubCommData.CurrentUser.City
                    });

                    // Only the first result is used, and only when status is 0, message is "ok"
                    // and results are non-empty. Any exception leaves the location unchanged.
                    if (mapResult.status == 0 && mapResult.message == "ok" && mapResult.results.Count > 0)
                {
                    Rhino.ZalriTra.Model.PubCommData.location = new double[] { mapResult.results[0].location.lat, mapResult.results[0].location.lng };
                }
                }
                catch (Exception)
                {
                }
            }
            
        }

        public static void GetLocationStart()
        {
            watcher = new System.Device.Location.GeoCoordinateWatcher();
            var latitude = watcher.Position.Location.Latitude;
            var longitude = watcher.Position.Location.Longitude;
            watcher.StatusChanged += Watcher_StatusChanged;
            // TryStart blocks for up to 30 seconds; passing false allows a permission prompt.
            if (!watcher.TryStart(false, TimeSpan.FromMilliseconds(30 * 1000)))
            {
                Console.WriteLine("GeoCoordinateWatcher timed out on start.");
            }
        }

        private static void Watcher_StatusChanged(object sender, System.Device.Location.GeoPositionStatusChangedEventArgs e)
        {
            lock (locker)
            {
                // Reports only when the status turns Ready with a known location.
                if (e.Status == System.Device.Location.GeoPositionStatus.Ready)
                {
                    if (watcher.Position.Location.IsUnknown)
                    {
                        Console.WriteLine("Cannot find location data");
                    }
                    else
                    {
                        if (!isGet)
                        {
                            isGet = true;
                            var location = watcher.Position.Location;
                            GetLatLng(location.Latitude, location.Longitude);
                        }
                    }
                }
            }
        }

        public static void GetLocationEvent()
        {
            // Replaces the watcher field, so Watcher_StatusChanged reads its position from this
            // newer watcher.
            watcher = new System.Device.Location.GeoCoordinateWatcher();
            watcher.PositionChanged += watcher_PositionChanged;
            // Waits at most 5 seconds for the start.
            if (!watcher.TryStart(false, TimeSpan.FromMilliseconds(5000)))
            {
                Console.WriteLine("GeoCoordinateWatcher timed out on start.");
            }

        }

       
        static void watcher_PositionChanged(object sender, System.Device.Location.GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate> e)
        {
            //获取经度(e.Position.Location.Longitude) 
            //获取纬度(e.Position.Location.Latitude) 
            PrintPosition(e.Position.Location.Latitude, e.Position.Location.Longitude);
        }

        /// <summary>
        /// Same once-only guard as Watcher_StatusChanged.
        /// </summary>
        private static void PrintPosition(double Latitude, double Longitude)
        {
            lock (locker)
            {
                if (!isGet)
                {
                    isGet = true;
                    GetLatLng(Latitude, Longitude);
                }
            }
        }
    }
}
