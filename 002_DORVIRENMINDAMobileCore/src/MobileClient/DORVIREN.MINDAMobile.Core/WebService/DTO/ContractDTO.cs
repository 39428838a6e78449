/*
 * One contract record: its season, type and calf status.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ContractDTO
    {
        [DataMember]
        public int Season { get; set; }

        [DataMember]
        public string ContractType { get; set; }

        [DataMember]
        public string CalfStatus { get; set; }
    }
}
