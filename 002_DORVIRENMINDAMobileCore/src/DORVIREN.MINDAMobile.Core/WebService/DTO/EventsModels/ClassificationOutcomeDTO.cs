
/*
 * Removal types, numbered from Culled at 0 through Transfer at 3.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum RemovalTypeDTO
{
    Culled,
    Died,
    Sold,
    Transfer
}
