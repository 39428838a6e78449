/*
 * Health summary rows, 0 to 13; member 3 is Diagnosis here where DryOffEventSummaryIdentifier has
 * Reason, and the last two members differ too.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum HealthEventSummaryIdentifier
    {
        Date,
        Animals,
        Quarters,
        Diagnosis,
        Treatment,
        Dosage,
        Schedule,
        FirstDose,
        FirstDosesAdministered,
        MilkWithholding,
        MeatWithholding,
        GivenBy,
        DurationMethod,
        SpecifiedDays
    }
}
