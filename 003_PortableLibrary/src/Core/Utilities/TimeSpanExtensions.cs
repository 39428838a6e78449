/*
 * Turns a TimeSpan into words by days, hours, minutes and seconds, leaving out any unit that is
 * zero.
 */
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// The time span in words, largest unit first, e.g. "1 day 3 hours 5 seconds".
        /// </summary>
        public static string GetHumanReadableTimeSpan(this TimeSpan timeSpan)
        {
            var parts = new List<string>();
            AddPart(parts, timeSpan.Days, "day");
            AddPart(parts, timeSpan.Hours, "hour");
            AddPart(parts, timeSpan.Minutes, "minute");
            AddPart(parts, timeSpan.Seconds, "second");

            // Milliseconds are ignored, so 900 ms gives "0 seconds".
            return parts.Count == 0 ? "0 seconds" : string.Join(" ", parts);
        }

        private static void AddPart(List<string> parts, int value, string unit)
        {
            // The parts of a negative span are negative, so their absolute values are taken: minus
            // 90 seconds gives "1 minute 30 seconds", with no sign.
            value = Math.Abs(value);
            if (value > 0)
            {
                parts.Add($"{value} {unit}{(value == 1 ? string.Empty : "s")}");
            }
        }
    }
}
