/*
 * Task kinds 0 to 3; None, at 0, is the default and the only member without a label.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum NaitOnlyType
    {
		None,
        [Description("Register animals")]
        Register,
        [Description("Remove animals")]
        Removal,
        [Description("Feeder calf")]
        FeederCalf
    }
}
