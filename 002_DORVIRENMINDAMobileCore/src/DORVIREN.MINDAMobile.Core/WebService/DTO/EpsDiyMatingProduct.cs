/*
 * Mating product values, numbered 0 to 10 in declaration order, with A2 last.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum EpsDiyMatingProduct
{
    AlphaCompactCalving,
    AlphaSexed,
    AlphaShortGestationLength,
    DaughterProven,
    ForwardPack,
    AlphaNominated,
    Sexed,
    ShortGestationLength,
    SireProving,
    NonDORVIRENProduct,
    A2
}
