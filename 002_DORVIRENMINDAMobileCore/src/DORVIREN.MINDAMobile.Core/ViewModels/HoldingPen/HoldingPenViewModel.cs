/*
 * Outcomes of tag and weight validation: tag checks can fail on format or prior use, and weight
 * checks only on format.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum TagValidationResult
    {
        Valid,
        InvalidFormat,
        AlreadyUsed,
        AlreadyUsedOnPendingEvent
    }

    public enum WeightValidationResult
    {
        Valid,
        InvalidFormat
    }
}
