/*
 * Wraps the list of available EIDs returned by the service.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AvailableIdentifiersDTO
    {
        [DataMember]
        public List<AvailableEidDTO> AvailableEids { get; set; }
    }
}
