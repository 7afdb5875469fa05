/*
 * Checks the two file readers: WorkoutFileReader on a workout's encrypted course stored in the
 * local database, and WorkoutRecordFileReader on the lines of a ride file.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    public class WorkoutFileTests
    {
        /// <summary>
        /// The reader takes the first course column as minutes: the last point at 10 gives 600
        /// ticks.
        /// </summary>
        const string Course = "[COURSE HEADER]\r\nVERSION = 2\r\n[END COURSE HEADER]\r\n" +
            "[COURSE DATA]\r\n0\t50\r\n5\t50\r\n5\t80\r\n10\t100\r\n[END COURSE DATA]\r\n" +
            "[INTERVAL DATA]\r\n0\t300\tWarm up\r\n300\t600\tBuild\t90\tKeep it smooth\r\n[END INTERVAL DATA]";

        [Fact]
        public void SyncedWorkoutIsDecryptedAndReadAsACourse()
        {
            TestDatabase.Create();
            // The reader takes only the workout id and reads the stored encrypted Data.
            new WorkoutService().AddOrUpdate(new Workout { Id = 7, Name = "Steps", Data = WorkoutEncryptService.Encrypt(Course) });

            var reader = new WorkoutFileReader(7);

            Assert.Equal(Course, reader.SourceTxt);
            Assert.Equal(600, reader.TotalTicks);
            // At 300 s both points at minute 5 apply, so both 50 and 80 come back.
            Assert.Equal(new[] { 50.0, 80.0 }, reader.TargetPowerPercent(300));
            // 450 s is 7.5 minutes, halfway from 80 at minute 5 to 100 at minute 10, which gives
            // 90.
            Assert.Equal(new[] { 90.0 }, reader.TargetPowerPercent(450));
            // Past the last point, its value of 100 holds.
            Assert.Equal(new[] { 100.0 }, reader.TargetPowerPercent(900));
            var intervals = reader.IntervalData();
            Assert.Equal(2, intervals.Count);
            Assert.Equal("Build", intervals[1].Name);
            Assert.Equal(90, intervals[1].TargetCad);
            Assert.Equal("Keep it smooth", intervals[1].Hint);
            // At 100 s the next interval starts at 300 s, which is 200 s away.
            Assert.Equal(TimeSpan.FromSeconds(200), reader.TimeToNextInterval(100));
            // Past the last point and every interval nothing is left to count down.
            Assert.Equal(TimeSpan.Zero, reader.TimeToNextInterval(900));
            // Empty bytes decrypt to an empty string rather than failing.
            Assert.Equal("", WorkoutEncryptService.Decrypt(new byte[0]));
        }

        [Fact]
        public void RideFileSkipsTheWorkoutDataBlockAndReadsSamplesAndIntervals()
        {
            // The lines between the WORKOUT DATA markers are skipped. Five- and seven-field lines
            // are samples, the ten-field line is an interval, and the malformed line is dropped.
            var reader = new WorkoutRecordFileReader(new[]
            {
                "[WORKOUT DATA]", "0,1,2,3,4", "[END WORKOUT DATA]",
                "1,180,200,85,140",
                "2,190,200.6,null,null,31.5,0.02",
                "0,600,Build,210,205,200,150,92,120,35",
                "not,a,row"
            });

            Assert.Equal(2, reader.WorkoutRecords.Count);
            Assert.Equal(180, reader.WorkoutRecords[0].Power);
            Assert.Equal(140, reader.WorkoutRecords[0].HeartRate);
            Assert.Null(reader.WorkoutRecords[1].Cadence);
            // The target power 200.6 comes out as 200.
            Assert.Equal(200, reader.WorkoutRecords[1].TargetPower);
            Assert.Equal(0.02, reader.WorkoutRecords[1].Distance);
            var interval = Assert.Single(reader.WorkoutRecordIntervals);
            Assert.Equal("Build", interval.Name);
            Assert.Equal(600, interval.End);
            Assert.Equal(35, interval.TSS);
        }
    }
}
