/*
 * Foetal counts where One to Four equal their integer values; no member is 0, so
 * default(PregnancyDiagnosisFoetalCount) names no member.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum PregnancyDiagnosisFoetalCount
    {
        [Description("1")]
        One = 1,
        [Description("2")]
        Two = 2,
        [Description("3")]
        Three = 3,
        [Description("4")]
        Four = 4,
        [Description("Multiple")]
        Multiple = 5,
        /// <summary>
        /// Labelled "Unknown" despite the member name.
        /// </summary>
        [Description("Unknown")]
        UnableToDetermine = 6,
        [Description("Not specified")]
        NotSpecified = 7
    }
}
