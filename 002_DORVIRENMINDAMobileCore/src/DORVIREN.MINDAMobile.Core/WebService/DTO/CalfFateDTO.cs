/*
 * Four calf fate values, numbered from Bobbied at 0 to Reared at 3.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum CalfFateDTO
{
    Bobbied,
    Died,
    Sold,
    Reared
}
