/*
 * Acts as a clock that starts at a given DateTime and advances by the time the high-resolution
 * Stopwatch counter measures from construction.
 */
using System;
using System.Diagnostics;

namespace Rhino.ZalriTra.Helper
{
    public class CustomDateTime
    {
        private DateTime _dateTime;
        /// <summary>
        /// Captured when the instance is created, so elapsed time counts from construction.
        /// </summary>
        private long StartingTime = Stopwatch.GetTimestamp();

        public CustomDateTime(DateTime dateTime)
        {
            this._dateTime = dateTime;
        }

        public DateTime GetDateTime()
        {
            //get sec
            double numberOfSeconds = (Stopwatch.GetTimestamp() - StartingTime)
                                      * (1.0 / Stopwatch.Frequency);

            // For example, after 2.5 s of counter time this returns the start value plus 2.5 s.
            return _dateTime.AddSeconds(numberOfSeconds);
        }
    }
}
