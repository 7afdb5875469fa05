/*
 * Works out training figures from per-second samples. GetMaxAP slides a window of the given length
 * one sample at a time and returns the first window with the highest rounded average power, keyed
 * by that window's first Ticks. GetNP averages power over whole 30-sample blocks, raises each
 * block average to the fourth power, and returns the fourth root of their mean. CalculateIF
 * applies the same fourth-power mean to sliding 30-tick windows of a course's FTP percentages, so
 * a course held at 80% gives 0.8.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.ZalriTra.Helper
{
    /// <summary>
    /// NP and best powers of a ride's per-second samples, as StartPlan stores them with the record,
    /// and the IF of a course, as WorkoutEditViewModel stores it with the workout.
    /// </summary>
    public class WorkoutDataHelper
    {
        public static KeyValuePair<int, double> GetMaxAP(IList<WorkoutData> list, int second)
        {
            if (list.Count < second)
            {
                return new KeyValuePair<int, double>(0, 0);
            }
            Dictionary<int, double> rankingList = new Dictionary<int, double>();
            for (int i = 0; i <= list.Count() - second; i++)
            {
                var takeList = list.Skip(i).Take(second);
                if (!takeList.Any())
                {
                    break;
                }

                // Each window is keyed by its first sample's Ticks, so Ticks must be unique: Add
                // throws on a repeated key.
                rankingList.Add(list[i].Ticks, Math.Round(takeList.Average(s => s.Power)));
            }
            
            return rankingList.Where(s => s.Value == rankingList.Max(s1 => s1.Value)).FirstOrDefault();
        }

        /// <summary>
        /// 获取NP值
        /// </summary>
        /// <param name="list"></param>
        public static double GetNP(List<WorkoutData> list)
        {
            var no = new List<double>();
            // Only whole blocks count, and each block average is truncated to int before the
            // fourth power. For example, 65 samples make 2 blocks and the last 5 samples are
            // dropped.
            var x = list.Count / 30;
            for (var i = 0; i < x; i++)
            {
                var m = (int)list.Skip(i * 30).Take(30).Average(a => a.Power);
                var m1 = Math.Pow(m, 4);
                no.Add(m1);
            }
            var zs = 0.25;
            if (no.Count == 0)
            {
                return 0;
            }
            return Math.Pow(no.Sum() / no.Count, zs);
        }

        public static double CalculateIF(WorkoutFileReader reader)
        {
            List<double> list = new List<double>();
            var courseDataList = reader.GetCourseDataList();
            // Windows stop 30 ticks before TotalTicks and need 30 course entries each. A course of
            // 30 ticks or fewer therefore gives 0.
            for (int i = 0; i < reader.TotalTicks - 30; i++)
            {
                var source = courseDataList.Skip(i).Take(30);
                if (source.Count() >= 30)
                {
                    list.Add(Math.Pow(source.Average((f) => f.FtpPercent * 0.01), 4.0));
                }
            }
            if (list.Any())
            {
                return Math.Pow(list.Average(), 0.25);
            }
            return 0.0;
        }
    }
}
