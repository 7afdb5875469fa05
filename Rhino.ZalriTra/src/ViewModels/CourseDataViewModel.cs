/*
 * Holds one editable segment of a course: a start time, a duration in minutes and seconds, start
 * and end values, a cadence target, a description and a hint. Setting StartTime derives EndTime by
 * adding the current duration. Changing minutes or seconds only invokes the callback passed to the
 * constructor and does not recompute EndTime here. Changing Start or End sorts the pair into a
 * numbered workout type. When that type exists in WorkoutService.GetTypes, Desc is replaced with
 * its name in the current language.
 */
using Prism.Mvvm;
using System;
using System.Linq;

namespace Rhino.ZalriTra.ViewModels
{
    public class CourseDataViewModel : BindableBase
    {
        /// <summary>
        /// Callback from the owner, invoked after every Mins or Secs assignment; it may be null.
        /// </summary>
        private Action _MinuteChange;
        private TimeSpan? _Time;
        private TimeSpan? _EndTime;
        private int _Minute;
        private int _Secs;
        private int _Start;
        private int _End;
        private string _Desc;
        private int _TargetCad;
        private string _Hint;

        /// <summary>
        /// Example: StartTime 00:10:00 with Mins 5 and Secs 30 gives EndTime 00:15:30. A null
        /// StartTime clears EndTime.
        /// </summary>
        public TimeSpan? StartTime
        {
            get { return _Time; }
            set
            {
                SetProperty(ref _Time, value);
                if (value != null)
                {
                    EndTime = value.Value.Add(new TimeSpan(0, this.Mins, this.Secs));
                }
                else
                {
                    EndTime = null;
                }
            }
        }

        public TimeSpan? EndTime
        {
            get { return _EndTime; }
            // Private setter, because EndTime is only ever derived from StartTime.
            private set { SetProperty(ref _EndTime, value); }
        }

        public int Mins
        {
            get { return _Minute; }
            set
            {
                // Clamped to 0..600, so 700 is stored as 600 and -3 as 0.
                var val = value;
                if (val < 0) val = 0;
                if (val > 600) val = 600;
                SetProperty(ref _Minute, val);
                _MinuteChange?.Invoke();
            }
        }

        public int Secs
        {
            get { return _Secs; }
            set
            {
                var val = value;
                if (val < 0) val = 0;
                if (val > 59) val = 59;
                SetProperty(ref _Secs, val);
                _MinuteChange?.Invoke();
            }
        }

        public int Start
        {
            get { return _Start; }
            // Only the upper bound 999 is enforced and negative values pass through. Every
            // assignment, even of an unchanged value, reruns FtpChange.
            set { SetProperty(ref _Start, value > 999 ? 999 : value); FtpChange(); }
        }

        public int End
        {
            get { return _End; }
            set { SetProperty(ref _End, value > 999 ? 999 : value); FtpChange(); }
        }

        public string Desc
        {
            get { return _Desc; }
            set { SetProperty(ref _Desc, value); }
        }

        public int TargetCad
        {
            get { return _TargetCad; }
            // Capped at 200, with no lower bound.
            set { SetProperty(ref _TargetCad, value > 200 ? 200 : value); }
        }

        public string Hint
        {
            get { return _Hint; }
            set { SetProperty(ref _Hint, value); }
        }

        /// <summary>
        /// The backing fields are written directly, so the initial minute and seconds skip clamping
        /// and do not fire the callback.
        /// </summary>
        public CourseDataViewModel(Action MinuteChange, int minute, int secs)
        {
            this._Minute = minute;
            this._Secs = secs;
            _MinuteChange = MinuteChange;
        } 

        private void FtpChange()
        {
            // Both values at or below zero count as not yet set, so Desc keeps its current value.
            if (Start <= 0 && End <= 0)
                return;

            int workoutType = 0;
            // Types 1 to 7 need Start and End in the same band: 0-56, 57-76, 77-91, 92-106,
            // 107-121, 122-150, above 150. A pair spanning bands, such as Start 50 and End 80,
            // falls to type 8.
            if (Start >= 0 && Start <= 56 && End >= 0 && End <= 56)
            {
                workoutType = 1;
            }
            else if (Start > 56 && Start <= 76 && End > 56 && End <= 76)
            {
                workoutType = 2;
            }
            else if (Start > 76 && Start <= 91 && End > 76 && End <= 91)
            {
                workoutType = 3;
            }
            else if (Start > 91 && Start <= 106 && End > 91 && End <= 106)
            {
                workoutType = 4;
            }
            else if (Start > 106 && Start <= 121 && End > 106 && End <= 121)
            {
                workoutType = 5;
            }
            else if (Start > 121 && Start <= 150 && End > 121 && End <= 150)
            {
                workoutType = 6;
            }
            else if (Start > 150 && End > 150)
            {
                workoutType = 7;
            }
            else
            {
                workoutType = 8;
            }
            if (workoutType > 0)
            {
                // A new WorkoutService is built here. SingleOrDefault returns null when no type
                // has this id and throws if several do.
                var workType = new Services.WorkoutService().GetTypes().SingleOrDefault(d => d.Id == workoutType);
                if (workType != null)
                {
                    // The language code "en" selects EnglishName; any other code uses Name.
                    this.Desc = Model.PubCommData.Language == "en" ? workType.EnglishName : workType.Name;
                }
            }
        }
    }
}
