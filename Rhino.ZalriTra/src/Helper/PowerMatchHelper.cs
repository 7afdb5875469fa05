/*
 * Turns a stream of measured and target power samples into a watt offset. GetOffset passes each
 * sample to GetOffsetNew. That method skips low-power samples, target jumps and watt spikes. After
 * a warm-up it records target minus measured, and every OffsetAdjustmentPeriod samples it shifts
 * Offset by half the average, capped at MaxStepSize. The offset reached during active intervals
 * (target percent at least 70) is remembered and restored when the next active interval starts.
 * All state lives between calls, so samples must arrive in order on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.ZalriTra.Helper
{
    internal class PowerMatchHelper
    {
        private readonly bool _useOldVersion;
        private int _minimumWattCount;
        private int _count;
        private int _offset;
        private int _previousTarget;
        private int _previousWatts;
        /// <summary>
        /// targetPercent values at or above this mark an active interval, and values below it mark
        /// rest.
        /// </summary>
        public const double ActiveIntervalPowerPercent = 70;
        public const int MinimumWatts = 20;
        public const int OffsetAdjustmentPeriod = 6;
        public const int ThrowOutDifference = 15;
        public const int TargetWattageAdjustmentPeriod = 5;
        public const double Version = 2.1;

        private bool _isActive;
        /// <summary>
        /// Stays null until Offset is set while an interval is active.
        /// </summary>
        private int? _lastActivePowerOffset;

        /// <summary>
        /// Every change made while active is also stored as the offset to restore at the next
        /// active interval.
        /// </summary>
        private int Offset
        {
            get => _offset;
            set
            {
                Log($"Offset changing from {_offset} to {value}");
                _offset = value;

                if (!_isActive)
                    return;

                _lastActivePowerOffset = _offset;
            }
        }

        /// <summary>
        /// Holds the most recent target-minus-measured differences, at most SmoothingPeriod of
        /// them.
        /// </summary>
        private readonly IList<int> _differenceHistory = new List<int>();
        public int MaxStepSize = 5;
        public int SmoothingPeriod = 10;

        /// <summary>
        /// These assignments override the field initializers, so MaxStepSize is 8 and
        /// SmoothingPeriod is 6.
        /// </summary>
        public PowerMatchHelper()
        {
            _useOldVersion = true;
            MaxStepSize = 8;
            SmoothingPeriod = 6;
        }

        private void CalculateNewOffset()
        {
            // Runs only when _count is a multiple of 6 and the history is not empty. After a
            // reset, samples at _count 5 to 11 add 7 entries, trimmed to 6. So the first change
            // comes at _count 6 from one entry, and the next at 12 from six entries.
            if (_differenceHistory.Count < 1 || _count % OffsetAdjustmentPeriod != 0)
                return;

            // Half the average, rounded to even. An average of 9 gives 4.5, which rounds to 4. An
            // average of -20 gives -10, which is then capped to -8.
            double offsetChange = Math.Round(_differenceHistory.Average() / 2, 0);

            if (Math.Abs(offsetChange) > MaxStepSize)
                offsetChange = offsetChange < 0 ? (MaxStepSize * -1) : MaxStepSize;

            Offset += (int)offsetChange;
        }

        public int GetOffset(int watts, int targetWatts, double targetPercent)
        {
            return GetOffsetNew(watts, targetWatts, targetPercent);
        }

        public int GetOffsetNew(int watts, int targetWatts, double targetPercent)
        {
            // Ignore Low Watts if the offset has been reset
            if (watts <= MinimumWatts)
            {
                ResetHistory();
                _minimumWattCount++;
                if (_minimumWattCount >= TargetWattageAdjustmentPeriod && Math.Abs(Offset) >= ThrowOutDifference)
                    Offset = 0;

                return Offset;
            }

            _minimumWattCount = 0;

            // Restore the offset if there was an active interval
            if (targetPercent >= ActiveIntervalPowerPercent && !_isActive)
            {
                _isActive = true;

                if (_lastActivePowerOffset != null)
                {
                    Log($"Setting power match to last active offset: {_lastActivePowerOffset.Value}", true);
                    ResetHistory();
                    Offset = _lastActivePowerOffset.Value;

                    return Offset;
                }

                Log("First Active Interval Detected");
            }

            // Check for onset of rest interval
            if (targetPercent < ActiveIntervalPowerPercent && _isActive)
            {
                Log("Rest Interval Detected", true);
                _isActive = false;
            }

            // Ignore changes in target watts > MaxStepSize
            if (_previousTarget != 0 && Math.Abs(targetWatts - _previousTarget) > MaxStepSize)
            {
                Log($"Ignoring change in target watts '{Math.Abs(targetWatts - _previousTarget)}'");
                _previousTarget = targetWatts;
                ResetHistory();

                return Offset;
            }

            // _previousWatts starts at 0, so the first sample above 20 W is always dropped here.
            // Only the watt value is stored, and the next sample is compared with it.
            if (Math.Abs(watts - _previousWatts) > ThrowOutDifference)
            {
                Log($"Ignoring watt difference of '{Math.Abs(watts - _previousWatts)}'");
                _previousWatts = watts;
                return Offset;
            }

            _previousTarget = targetWatts;
            _previousWatts = watts;

            // The difference is positive when measured power is below target, which raises the
            // offset.
            IncrementDifferenceHistory(targetWatts - watts);
            _count++;
            CalculateNewOffset();

            return Offset;
        }

        private void IncrementDifferenceHistory(int value)
        {
            // Skips the first 5 samples after each ResetHistory, so readings just after a change
            // are not averaged.
            if (_count < TargetWattageAdjustmentPeriod)
                return;

            _differenceHistory.Add(value);

            // Drops the oldest entries so the average covers only the last SmoothingPeriod
            // samples.
            while (_differenceHistory.Count > SmoothingPeriod)
            {
                _differenceHistory.RemoveAt(0);
            }
        }

        private void Log(string message, bool logAlways = false)
        {
        }

        /// <summary>
        /// Offset is set through its setter, so a reset during an active interval also stores 0 as
        /// the offset to restore. The active flag and the previous watt and target values are kept.
        /// </summary>
        public void Reset()
        {
            Log("RESET, true");
            ResetHistory();
            _minimumWattCount = 0;
            Offset = 0;
        }

        /// <summary>
        /// Clears the warm-up count and differences but leaves Offset alone.
        /// </summary>
        private void ResetHistory()
        {
            _count = 0;
            _differenceHistory.Clear();
        }

        /// <summary>
        /// Differs from GetOffsetNew in three ways: it checks watt spikes before target changes, it
        /// records measured minus target, and it subtracts a capped average every SmoothingPeriod
        /// samples before clearing the history.
        /// </summary>
        private int GetOffsetOld(int watts, int targetWatts, double targetPercent)
        {
            // Ignore Low Watts if the offset has been reset
            if (watts <= MinimumWatts)
            {
                ResetHistory();
                _minimumWattCount++;
                if (_minimumWattCount >= TargetWattageAdjustmentPeriod && Math.Abs(Offset) >= ThrowOutDifference)
                    Offset = 0;

                return Offset;
            }

            _minimumWattCount = 0;

            // Restore the offset if there was an active interval
            if (targetPercent >= ActiveIntervalPowerPercent && !_isActive)
            {
                _isActive = true;

                if (_lastActivePowerOffset != null)
                {
                    Log($"Setting power match to last active offset: {_lastActivePowerOffset.Value}", true);
                    ResetHistory();
                    Offset = _lastActivePowerOffset.Value;

                    return Offset;
                }

                Log("First Active Interval Detected");
            }

            // Check for onset of rest interval
            if (targetPercent < ActiveIntervalPowerPercent && _isActive)
            {
                Log("Rest Interval Detected", true);
                _isActive = false;
            }

            // Ignore laps with watt differences > ThrowOutDifference
            if (Math.Abs(watts - _previousWatts) > ThrowOutDifference)
            {
                Log($"Ignoring watt difference of '{Math.Abs(watts - _previousWatts)}'");
                _previousWatts = watts;
                return Offset;
            }

            // Ignore changes in target watts > MaxStepSize
            if (_previousTarget != 0 && Math.Abs(targetWatts - _previousTarget) > MaxStepSize)
            {
                Log($"Ignoring change in target watts '{Math.Abs(targetWatts - _previousTarget)}'");
                _previousTarget = targetWatts;
                ResetHistory();

                return Offset;
            }

            _previousTarget = targetWatts;
            _previousWatts = watts;

            IncrementDifferenceHistory(watts - targetWatts);
            _count++;

            // With SmoothingPeriod 6, warm-up included, Offset changes only on every sixth
            // accepted sample.
            if (_count < SmoothingPeriod)
                return Offset;

            Offset -= AverageDifference();

            ResetHistory();

            return Offset;
        }

        private int AverageDifference()
        {
            int sum = 0;
            int count;
            for (count = 0; count < _differenceHistory.Count; count++)
            {
                sum += _differenceHistory[count];
            }

            int average = sum / (count + 1);

            // The clamp to ±MaxStepSize means one adjustment moves Offset by at most 8 with the
            // constructor's settings.
            if (average > MaxStepSize)
                average = MaxStepSize;

            if (average < MaxStepSize * -1)
                average = MaxStepSize * -1;

            return average;
        }
    }
}
