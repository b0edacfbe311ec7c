using System;
using Branelor.Multiwell.GUI.ViewModels;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// A whole-number time paired with the unit it should be shown in.
    /// </summary>
    internal struct TimeInfo
    {
        public long Time { get; }
        public enTimerUnit Unit { get; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="time">The time value</param>
        /// <param name="unit">The <see cref="enTimerUnit"/></param>
        public TimeInfo(long time, enTimerUnit unit)
        {
            this.Time = time;
            this.Unit = unit;
        }

        /// <summary>
        /// Automatically determines the best unit to display a given time in microseconds. A value that is
        /// <c>factor * 60 * 60</c> will be converted into <c>factor</c> hours. If the value is a multiple of
        /// <c>60 * 60 * 1000000</c> but lower than <c>factor * 60 * 60 * 1000000</c> the time will be
        /// converted to minutes. Everything else will be displayed in seconds.
        /// Negative values are always displayed in seconds.
        /// </summary>
        /// <param name="timeInMicroSeconds">The time information in micro seconds</param>
        /// <returns>A <see cref="TimeInfo"/> value.</returns>
        public static TimeInfo GetTimeInfo(Int64 timeInMicroSeconds)
        {
            Int64 time;

            // Converts through double and truncates toward zero. For example, 1,500,000 µs gives 1
            // s and -1,500,000 µs gives -1 s. Values above 2^53 µs lose precision.
            time = (Int64)(timeInMicroSeconds * 1e-6);

            enTimerUnit unit;
            // For example, 7,200 s gives 2 h, 5,400 s gives 90 min and 90 s stays 90 s. Zero and
            // negatives always stay in seconds.
            if ((time % 3600 == 0) && (time > 0))
            {
                time /= 3600;
                unit = enTimerUnit.h;
            }
            else if ((time % 60 == 0) && (time > 0))
            {
                time /= 60;
                unit = enTimerUnit.min;
            }
            else
            {
                unit = enTimerUnit.s;
            }

            return new TimeInfo(time, unit);
        }

        /// <summary>
        /// Automatically determines the best unit to display a given time in microseconds, but keeps the unit supplied by enTimerUnit. 
        /// A value that is <c>factor * 60 * 60</c> will be converted into <c>factor</c> hours, and if timerUnit 'h' is supplied. 
        /// If timerUnit is 'min' and the value is a multiple of <c>60 * 60 * 1000000</c> but lower than <c>factor * 60 * 60 * 1000000</c> the time will be
        /// converted to minutes. 
        /// Everything else will be displayed in seconds, i.e., only the supplied unit 's' will prolong to seconds.
        /// </summary>
        /// <param name="timeInMicroSeconds">The time information in micro seconds</param>
        /// <param name="timerUnit">The intended display unit</param>
        /// <returns>A <see cref="TimeInfo"/> value.</returns>
        public static TimeInfo GetTimeInfoKeepUnit(Int64 timeInMicroSeconds, enTimerUnit timerUnit)
        {
            Int64 time;

            // Division truncates. For example, 5,400 s in min gives 90, but 90 s in h gives 0.
            time = (Int64)(timeInMicroSeconds * 1e-6);

            switch ( timerUnit)
            {
                case enTimerUnit.min:
                    time /= 60;
                    break;
                case enTimerUnit.h:
                    time /= 3600;
                    break;
                case enTimerUnit.s: 
                    break;
                default:
                    throw new ArgumentOutOfRangeException("timerUnit");

            }

            return new TimeInfo(time, timerUnit);
        }


        /// <summary>
        /// Calculate a time value (in micro seconds) from the given time and unit.
        /// </summary>
        /// <param name="time">The time value.</param>
        /// <param name="unit">The time unit.</param>
        /// <returns>The time value in micro seconds.</returns>
        public static Int64 GetTime(Int64 time, enTimerUnit unit)
        {
            switch (unit)
            {
                case enTimerUnit.s:
                    // Large inputs exceed Int64 range. The maximum is about 2.5 billion hours in
                    // microseconds.
                    return time * 1000000;
                case enTimerUnit.min:
                    return time * 1000000 * 60;
                case enTimerUnit.h:
                    return time * 1000000 * 3600;
                default:
                    throw new ArgumentOutOfRangeException("unit");
            }
        }

        /// <summary>
        /// Calculate a time value (in micro seconds) from the given time and unit.
        /// </summary>
        /// <param name="timeString">The time value (must parse into Int64).</param>
        /// <param name="unitString">The time unit (must parse into enTimerUnit).</param>
        /// <returns>The time value in micro seconds.</returns>
        public static Int64 GetTime(string timeString, string unitString)
        {
            // Enum.Parse is case-sensitive, also accepts numeric strings, and throws on unknown
            // names. Int64.Parse uses the current culture.
            var unit = (enTimerUnit ) Enum.Parse(typeof(enTimerUnit), unitString); 
            return GetTime(Int64.Parse(timeString), unit);
        }
    }
}
