/*
 * Returns the later of two nullable dates, treating a missing date as earlier than any value, so
 * two nulls give null.
 */
using System;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class Util
    {
        public static DateTime? NullableDateTimeMax(DateTime? date1, DateTime? date2)
        {
            if (!date1.HasValue) return date2;
            if (!date2.HasValue) return date1;

            return date1.Value > date2.Value ? date1 : date2;
        }
    }
}
