/*
 * Dry-off summary rows, 0 to 13; Date through Quarters and Treatment through GivenBy match
 * HealthEventSummaryIdentifier by name and value.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum DryOffEventSummaryIdentifier
    {
        Date,
        Animals,
        Quarters,
        Reason,
        Treatment,
        Dosage,
        Schedule,
        FirstDose,
        FirstDosesAdministered,
        MilkWithholding,
        MeatWithholding,
        GivenBy,
        DoseEndDate,
        RecordingType
    }
}
