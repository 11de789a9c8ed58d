/*
 * Scales a TimeSpan by an integer through its ticks, so two seconds times 3 is six seconds.
 */
using System;

namespace ElmeTia.Utilities
{
    internal static class TimeSpanExtensions
    {
        public static TimeSpan Multiply(this TimeSpan timespan, int multiplier)
        {
            return TimeSpan.FromTicks(timespan.Ticks * multiplier);
        }
    }
}
