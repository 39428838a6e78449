/*
 * Dose interval kinds; Day is the default at 0, and Custom is labelled "Custom schedule".
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum Interval
    {
        [Description("day(s)")]
        Day,
        [Description("hour(s)")]
        Hour,
        [Description("Custom schedule")]
        Custom
    }
}
