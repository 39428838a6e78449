/*
 * Age of a pregnancy as a number, with its unit as the integer value of the domain age unit enum.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PregnancyDuration
    {
        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public int Unit { get; set; }
    }
}
