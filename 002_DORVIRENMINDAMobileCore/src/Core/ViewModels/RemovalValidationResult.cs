/*
 * Removal code checks; Valid, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum RemovalValidationResult
    {
        Valid,
        ParticipantCodeInvalid,
        HerdCodeInvalid,
        RegionCodeInvalid
    }
}
