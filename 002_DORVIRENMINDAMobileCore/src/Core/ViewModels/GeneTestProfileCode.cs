/*
 * Gene test codes and results; G1, at 0, is the default, and None is 4, not 0.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum GeneTestProfileCode
    {
        G1,
        G2,
        G3,
        GEv,
        None,
        Positive,
        Free,
        Carrier
    }
}
