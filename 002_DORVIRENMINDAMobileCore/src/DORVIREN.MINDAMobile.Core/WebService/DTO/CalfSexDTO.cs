/*
 * Calf sex values, with Unknown for neither bull nor heifer.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum CalfSexDTO
{
    Bull,
    Heifer,
    Unknown
}
