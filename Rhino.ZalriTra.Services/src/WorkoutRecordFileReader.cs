/*
 * Turns the lines of a ride record into two lists, classifying each line by its comma count. Lines
 * with five or seven fields become WorkoutData records, and lines with ten fields become interval
 * summaries. Lines between the "[WORKOUT DATA]" and "[END WORKOUT DATA]" markers are skipped, and
 * so are lines with any other field count.
 */
using System;
using System.Collections.Generic;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 骑行记录文件 Reader
    /// </summary>
    public class WorkoutRecordFileReader
    {
        public List<WorkoutData> WorkoutRecords { get; set; }
        /// <summary>
        /// 记录文件中包含的区间
        /// </summary>
        public List<WorkoutRecordIntervalItem> WorkoutRecordIntervals { get; set; }

        /// <summary>
        /// Holds one ten-field interval line. The fields follow the column order used by the
        /// constructor.
        /// </summary>
        public class WorkoutRecordIntervalItem
        {
            public string Name;
            public int Start;
            public int End;
            public int NP;
            public int Power;
            public int TargetPower;
            public int Heart;
            public int Cadence;
            public int KJ;
            public int TSS;
        }

        public WorkoutRecordFileReader(string[] lines)
        {
            WorkoutRecords = new List<WorkoutData>();
            WorkoutRecordIntervals = new List<WorkoutRecordIntervalItem>();
            var isWorkoutData = false;
            foreach (var line in lines)
            {
                // Markers are compared case-insensitively against the whole line. The start marker
                // sets the flag before the skip check, so the marker line itself is skipped too.
                if (line.Equals("[WORKOUT DATA]",StringComparison.InvariantCultureIgnoreCase))
                {
                    isWorkoutData = true;
                }
                if (line.Equals("[END WORKOUT DATA]", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The end marker clears the flag and then falls through to the field count.
                    // Since it has no commas it is not added to either list.
                    isWorkoutData = false;
                }

                if (isWorkoutData)
                    continue;
                
                if (line.Split(',').Length == 5 || line.Split(',').Length == 7)
                {
                    var workoutRecord = new WorkoutData(line);
                    WorkoutRecords.Add(workoutRecord);
                }
                else if(line.Split(',').Length == 10)
                {
                    // Columns in order: start, end, name, NP, power, target power, heart, cadence,
                    // KJ and TSS. Each number goes through CommonHelper.ConvertToInt.
                    WorkoutRecordIntervals.Add(new WorkoutRecordIntervalItem
                    {
                        Start = CommonHelper.ConvertToInt(line.Split(',')[0]),
                        End = CommonHelper.ConvertToInt(line.Split(',')[1]),
                        Name = line.Split(',')[2],
                        NP = CommonHelper.ConvertToInt(line.Split(',')[3]),
                        Power = CommonHelper.ConvertToInt(line.Split(',')[4]),
                        TargetPower = CommonHelper.ConvertToInt(line.Split(',')[5]),
                        Heart = CommonHelper.ConvertToInt(line.Split(',')[6]),
                        Cadence = CommonHelper.ConvertToInt(line.Split(',')[7]),
                        KJ = CommonHelper.ConvertToInt(line.Split(',')[8]),
                        TSS = CommonHelper.ConvertToInt(line.Split(',')[9]),
                    });
                }
            }
        }

    }
}
