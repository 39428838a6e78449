/*
 * Contract for getting the user's herds as DTOs, implemented by MindaAPIService.
 */
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.WebService.DTO;

namespace DORVIREN.MINDASuite.Core.WebService
{
    public interface IMindaAPIService
    {
        IEnumerable<HerdDTO> GetUserHerds();
    }
}
