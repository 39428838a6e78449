/*
 * Extension methods that convert between DateTime and Unix seconds, work out seasons that start on
 * 1 June, and format dates and time spans as short English text. The Unix conversions share the
 * UTC epoch field. The difference formatters all lead to the five-argument GetDifferenceString,
 * and GetDifferenceStringWithHours hands over to it once the gap reaches a day. The
 * recent-activity formatter builds on the Today/Yesterday formatter, which uses GetDaySuffix.
 */
using System;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class DateTimeExtensions
    {
        public static long ToUnixTimeStamp(this DateTime datetime)
        {
            // Converting to UTC first means local and UTC values for the same instant give the
            // same stamp. The cast drops fractional seconds.
            return (long)(datetime.ToUniversalTime() - epoch).TotalSeconds;
        }

        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            // The result has Kind Utc, taken from the epoch.
            return epoch.AddSeconds(unixTimeStamp);
        }

        public static DateTime UnixTimeStampToLocalTime(this long unixTimeStamp)
        {
            return UnixTimeStampToDateTime(unixTimeStamp).ToLocalTime();
        }

        public static bool IsCurrentSeason(this DateTime date)
        {
            var now = DateTime.UtcNow.Date;
            int year = now.Year;
            // Before June the season began the previous year, so on 10 March 2024 the start is 1
            // June 2023.
            if (now.Month < 6) year--;
            DateTime start = new DateTime(year, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            // Only the lower bound is checked, so any later date, including a future one, counts
            // as current.
            return start <= date;
        }

        public static string GetDifferenceString(this DateTime date)
        {
            // DateTime.Today has no time part, so differences are counted against local midnight.
            return date.GetDifferenceString(DateTime.Today);
        }

        public static string GetDifferenceString(this DateTime date, DateTime referenceDate)
        {
            return date.GetDifferenceString(referenceDate, "ago", "time", true);
        }

        public static string GetDifferenceString(this DateTime date, DateTime referenceDate, string pastString,
                                                 string futureString, bool plural = true)
        {
            var difference = referenceDate - date;
            int amount;
            string units;
            var d = Math.Abs(difference.Days);
            // A same-day difference is reported as 1 day, never 0.
            if (d == 0) d = 1;
            // Under 62 days is shown in days, under 500 in 30-day months, and anything longer in
            // 365-day years. For example, 400 days gives 13 months and 800 days gives 2 years.
            if (d < 62)
            {
                amount = d;
                units = "day";
            } else if (d < 500)
            {
                amount = (d/30);
                units = "month";
            } else
            {
                amount = (d/365);
                units = "year";
            }
            // The past wording is used when the reference is later than the date. Equal dates take
            // the future string.
            String best = referenceDate > date ? pastString : futureString;
            if (plural)
            {
                if (referenceDate > date)
                {
                    if (amount > 1) units += "s";
                } else
                {
                    units += amount > 1 ? "s'" : "'s";
                }
            }

            // The separating space is dropped when the chosen suffix is blank.
            return String.Format("{0} {1}{2}{3}", amount, units, String.IsNullOrWhiteSpace(best) ? String.Empty : " ", best);
        }

        public static string GetDaySuffix(int day)
        {
            // Days 11, 12 and 13 fall to the default and get "th".
            switch (day)
            {
                case 1:
                case 21:
                case 31: return "st";

                case 2:
                case 22: return "nd";

                case 3:
                case 23: return "rd";

                default: return "th";
            }
        }
        public static string GetDateTheWayEliLikesIt(this DateTime dateTime)
        {
            if (dateTime.Date == DateTime.Now.Date) return "Today";
            if (dateTime.Date == DateTime.Now.Date.AddDays(-1)) return "Yesterday";

            var result = string.Format("{0:dd}{1} {0:MMMM yyyy}", dateTime.Date, DateTimeExtensions.GetDaySuffix(dateTime.Day));

            // Removes the leading zero from dd, so 05th becomes 5th.
            if (result.StartsWith("0")) result = result.Substring(1, result.Length - 1);

            return result;
        }

        public static string GetDateTheWayEliLikesIt(this DateTime dateTime, bool includeTime)
        {
            var date = dateTime.GetDateTheWayEliLikesIt();
            // The h:mm tt format gives a 12-hour time, such as 3:07 PM.
            return includeTime ? $"{date} {dateTime:h:mm tt}" : date;
        }

        /// <summary>As GetDifferenceString, but a difference of less than a day is told in hours or minutes.</summary>
        public static string GetDifferenceStringWithHours(this DateTime date, DateTime referenceDate, string pastString,
                                                          string futureString, bool plural = true)
        {
            // Duration makes the span non-negative, so the thresholds work the same for past and
            // future dates.
            var difference = (referenceDate - date).Duration();
            if (difference.TotalHours >= 24)
            {
                return date.GetDifferenceString(referenceDate, pastString, futureString, plural);
            }

            // Hours are truncated to whole hours. Under an hour, minutes are used with a floor of
            // 1, so 20 seconds reads as 1 minute.
            var amount = difference.TotalHours >= 1 ? (int)difference.TotalHours : Math.Max(1, (int)difference.TotalMinutes);
            var units = difference.TotalHours >= 1 ? "hour" : "minute";
            var best = referenceDate > date ? pastString : futureString;
            if (plural && amount > 1)
            {
                units += "s";
            }

            return string.IsNullOrWhiteSpace(best) ? $"{amount} {units}" : $"{amount} {units} {best}";
        }

        /// <summary>The dairy season (starting 1 June) the date falls in, by the year it starts.</summary>
        public static int GetSeason(this DateTime date)
        {
            return date.Month < 6 ? date.Year - 1 : date.Year;
        }

        /// <summary>Today, Yesterday, or the weekday and date, e.g. Monday 23rd October 2023.</summary>
        public static string GetTheDateTheWayRecentActivitiesNeedsIt(this DateTime dateTime)
        {
            var date = dateTime.GetDateTheWayEliLikesIt();
            // This compares against the exact strings returned by the formatter above, so any
            // change to those words must be matched here.
            return date == "Today" || date == "Yesterday" ? date : $"{dateTime:dddd} {date}";
        }

        /// <summary>Wearable (collar) events from before this are too old to act on.</summary>
        public static DateTime GetDefaultWearableEventCutOff(this DateTime now)
        {
            return now.AddHours(-24);
        }


        /// <summary>
        /// Unix epoch in UTC, shared by the three conversion methods.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


    }
}
