/*
 * Response wrapping the list of condition types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ConditionTypesResponse
    {
        [DataMember]
        public List<ConditionTypeDTO> ConditionTypes { get; set; }
    }
}
