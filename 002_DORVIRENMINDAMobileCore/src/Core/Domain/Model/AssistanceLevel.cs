/*
 * Assistance levels with text labels; Unknown is labelled "Not observed", and None, being first at
 * 0, is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum AssistanceLevel
    {
        [Description("No assistance")]
        None,
        [Description("Minor assistance")]
        Minor,
        [Description("Major assistance")]
        Major,
        [Description("Not observed")]
        Unknown
    }
}
