/*
 * Reads a stored workout's text by id, parses its tab-separated course rows and interval rows, and
 * answers time-based questions about the ride. The constructor fetches the text and runs Read,
 * which steps through the lines as a small state machine. Bracketed marker lines switch the
 * current section, and every other line goes to that section's parser. The parsed lists and
 * TotalTicks are filled only at construction. TargetPowerPercent, GetCourseDataList and
 * TimeToNextInterval then query those lists by seconds from the start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.Services
{
    public class WorkoutFileReader
    {
        private static readonly Regex HeaderBegin = new Regex(@"\[COURSE HEADER\]");
        private static readonly Regex DataBegin = new Regex(@"\[COURSE DATA\]");
        private static readonly Regex TextBegin = new Regex(@"\[COURSE TEXT\]");
        private static readonly Regex IntervalBegin = new Regex(@"\[INTERVAL DATA\]");
        private static readonly Regex PeakPowerPhaseTargetsBegin = new Regex(@"\[PEAK POWER PHASE TARGETS\]");
        private static readonly Regex ModeBegin = new Regex(@"\[MODE DATA\]");
        /// <summary>
        /// Matches any bracketed marker that starts with END, such as "[END COURSE DATA]", and
        /// sends Read back to the None state so that lines between sections are ignored.
        /// </summary>
        private static readonly Regex SectionEnd = new Regex(@"\[END.+\]");

        private static readonly Regex VersionRegex = new Regex(@"VERSION = (.+)");
        private static readonly Regex UnitsRegex = new Regex(@"UNITS = (.+)");
        private static readonly Regex DescriptionRegex = new Regex(@"DESCRIPTION = (.+)");

        /// <summary>
        /// Holds the seconds value of the last course data row parsed, which sets how many entries
        /// GetCourseDataList produces.
        /// </summary>
        public int TotalTicks { get; private set; }

        public string SourceTxt { get; private set; }

        /// <summary>
        /// Keeps course rows in file order. TargetPowerPercent uses Find and FindLast, which pick
        /// rows by that order.
        /// </summary>
        private readonly List<CourseData> _courseDataList = new List<CourseData>();
        private readonly List<CourseIntervalData> _actualIntervalDataList = new List<CourseIntervalData>();

        private WorkoutService _workoutService = new WorkoutService();

        public WorkoutFileReader(int id)
        {
            var workout = _workoutService.GetById(id);

            SourceTxt = workout.DataTxt;

            // Only CRLF separates lines here. Each resulting line is then classified by
            // DetermineSection.
            var lines = workout.DataTxt.Split(new[] { "\r\n" }, StringSplitOptions.None);

            Read(lines);
        }

        /// <summary>
        /// Expands the sparse course rows into one entry per second, from 0 up to TotalTicks - 1,
        /// each holding the interpolated percentage. With no course rows the list is empty.
        /// </summary>
        public List<CourseDataVerbose> GetCourseDataList()
        {
            var list = new List<CourseDataVerbose>();
            if (_courseDataList.Count > 0)
            {
                for (int i = 0; i < TotalTicks; i++)
                {
                    var courseDataVerbose = new CourseDataVerbose();
                    courseDataVerbose.Seconds = i;
                    // Takes the first value only, so at a second holding two rows, the row listed
                    // first in the file is used.
                    courseDataVerbose.FtpPercent = (float)TargetPowerPercent(i)[0];
                    list.Add(courseDataVerbose);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by a caller affect later queries.
        /// </summary>
        public List<CourseData> CourseData()
        {
            return _courseDataList;
        }

        public List<CourseIntervalData> IntervalData()
        {
            return _actualIntervalDataList;
        }


        private void Read(IEnumerable<string> lines)
        {
            var workoutSection = WorkoutFileSection.None;
            foreach (var line in lines)
            {
                var newWorkoutSection = DetermineSection(line);
                if (WorkoutFileSection.NoChange != newWorkoutSection)
                {
                    workoutSection = newWorkoutSection;
                    // The marker line itself is never parsed. It only changes the section.
                    continue;
                }

                // The None, PeakPowerPhaseTarget and Mode states have no case, so their lines are
                // skipped. Header and text lines reach parsers whose bodies are empty.
                switch (workoutSection)
                {
                    case WorkoutFileSection.Header:
                        ParseHeaderLine(line);
                        break;
                    case WorkoutFileSection.Data:
                        ParseDataLine(line);
                        break;
                    case WorkoutFileSection.Text:
                        ParseTextLine(line);
                        break;
                    case WorkoutFileSection.Interval:
                        ParseIntervalLine(line);
                        break;
                }
            }
        }

        private void ParseHeaderLine(string line)
        {

        }

        /// <summary>
        /// The first column is minutes and the second is an integer percentage. For example,
        /// "2.5\t80" becomes Seconds 150 (2.5 × 60) with FtpPercent 80.
        /// </summary>
        private void ParseDataLine(string line)
        {
            var data = line.Split(new[] { '\t' });
            var minutes = double.Parse(data[0], CultureInfo.InvariantCulture);
            // This is overwritten by every row, so once Read finishes it equals the seconds of the
            // last data row.
            TotalTicks = (int)Math.Round(minutes * 60);
            _courseDataList.Add(new CourseData
            {
                Seconds = TotalTicks,
                FtpPercent = int.Parse(data[1], CultureInfo.InvariantCulture)
            });
        }

        private void ParseTextLine(string line)
        {

        }

        /// <summary>
        /// Columns are start, end and name, and a row needs at least three of them. Five-column
        /// rows add a cadence and a hint. Other lengths keep only the first three columns.
        /// </summary>
        private void ParseIntervalLine(string line)
        {
            var data = line.Split(new[] { '\t' });
            var intervalData = new CourseIntervalData
            {
                Start = int.Parse(data[0], CultureInfo.InvariantCulture),
                End = int.Parse(data[1], CultureInfo.InvariantCulture),
                Name = data[2],
            };
            if (data.Length == 5)
            {
                intervalData.TargetCad = int.Parse(data[3]);
                intervalData.Hint = data[4];
            }
            else if (data.Length == 6)
            {
                // In six-column rows, column 4 is skipped and the hint comes from the last column.
                intervalData.TargetCad = int.Parse(data[3]);
                intervalData.Hint = data[5];
            }
            _actualIntervalDataList.Add(intervalData);
        }

        /// <summary>
        /// Returns NoChange for any line that is not a section marker. END markers are tested
        /// first.
        /// </summary>
        private static WorkoutFileSection DetermineSection(string line)
        {
            if (SectionEnd.IsMatch(line))
                return WorkoutFileSection.None;
            if (HeaderBegin.IsMatch(line))
                return WorkoutFileSection.Header;
            if (DataBegin.IsMatch(line))
                return WorkoutFileSection.Data;
            if (TextBegin.IsMatch(line))
                return WorkoutFileSection.Text;
            if (IntervalBegin.IsMatch(line))
                return WorkoutFileSection.Interval;
            if (PeakPowerPhaseTargetsBegin.IsMatch(line))
                return WorkoutFileSection.PeakPowerPhaseTarget;
            if (ModeBegin.IsMatch(line))
                return WorkoutFileSection.Mode;
            return WorkoutFileSection.NoChange;
        }

        /// <summary>
        /// Returns the target percentage at a given second. A single value is interpolated linearly
        /// between the surrounding course rows. Two values are returned when the second holds a
        /// step change.
        /// </summary>
        public double[] TargetPowerPercent(int ticks)
        {
            var some = _courseDataList.Where(cd => cd.Seconds == ticks).ToArray();
            // Two rows with the same seconds mark a vertical step. Both values are returned in
            // file order, before the step and after it.
            if (some.Length == 2)
            {
                return some.Select(cd => (double)cd.FtpPercent).ToArray();
            }
            // The lower row is the last row at or before ticks, and the higher row is the first
            // row at or after it. This pairing assumes the rows are in ascending seconds order.
            var lower = _courseDataList.FindLast(cd => cd.Seconds <= ticks);
            var higher = _courseDataList.Find(cd => cd.Seconds >= ticks);
            if (lower == null)
            {
                // Before the first row, the target is 0.
                return new[] { 0.0 };
            }
            if (higher == null)
            {
                // After the last row, the last row's value is held.
                return new[] { (double)lower.FtpPercent };
            }
            if (higher.Seconds == ticks)
            {
                return new[] { (double)higher.FtpPercent };
            }
            if (lower.Seconds == ticks)
            {
                return new[] { (double)lower.FtpPercent };
            }
            // For example, with rows (60 s, 50) and (120 s, 80) and ticks 90: slope = 30 / 60 =
            // 0.5, offset = 50 − 0.5 × 60 = 20, and the result is 0.5 × 90 + 20 = 65.
            var slope = (double)(higher.FtpPercent - lower.FtpPercent) / (higher.Seconds - lower.Seconds);
            var offset = lower.FtpPercent - slope * lower.Seconds;
            return new[] { slope * ticks + offset };
        }

        /// <summary>
        /// 返回切换到下个interval的的时间
        /// </summary>
        /// <returns></returns>
        public TimeSpan TimeToNextInterval(int ticks)
        {
            // When intervals overlap at this second, the time left until the end of the second
            // covering interval in list order is returned.
            if (_actualIntervalDataList.Count(id => id.Start <= ticks && id.End >= ticks) > 1)
            {
                return TimeSpan.FromSeconds(_actualIntervalDataList.Where(id => id.Start <= ticks && id.End >= ticks).ToList()[1].End - ticks);
            }
            // Otherwise the nearer of the next course row time and the next interval start is
            // used. For example, at ticks 100 with a row at 150 and an interval starting at 120,
            // the result is 20 seconds.
            if (_courseDataList.Any(cd => cd.Seconds > ticks) && _actualIntervalDataList.Any(i => i.Start > ticks))
            {
                return TimeSpan.FromSeconds(Math.Min(_courseDataList.Where(i => i.Seconds > ticks).Min(i => i.Seconds) - ticks, _actualIntervalDataList.Where(i => i.Start > ticks).Min(i => i.Start) - ticks));
            }
            if (_courseDataList.Any(cd => cd.Seconds > ticks))
            {
                return TimeSpan.FromSeconds(_courseDataList.Where(i => i.Seconds > ticks).Min(i => i.Seconds) - ticks);
            }
            // Only interval starts lie ahead, so the time until the nearest of them is returned.
            if (_actualIntervalDataList.Any(i => i.Start > ticks))
            {
                return TimeSpan.FromSeconds((_actualIntervalDataList.Where(i => i.Start > ticks).Min(i => i.Start) - ticks));
            }
            //最后在区间内（最后一个interval）; past every interval nothing is left
            return TimeSpan.FromSeconds((_actualIntervalDataList.Where(id => id.Start <= ticks && id.End >= ticks).Min(i => (int?)i.End) ?? ticks) - ticks);
        }
    }
}
