/*
 * Diagnosis outcomes; Pregnant, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum PregnancyDiagnosis
    {
        Pregnant,
        Empty,
        Doubtful
    }
}
