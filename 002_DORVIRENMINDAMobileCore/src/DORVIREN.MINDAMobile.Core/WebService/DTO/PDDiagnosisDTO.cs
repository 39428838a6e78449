/*
 * Three diagnosis outcomes, with Empty at 0, which makes it the default value.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum PDDiagnosisDTO
{
    Empty,
    Pregnant,
    Doubtful
}
