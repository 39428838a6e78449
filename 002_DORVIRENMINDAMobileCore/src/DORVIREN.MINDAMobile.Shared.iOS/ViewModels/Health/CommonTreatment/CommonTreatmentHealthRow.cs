/*
 * Row kinds for the common treatment health view model, from Diagnosis at 0 to Summary at 7.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels.Health;

public enum CommonTreatmentRow
{
    Diagnosis,
    Treatment,
    Dosage,
    Frequency,
    MilkWithholding,
    MeatWithholding,
    GivenBy,
    Summary,
}
