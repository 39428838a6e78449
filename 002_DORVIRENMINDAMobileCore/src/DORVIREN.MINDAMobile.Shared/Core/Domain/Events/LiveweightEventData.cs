/*
 * Only Weight is serialized; Animal has no DataMember attribute, so it is left out of the
 * contract.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    [DataContract]
    public class LiveweightEventData
    {
        public Animal Animal { get; set; }

        [DataMember]
        public decimal Weight { get; set; }
    }
}
