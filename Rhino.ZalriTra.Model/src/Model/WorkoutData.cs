/*
 * One ride sample that reads itself from, and writes itself to, a comma-separated text line. The
 * constructor and Write use the same field order: Ticks, Power, TargetPower, Cadence, HeartRate,
 * Speed, Distance. A missing value is written as the word null.
 */
using System;

namespace Rhino.ZalriTra.Model
{
    public class WorkoutData
    {
        public int Ticks { get; set; }
        public double? Cadence { get; set; }
        public int? HeartRate { get; set; }
        public double Power { get; set; }
        public double TargetPower { get; set; }
        public double? Speed { get; set; }
        public double Distance { get; set; }
        public WorkoutData()
        {
        }

        /// <summary>
        /// The line needs at least five fields, or indexing throws; with exactly seven fields,
        /// Speed and Distance are read too. For example, "12,180,200.6,90,null" gives Ticks 12,
        /// Power 180, TargetPower 200, Cadence 90 and no heart rate.
        /// </summary>
        public WorkoutData(string item)
        {
            Ticks = ConvertToInt(item.Split(',')[0]);
            // Power goes through ConvertToInt, so a decimal such as 180.5 fails to parse and
            // becomes 0.
            Power = ConvertToInt(item.Split(',')[1]);
            if (!string.IsNullOrWhiteSpace(item.Split(',')[2]))
            {
                // double.Parse uses the current culture and throws on a non-number, unlike
                // ConvertToInt, which falls back to 0.
                TargetPower = Math.Floor(double.Parse(item.Split(',')[2]));
            }
            if (!string.IsNullOrWhiteSpace(item.Split(',')[3]) && item.Split(',')[3] != "null")
            {
                Cadence = Math.Floor(double.Parse(item.Split(',')[3]));
            }
            if (!string.IsNullOrWhiteSpace(item.Split(',')[4]) && item.Split(',')[4] != "null")
            {
                HeartRate = ConvertToInt(item.Split(',')[4]);
            }

            if (item.Split(',').Length == 7)
            {
                string tmSpeed = item.Split(',')[5];
                if (!string.IsNullOrWhiteSpace(tmSpeed) && tmSpeed != "null")
                {
                    Speed = double.Parse(tmSpeed);
                }
                Distance = double.Parse(item.Split(',')[6]);
            }
        }

        /// <summary>
        /// Always writes seven fields, so the output is read back with Speed and Distance. A null
        /// Speed formats as an empty field, which the constructor skips.
        /// </summary>
        public string Write()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6}", Ticks, Power, TargetPower.ToString("0.####"), Cadence.HasValue ? Cadence.Value.ToString("0.####") : "null", HeartRate.HasValue ? HeartRate.ToString() : "null",
               Speed, Distance.ToString("0.####"));
        }
        /// <summary>
        /// Returns 0 for null or for any text that int.TryParse rejects.
        /// </summary>
        private int ConvertToInt(object value)
        {
            if (value == null)
            {
                return 0;
            }
            var t = 0;
            int.TryParse(value.ToString(), out t);
            return t;
        }
    }
}
