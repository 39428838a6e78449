/*
 * Four enum kinds, 0 to 3; AnimalDisposalMethod, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum MindaEnumType
    {
        AnimalDisposalMethod,
        EidReplacementReason,
        ProductionType,
        DiedType
    }
}
