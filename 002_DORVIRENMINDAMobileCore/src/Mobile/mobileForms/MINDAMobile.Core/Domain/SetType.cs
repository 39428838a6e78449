/*
 * Set kinds fixed at 0 to 5; Permanent and Configurable carry no Description, and Permanent, at 0,
 * is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum SetType
    {
        Permanent = 0,
        [Description("Pick your own")]
        PickYourOwn = 1, // label=Pick your own
        [Description("Rule based")]
        RulesBased = 2, // label=Rule based
        Configurable = 3,
        [Description("NAIT")]
        NAIT = 4, // label=NAIT
        [Description("Split master")]
        SplitMaster = 5, // label=Split master
    }
}
