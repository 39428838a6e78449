namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    /// <summary>
    /// Pregnancy Diagnosis
    /// </summary>
    public class PregnancyDiagnosisEvent : AnimalEventBase<PregnancyDiagnosisEventData>
    {
    }
}
