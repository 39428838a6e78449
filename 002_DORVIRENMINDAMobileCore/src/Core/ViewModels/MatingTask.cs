/*
 * Two mating tasks, each with a "Record ..." label; RecordDIYMating is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum MatingTask
    {
        [Description("Record DIY mating")]
        RecordDIYMating,
        [Description("Record natural mating")]
        RecordNaturalMating
    }
}
