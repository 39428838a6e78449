/*
 * Dose unit codes, kept as the short uppercase names listed.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum ReferenceDoseUnitOfMeasureDTO
{
    CAP,
    GRAM,
    MG,
    ML,
    OBLT,
    PESS,
    TAB,
    TUBE,
    UNIT
}
