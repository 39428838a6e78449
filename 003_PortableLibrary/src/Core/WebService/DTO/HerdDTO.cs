/*
 * Serializable herd record; since the DataMember attributes give no Name, the property names are
 * used on the wire.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDASuite.Core.WebService.DTO
{
    [DataContract]
    public class HerdDTO
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string AnimalGroupBPNumber { get; set; }

        [DataMember]
        public string CustomerName { get; set; }
    }
}
