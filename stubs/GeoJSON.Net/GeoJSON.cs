// Replacement for GeoJSON.Net (0.1.x API): the positions, geometries and feature the app and
// TurfCS build. Positions serialize with Newtonsoft.Json as plain Altitude/Latitude/Longitude.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        Point,
        LineString,
        Polygon
    }
}

namespace GeoJSON.Net.Helpers
{
    /// <summary>Placeholder: the app imports this namespace and uses nothing from it.</summary>
    public static class GeoJsonHelpersNamespace
    {
    }
}

namespace GeoJSON.Net.Geometry
{
    public interface IPosition
    {
    }

    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    public class GeographicPosition : IPosition
    {
        /// <summary>The first argument is stored as Latitude, the second as Longitude.</summary>
        public GeographicPosition(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double? Altitude { get; }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class Point : IGeometryObject
    {
        public Point(IPosition coordinates)
        {
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Point;

        public IPosition Coordinates { get; }
    }

    public class LineString : IGeometryObject
    {
        /// <summary>A line needs at least two positions.</summary>
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = coordinates.ToList();
            if (Coordinates.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(coordinates), "A LineString needs at least two positions.");
            }
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.LineString;

        public List<IPosition> Coordinates { get; }
    }

    public class Polygon : IGeometryObject
    {
        /// <summary>The first ring is the outline, any others are holes.</summary>
        public Polygon(List<LineString> coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Polygon;

        public List<LineString> Coordinates { get; }
    }
}

namespace GeoJSON.Net.Feature
{
    using GeoJSON.Net.Geometry;

    public class Feature
    {
        public Feature(IGeometryObject geometry, Dictionary<string, object> properties = null)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
        }

        public IGeometryObject Geometry { get; }

        public Dictionary<string, object> Properties { get; }
    }
}
