/*
 * Route point list loaded from JSON, together with its type and total length. Assigning a non-null
 * List first fills each point's Distance to the next point and then its Grade. The order matters
 * because grades read those distances. The last point is left as it came, and changing items after
 * assignment recomputes neither value.
 */
using GeoJSON.Net.Geometry;
using Rhino.ZalriTra.CefGis.Units;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Rhino.ZalriTra.CefGis.Model.RouteModels
{
    public class MapDataModel
    { 
        private List<Item> _List;//列表
        
        /// <summary>
        /// 数据类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 路线总长度
        /// </summary>
        public double TotalDistance { get; set; }

        /// <summary>
        /// 坐标点信息
        /// </summary>
        public List<Item> List
        {
            get { return _List; }
            set
            {
                _List = value;
                if (_List == null)
                {
                    return;
                }

                CalcDistance();
                CalcGrade();
            }
        }

        /// <summary>
        /// 计算两点之间距离
        /// </summary>
        private void CalcDistance()
        {
            for (int i = 0; i < _List.Count - 1; i++)
            {
                // Each point's pair is passed to GetDistances as Point[1], Point[0].
                double distance = TurfHelper.GetDistances(new double[] { _List[i].Point[1], _List[i].Point[0] }, new double[] { _List[i + 1].Point[1], _List[i + 1].Point[0] });
                _List[i].Distance = distance;
            }
        }

        /// <summary>
        /// 计算两点之间的坡度
        /// 两点之间海拔之差除以两点之间的距离， 得出的就是坡度
        /// </summary>
        private void CalcGrade()
        {
            for (int i = 0; i < _List.Count - 1; i++)
            {
                double elevationStep = _List[i + 1].Elevation - _List[i].Elevation;
                if (elevationStep == 0)
                {
                    _List[i].Grade = 0;
                    continue;
                }

                // Distance is taken as the hypotenuse along the slope, so the horizontal run is
                // sqrt(distance² - rise²) and the grade is rise over run in percent: a distance of
                // 100 with a rise of 6 gives a run of 99.82 and a grade of 6.0108.
                double hypotenuse = _List[i].Distance;
                // A zero-length step copies the previous grade. For the first point it falls
                // through to the square root instead, which gives NaN and so a grade of 0.
                if (hypotenuse == 0 && i > 0)
                {
                    _List[i].Grade = _List[i - 1].Grade;
                    continue;
                }

                double side = Math.Sqrt(hypotenuse * hypotenuse - elevationStep * elevationStep);
                // NaN means the rise exceeds the step length, which has no real run, so the grade
                // is set to 0.
                if (double.IsNaN(side))
                {
                    _List[i].Grade = 0;
                    continue;
                }

                if (side == 0)
                {
                    _List[i].Grade = _List[i - 1].Grade;
                    continue;
                }
                _List[i].Grade = Math.Round(elevationStep / side * 100, 4);
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public class Item
        {
            public double[] Point { get; set; } //点信息
            public double Distance { get; set; } //距离
            public double Elevation { get; set; } //海拔
            public double Grade { get; set; } //坡度
        }
    }
}
