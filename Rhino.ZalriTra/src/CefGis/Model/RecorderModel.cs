/*
 * Holds two kinds of data: classes shaped for deserializing an IP-to-location response (address, a
 * point with x and y, and an address breakdown), and TargetData, one recorded ride sample.
 * TargetData.Write and TargetData.Read form a text round trip used for record files, one
 * comma-separated line per sample.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using GeoJSON.Net.Geometry;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using Newtonsoft.Json;
using Rhino.ZalriTra.CefGis.Model.RouteModels;

namespace Rhino.ZalriTra.CefGis.Model
{
    public class BaiduIpToLocation
    {
        public string address { get; set; }
        public BaiduIpContent content { get; set; }
        public int status { get; set; }
    }

    public class BaiduIpContent
    {
        public string address { get; set; }
        public BaiduIpPoint point { get; set; }
        public BaiduAddressDetail address_detail { get; set; }
    }

    public class BaiduAddressDetail
    {
        public string province { get; set; }
        public string city { get; set; }
        public int city_code { get; set; }
        public string district { get; set; }
        public string street { get; set; }
        public string street_number { get; set; }
    }

    public class BaiduIpPoint
    {
        public double x { get; set; }
        public double y { get; set; }
    }

    public class TargetData
    {
        public int Ticks;
        public double _Speed { get; set; }
        public double _Distance { get; set; }
        /// <summary>
        /// Cadence and heart rate start at 0, not null; Read relies on this, so a null written out
        /// reads back as 0.
        /// </summary>
        public double? _Cadence = 0;
        public int? _HeartRate = 0;
        public double _Power;

        public double _Lat { get; set; }
        public double _Lon { get; set; }

        public TargetData Clone()
        {
            // Shallow copy; because every field is a value type or a nullable value type, the copy
            // shares no state with the original.
            return (TargetData)MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("Ticks:{0} Power:{1} Speed:{2} Distance:{3} Cadence:{4} HeartRate:{5} Lat:{6} Lon:{7}", Ticks, _Power, _Speed, _Distance, _Cadence, _HeartRate, _Lat, _Lon);
        }

        public string Write()
        {
            // Writes eight fields in invariant culture, so decimals always use a point and never
            // collide with the comma separator. Distance, latitude and longitude are rounded to 6
            // places; a null cadence is written empty and a null heart rate as the text null.
            // Ticks 5, power 210.5, speed 30, distance 1.2345678, no cadence, heart rate 140, lat
            // 30.1234567 and lon 120.5 give 5,210.5,30,1.234568,,140,30.123457,120.5.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", Ticks, _Power.ToString(CultureInfo.InvariantCulture),
                _Speed.ToString(CultureInfo.InvariantCulture), Math.Round(_Distance, 6).ToString(CultureInfo.InvariantCulture),
                _Cadence == null ? "" : _Cadence.Value.ToString(CultureInfo.InvariantCulture),
                _HeartRate == null ? "null" : _HeartRate.Value.ToString(CultureInfo.InvariantCulture), Math.Round(_Lat, 6).ToString(CultureInfo.InvariantCulture),
                Math.Round(_Lon, 6).ToString(CultureInfo.InvariantCulture));
        }

        public static TargetData Read(string data)
        {
            // Fields 0 to 5 must be present; fields 0 to 3 must be numeric.
            var arr = data.Split(',');
            TargetData target = new TargetData();
            // Ticks and heart rate are parsed with the current culture; Write emits them without
            // decimals.
            target.Ticks = int.Parse(arr[0]);
            target._Power = double.Parse(arr[1], CultureInfo.InvariantCulture);
            target._Speed = double.Parse(arr[2], CultureInfo.InvariantCulture);
            target._Distance = double.Parse(arr[3], CultureInfo.InvariantCulture);
            // A blank cadence, or a blank or null heart rate, leaves the 0 from the field
            // initializers.
            if (!string.IsNullOrWhiteSpace(arr[4]))
            {
                target._Cadence = double.Parse(arr[4], CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrWhiteSpace(arr[5]) && arr[5] != "null")
            {
                target._HeartRate = int.Parse(arr[5]);
            }
            // Lines with only six fields, and no coordinates, are accepted and leave latitude and
            // longitude at 0.
            if (arr.Length > 6)
            {
                target._Lat = double.Parse(arr[6], CultureInfo.InvariantCulture);
                target._Lon = double.Parse(arr[7], CultureInfo.InvariantCulture);
            }
            return target;
        }
    }

}
