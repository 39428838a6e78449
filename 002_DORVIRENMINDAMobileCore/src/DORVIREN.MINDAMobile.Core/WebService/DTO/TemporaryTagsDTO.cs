/*
 * Serialisable list of temporary tag DTOs that adds nothing beyond an empty constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class TemporaryTagsDTO : List<TemporaryTagDTO>
    {
        public TemporaryTagsDTO()
        {
            
        }
    }
}
