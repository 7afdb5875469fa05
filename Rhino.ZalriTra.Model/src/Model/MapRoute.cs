/*
 * Route catalog entry: identity, area, owner and state, distance and elevation figures, cover and
 * elevation image paths, an end point, and per-user flags such as favorite and 3D support. Several
 * flags and figures are nullable, so null stays distinct from false or zero.
 */
using System;

namespace Rhino.ZalriTra.Model
{
    public class MapRoute
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Dec { get; set; }
        public string DirPath { get; set; }
        public int Area { get; set; }
        public string AreaName { get; set; }
        public DateTime? CreateTime { get; set; }
        public int UserId { get; set; }
        public bool? IsUsable { get; set; }
        public bool? IsOfficial { get; set; }
        public string Hash { get; set; }
        public double Distance { get; set; }
        public double EleDifference { get; set; }
        public int GapLength { get; set; }
        public double? TotalClimb { get; set; }
        public DateTime UpdateTime { get; set; }
        public int State { get; set; }
        public string CoverImage { get; set; }
        public string ElevationPath { get; set; }
        public double? Near { get; set; }
        public string NickName { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same Point array, so writing Point[0]
        /// through either object changes both, while assigning a new Point to one leaves the other
        /// unchanged.
        /// </summary>
        public MapRoute Clone()
        {
            return (MapRoute)this.MemberwiseClone();
        }

        /// <summary>
        /// 路棒终点坐标[经度,纬度]
        /// </summary>
        public double[] Point { get; set; }

        public string Address { get; set; }

        public double AverageGrade { get; set; }

        /// <summary>
        /// 是否收藏
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// 是否支持3D
        /// </summary>
        public bool Enable3D { get; set; } = false;
    }

}
