/*
 * Holds a reference product's description as its only data-contract member.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ReferenceProductDTO
    {
        [DataMember]
        public string Description { get; set; }
    }
}
