/*
 * EID check outcomes; Valid is 0, so an unset result reads as Valid.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum EidValidationResult
    {
        Valid,
        TooShort,
        LeadingZero,
        ExistsInHerd,
        ExistsInSession,
        ExistsOnDevice,
        EidIntendedForAnotherAnimal,
        DuplicateAgainstSelectedAnimals,
        Warning,
    }
}
