/*
 * Product kinds as an enum with implicit values 0 to 10 in declaration order, so inserting a
 * member renumbers all later ones; Description attributes hold text labels.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public enum Product
    {
        [Description("Daughter Proven")]
        DaughterProven,
        [Description("Forward Pack")]
        ForwardPack,
        [Description("Alpha Nominated")]
        AlphaNominated,
        [Description("Alpha Short Gestation Length")]
        AlphaShortGestationLength,
        [Description("Alpha Sexed")]
        AlphaSexed,
        [Description("Alpha Compact Calving")]
        AlphaCompactCalving,
        /// <summary>
        /// Sexed alone carries no Description label.
        /// </summary>
        Sexed,
        [Description("Short Gestation Length")]
        ShortGestationLength,
        [Description("Sire Proving Scheme")]
        SireProving,
        [Description("Non-DORVIREN Product")]
        NonDORVIRENProduct,
        [Description("A2A2")]
        A2A2
    }
}
