using DORVIREN.MINDAMobile.Core.Domain.OfflineModels;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum RemovalTypeDTO
{
    Culled,
    Died,
    Sold
}
