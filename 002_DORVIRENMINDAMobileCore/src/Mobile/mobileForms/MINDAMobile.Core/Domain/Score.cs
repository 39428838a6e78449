/*
 * Scores 0 to 8 labelled 2.5 to 6.5 in 0.5 steps, so the label is 2.5 + 0.5 × value; Four is 3,
 * giving 2.5 + 1.5 = 4.0.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum Score
    {
        [Description("2.5")]
        TwoPointFive = 0,
        [Description("3.0")]
        Three,
        [Description("3.5")]
        ThreePointFive,
        [Description("4.0")]
        Four,
        [Description("4.5")]
        FourPointFive,
        [Description("5.0")]
        Five,
        [Description("5.5")]
        FivePointFive,
        [Description("6.0")]
        Six,
        [Description("6.5")]
        SixPointFive
    }
}
