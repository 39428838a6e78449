using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public static class SqlDateFixExtensions
    {
        /// <summary>
        /// A date read back from SQLite can come without its kind; event dates are recorded in the phone's local time, so
        /// an unspecified date is taken as local (and sent with the phone's offset).
        /// </summary>
        public static DateTime EnsureSqlDateIsNotTheWrongKind(this DateTime date)
        {
            return date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Local) : date;
        }
    }
}
