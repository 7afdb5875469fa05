/*
 * Does route geometry on top of TurfCS. An instance wraps one route as a LineString and finds
 * positions a given number of kilometres along it. Static helpers measure distance in metres and
 * test whether a point lies in a bounding box. isPointInPolygon runs its own ray-casting test on
 * vertices held as location objects with lat and lng fields. Most methods keep no state, apart
 * from the line each instance builds in its constructor.
 */
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using TurfCS;
using static Rhino.ZalriTra.CefGis.Units.TurfHelper;

namespace Rhino.ZalriTra.CefGis.Units
{
    /// <summary>
    /// Route geometry over TurfCS; route points arrive as [latitude, longitude] pairs, as the route
    /// data holds them, while Bearing, GetDistances and Inside take [x, y] (longitude, latitude).
    /// </summary>
    public class TurfHelper
    {
        /// <summary>
        /// Built once in the constructor; Along measures every distance from this line's first
        /// point.
        /// </summary>
        LineString _line;
        static TurfHelper()
        {
            string resourceName = Assembly.GetExecutingAssembly().GetName().Name + ".Resources.turf.min.js";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {

            }
        }
        public static void Test()
        {

        }

        public TurfHelper(IEnumerable<double[]> points)
        {
            // Each pair is read as latitude and then longitude, which is the order of the
            // GeographicPosition constructor, so every array needs at least two elements.
            var geoPoints = points.Select(p => new GeographicPosition(p[0], p[1]));
            _line = new LineString(geoPoints);
        }

        /// <summary>
        ///  在线上移动指定的距离
        /// </summary>
        /// <param name="distance">距离</param>
        /// <returns></returns>
        public GeographicPosition Along(double distance)
        {
            // distance is in kilometres from the start of the line. Turf.Along returns a Point
            // feature, and its coordinates are cast back to GeographicPosition. For example,
            // Along(1.5) gives the position 1.5 km along the route.
            return (GeographicPosition)((GeoJSON.Net.Geometry.Point)Turf.Along(_line, distance, "kilometers").Geometry).Coordinates;
        }

        /// <summary>
        /// 计算方向角
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public double Bearing(double[] p1, double[] p2)
        {
            var point1 = Turf.Point(p1);
            var point2 = Turf.Point(p2);
            // Returns Turf's bearing in degrees from p1 toward p2.
            return Turf.Bearing(point1, point2);
        }


        /// <summary>
        /// 获取距离
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double GetDistances(double[] from, double[] to)
        {
            var point1 = Turf.Point(from);
            var point2 = Turf.Point(to);
            var result = Turf.Distance(point1, point2, "kilometers");
            // Turf returns kilometres. Multiplying by 1000 and rounding to two places gives
            // metres, so 0.123456 km becomes 123.46.
            return Math.Round(result * 1000, 2);
        }


        /// <summary>
        /// 判断是否在多边行内
        /// </summary>
        /// <param name="neLat">ne点的纬度</param>
        /// <param name="neLng">ne点的经度</param>
        /// <param name="swLat">sw点的纬度</param>
        /// <param name="swLng">sw点的经度</param>
        /// <param name="point">当前点</param>
        /// <returns></returns>
        public static bool Inside(double neLng, double neLat, double swLng, double swLat, double[] point)
        {
            // Builds the rectangle from the two opposite corners; point must use the same
            // longitude, latitude order as those corners.
            var bbox = Turf.BboxPolygon(new List<double> { neLng, neLat, swLng, swLat });

            var result = Turf.Inside(Turf.Point(point), bbox);
            return result;
        }

        /// <summary>
        /// 判断是否在多边行内
        /// </summary>
        /// <param name="points"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool Inside(List<double[]> points, double[] point)
        {
            return false;
        }

        /// <summary>
        /// Ray-casting test. It walks each edge from the previous vertex to pts[i % n], so the last
        /// pass closes the ring back to pts[0]. It counts how many edges a ray from point toward
        /// larger lng crosses, and an odd count means inside. A point lying on a vertex or an edge
        /// returns true at once.
        /// </summary>
        public static bool isPointInPolygon(location point, List<location> pts)
        {
            //检查类型
            if (point == null || pts == null)
            {
                return false;
            }

            //判断点是否与其中任一顶点重合。
            var n = pts.Count;

            // inside is never changed, so every early return reports a boundary point as inside.
            bool inside = true;
            var count = 0;
            // Tolerance for treating point as lying on a slanted edge.
            double EPSILON = 0.0000000002;
            location start, end;

            start = pts[0];

            for (var i = 1; i <= n; i++)
            {
                if (point.lat.Equals(start.lat) && point.lng.Equals(start.lng))
                {
                    return inside;
                }
                end = pts[i % n];

                //特定情形：point.lat 在射线范围之外
                if (point.lat < Math.Min(start.lat, end.lat) ||
                    point.lat > Math.Max(start.lat, end.lat))
                {
                    start = end;
                    continue;
                }

                //特定情形：point.lat 在射线范围之中
                if (point.lat > Math.Min(start.lat, end.lat) &&
                    point.lat < Math.Max(start.lat, end.lat))
                {
                    //特定情形：point.lng 在多边形顶点的lng坐标左侧
                    if (point.lng <= Math.Max(start.lng, end.lng))
                    {
                        if (start.lat == end.lat && point.lng >= Math.Min(start.lng, end.lng))
                        {
                            return inside;
                        }
                        //特定情形：两条边重合
                        if (start.lng == end.lng)
                        {
                            // A vertical edge to the right of the point counts as one crossing; if
                            // the point lies on that edge, it is a boundary hit.
                            if (start.lng == point.lng)
                            {
                                return inside;
                            }
                            count += 1;
                        }
                        else
                        {
                            // Finds the edge's lng at point.lat by linear interpolation. For the
                            // edge (0,0)-(2,4) at lat 1, at_lng is 2, so a point with lng 1 counts
                            // as a crossing.
                            var at_lng = (point.lat - start.lat) * (end.lng - start.lng) / (end.lat - start.lat) + start.lng;
                            if (Math.Abs(point.lng - at_lng) < EPSILON)
                            {
                                return inside;
                            }
                            if (point.lng < at_lng)
                            {
                                count += 1;
                            }
                        }
                    }
                }
                else
                {
                    //特定情形：射线穿越多边形的顶点
                    if (point.lat == end.lat && point.lng <= end.lng)
                    {
                        // The ray passes through vertex end, so the vertex after it decides the
                        // count. If point.lat lies between start and pre, the edges cross the ray
                        // and count once. Otherwise they only touch it from one side and count
                        // twice, which leaves the parity unchanged.
                        var pre = pts[(i + 1) % n];
                        if (point.lat >= Math.Min(start.lat, pre.lat) &&
                            point.lat <= Math.Max(start.lat, pre.lat))
                        {
                            count += 1;
                        }
                        else
                        {
                            count += 2;
                        }
                    }
                }
                start = end;
            }

            // An even number of crossings means outside, an odd number inside.
            if (count % 2 == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        //[{lat:xx,lng:xxx} ..]
        public class location
        {
            public double lat;
            public double lng;
        }
    }
}
