/*
 * Pairs a value with its reliability figure.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ConfidenceValueDTO
    {
        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public decimal Reliability { get; set; }
    }
}
