/*
 * Interval units for a diagnosis, labelled "day(s)" and "week(s)"; Day is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum PregnancyDiagnosisInterval
    {
        [Description("day(s)")]
        Day,
        [Description("week(s)")]
        Week
    }
}
