/*
 * Wraps one route's point list from a MapDataModel, with an optional MapRoute record, and offers
 * per-point views: coordinates, elevations, grades, segment lengths and distances from the start.
 * Each view is built from JsonData.List on first read and then kept. JsonData must therefore be
 * complete before any view is read, and later changes to it are not seen. GetStepIndex turns a
 * ridden distance in kilometres into a segment index for the ByIndex lookups, which return the
 * last entry for any index past the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.CefGis.Units;


namespace Rhino.ZalriTra.CefGis.Model.RouteModels
{
    /// <summary>
    /// 路线类
    /// </summary>
    public class Route
    {
        /// <summary>
        /// 指的是骑手行驶过程中记录的排名表
        /// </summary>
        public List<MapRecordRanking> RecordRankings { get; set; }

        /// <summary>
        /// 路线实体类
        /// </summary>
        public MapRoute RouteInstance { get; private set; }

        /// <summary>
        /// 数据模型
        /// </summary>
        public MapDataModel JsonData { get; set; }

        private List<double[]> _Point;
        /// <summary>
        /// 路线所有点位
        /// </summary>
        public List<double[]> Point
        {
            get
            {
                if (_Point == null)
                {
                    // Each entry is a reversed copy of the item's coordinate array, so the order
                    // is swapped relative to MapDataModel.Item.Point while the items themselves
                    // stay unchanged.
                    _Point = JsonData.List.Select(n => n.Point.Reverse().ToArray()).ToList();
                }
                return _Point;
            }
        }
 
        private List<double> _Elevation { get; set; }
        /// <summary>
        /// 路线所有点位海拔
        /// </summary>
        public List<double> Elevation
        {
            get
            {
                if (_Elevation == null)
                {
                    _Elevation = JsonData.List.Select(n => n.Elevation).ToList();
                }
                return _Elevation;
            }
        }

        private List<double> _SlopeGrade { get; set; }
        /// <summary>
        /// 路线所有点位坡度
        /// </summary>
        public List<double> SlopeGrade
        {
            get
            {
                if (_SlopeGrade == null)
                {
                    _SlopeGrade = JsonData.List.Select(d => d.Grade).ToList();
                }

                return _SlopeGrade;
            }
        }

        private List<double> _StepDistance { get; set; }
        /// <summary>
        /// 路线所有点位之间的距离 单位：米
        /// </summary>
        public List<double> StepDistance
        {
            get
            {
                if (_StepDistance == null)
                {
                    // Entry i is the length from point i to point i+1; the last entry is the last
                    // point's own Distance, which MapDataModel does not compute.
                    _StepDistance = JsonData.List.Select(n => n.Distance).ToList();
                }

                return _StepDistance;
            }
        }

        /// <summary>
        /// 从start到end的所有点距离总和 单位：公里
        /// </summary>
        public double? _TotalDistance { get; set; }
        /// <summary>
        /// 从start到end的所有点距离总和 单位：公里
        /// </summary>
        public double TotalDistance
        {
            get
            {
                // The public nullable backing value can be preset to skip this computation, or set
                // back to null to force it again.
                if (_TotalDistance == null)
                {
                    _TotalDistance = GetTotalDistance();
                }

                return _TotalDistance.Value;
            }
        }

        private List<double> _StepToStartDistance;
        /// <summary>
        /// 当前步距离起始线的距离 单位：米
        /// </summary>
        public List<double> StepToStartDistance
        {
            get
            {
                if (_StepToStartDistance == null)
                {
                    _StepToStartDistance = GetStepToStartDistance();
                }

                return _StepToStartDistance;
            }
        }


        /// <summary>
        /// Leaves RouteInstance null; code that reads RouteInstance, such as
        /// RecorderDataModel.SaveData, needs a route built with the two-argument constructor.
        /// </summary>
        public Route(MapDataModel data)
        {
            JsonData = data;
        }

        public Route(MapDataModel data,MapRoute mapRoute)
        {
            this.RouteInstance = mapRoute;
            JsonData = data;
        }
        /// <summary>
        /// 获取从start到end的所有点距离总和
        /// </summary>
        /// <returns></returns>
        public double GetTotalDistance()
        {
            // Sums segment lengths straight from the coordinates, independent of StepDistance,
            // then divides by 1000; a list of fewer than two points gives 0.
            double distance = 0;
            for (int i = 0; i < JsonData.List.Count - 1; i++)
            {
                var start = JsonData.List[i];
                var end = JsonData.List[i + 1];

                distance += TurfHelper.GetDistances(new double[] { start.Point[1], start.Point[0] }, new double[] { end.Point[1], end.Point[0] });
            }

            return distance / 1000;
        }

        /// <summary>
        /// 获取当前所在地点海拔
        /// </summary>
        /// <param name="index">当前索引</param>
        /// <returns></returns>
        public double GetElevationByIndex(int index)
        {
            if (index >= Elevation.Count)
            {
                return Elevation.Last();
            }
            return Elevation[index];
        }

        /// <summary>
        /// 当前点位与下一个点位之间的距离步数 单位m
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double GetDistanceStepByIndex(int index)
        {
            if (index >= StepDistance.Count)
            {
                return StepDistance.Last();
            }
            return StepDistance[index];
        }

        /// <summary>
        /// 计算当前步的坡度
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="average">是否计算平均坡度</param>
        /// <param name="cacheDistance">平均坡度区间</param>
        /// <param name="endDistance">计算平均坡度时的终点位置</param>
        /// <returns>当前路段坡度</returns>
        public double GetPatchByIndex(int index, bool average, double endDistance = 0, double cacheDistance = 5)
        {
            double patch = 0;
            if (average)
            {
                double currentLeft = GetDistanceStepByIndex(index);
                //当前点到起点距离
                double currentToStart = GetStepToStartDistanceByIndex(index);

                // With endDistance in the same metres as StepToStartDistance, currentToStart -
                // endDistance is what remains of this segment, so the left side is how far the
                // rider is into it. Half the grade applies only within the first cacheDistance
                // metres of a segment longer than cacheDistance, and 0 otherwise. Step 20,
                // cumulative 120 and endDistance 102 leave 18, so the rider is 2 m in, under 5,
                // and gets half the grade.
                if (currentLeft - (currentToStart - endDistance) < cacheDistance && cacheDistance < currentLeft)
                {
                    if (index >= SlopeGrade.Count - 1)
                    {
                        patch = SlopeGrade.Last() / 2;
                    }
                    else
                    {
                        patch = SlopeGrade[index] / 2;
                    }
                }

            }
            else
            {
                // Without averaging, the segment's own grade is returned, or the last grade for
                // the final index or any later one.
                if (index >= SlopeGrade.Count - 1)
                {
                    patch = SlopeGrade.Last();
                }
                else
                {
                    patch = SlopeGrade[index];
                }
            }
            return patch;
        }

        /// <summary>
        /// 获取当前位置的索引
        /// </summary>
        /// <param name="distance">单位:公里</param>
        /// <returns></returns>
        public int GetStepIndex(double distance)
        {
            // Kilometres become metres, then steps are summed until the running total passes the
            // distance, and that step's index is returned. With steps 100, 200 and 0 and a
            // distance of 0.25 km, 100 is not past 250 but 300 is, so the result is 1.
            distance *= 1000;
            double start = 0;
            int index = 0;
            foreach (double item in StepDistance)
            {
                start += item;
                if (start > distance)
                {
                    return index;
                }

                index++;
            }

            // Reached only when the distance is at least the whole summed length. It then compares
            // against the last StepDistance entry and returns the last index when the distance is
            // larger, else 0.
            if (distance > StepDistance[StepDistance.Count - 1])
            {
                return StepDistance.Count - 1;
            }
            return 0;
        }

        public double GetStepToStartDistanceByIndex(int index)
        {
            // An index at or past the last entry returns the full cumulative length.
            if (index < StepToStartDistance.Count - 1)
            {
                return StepToStartDistance[index];
            }
            return StepToStartDistance.Last();
        }

        /// <summary>
        /// 计算每个点位之间的坡度
        /// </summary>
        /// <returns></returns>
        private List<double> CalPatch()
        {
            // Uses the same rise-over-run rule as MapDataModel.CalcGrade but without rounding. A
            // second pass replaces NaN grades with the previous grade, or with 0 at the start.
            List<double> result = new List<double>();
            if (Elevation == null)
            {
                return null;
            }

            for (int i = 0; i < Point.Count - 1; i++)
            {
                double hypotenuseStep = Elevation[i + 1] - Elevation[i];
                if (hypotenuseStep == 0)
                {
                    result.Add(0);
                    continue;
                }
                //两点最近距离 固定距离
                double hypotenuse = StepDistance[i];
                //这一步没有前进无法判断坡度
                if (hypotenuse == 0 && i > 0)
                {
                    result.Add(result[result.Count - 1]);
                    continue;
                }
                //两点距离 勾股定理计算
                double side = Math.Sqrt(hypotenuse * hypotenuse - hypotenuseStep * hypotenuseStep);
                if (side == 0)
                {
                    result.Add(result[result.Count - 1]);
                    continue;
                }
                //勾(海拔)除以股(距离) 得出 当前该步数的坡度
                result.Add(hypotenuseStep / side * 100);
            }

            //海拔前后无法比较
            for (int i = 0; i < result.Count; i++)
            {
                //使用前一项坡度
                if (double.IsNaN(result[i]) && i != 0)
                {
                    result[i] = result[i - 1];
                }
                else if (double.IsNaN(result[i]) && i == 0)
                {
                    result[i] = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// 获取每个步距前方距起始的距离
        /// </summary>
        /// <returns></returns>
        private List<double> GetStepToStartDistance()
        {
            // Running sum of StepDistance, where entry i is the distance from the start to point
            // i+1: steps 100, 200 and 0 give 100, 300 and 300.
            if (StepDistance != null)
            {
                List<double> result = new List<double>();
                double totalDistance = 0;
                for (int i = 0; i < StepDistance.Count; i++)
                {
                    totalDistance += StepDistance[i];
                    result.Add(totalDistance);
                }
                return result;
            }
            return null;
        }
    }
}
