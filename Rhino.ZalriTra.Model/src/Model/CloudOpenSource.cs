/*
 * Workout course shapes: two time-plus-FTP-percentage points and one described interval with
 * start, end, target power, cadence and hint.
 */
namespace Rhino.ZalriTra.Model
{
    public class CourseData
    {
        public int Seconds { get; set; }
        public int FtpPercent { get; set; }
    }

    public class CourseDataVerbose
    {
        public int Seconds { get; set; }
        /// <summary>
        /// Float here, unlike CourseData's int, so a value such as 87.5 keeps its fraction.
        /// </summary>
        public float FtpPercent { get; set; }
    }

    public class CourseIntervalData
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Name { get; set; }
        public bool IsFake { get; set; }
        public bool TestInterval { get; set; }
        public double StartTargetPowerPercent { get; set; }
        public int TargetCad { get; set; }
        public string Hint { get; set; }
    }
}
