/*
 * AM or PM, labels matching the names; AM is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum TimeOfDay
    {
        [Description("AM")]
        AM,
        [Description("PM")]
        PM
    }
}
