/*
 * Builds Route objects from a route id, from a route record with ready point data, from point data
 * alone, or from a point-data path. The id overload looks the route up through the shared
 * MapWorkoutService and returns null when none is found. Otherwise it deserializes the text that
 * GetElevation returns for the route's ElevationPath. Overloads without a MapRoute leave
 * RouteInstance null.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Newtonsoft.Json;

namespace Rhino.ZalriTra.CefGis.Model.RouteModels
{
    public class RouteFactory
    {
        private static MapWorkoutService service = new MapWorkoutService();

        public static Route GetNewInstance(int id)
        {
            MapRoute mapRoute = service.GetMapRouteById(id);
            if (mapRoute == null)
            {
                return null;
            }
            return new Route(JsonConvert.DeserializeObject<MapDataModel>(service.GetElevation(mapRoute.ElevationPath)), mapRoute);
        }

        public static Route GetNewInstance(MapRoute mapRoute, MapDataModel mapData)
        {
            return new Route(mapData, mapRoute);
        }

        public static Route GetNewInstance(MapDataModel mapData)
        {
            return new Route(mapData);
        }

        public static Route GetNewInstance(string mapDataPath)
        {
            return new Route(JsonConvert.DeserializeObject<MapDataModel>(service.GetElevation(mapDataPath)));
        }
    }
}
