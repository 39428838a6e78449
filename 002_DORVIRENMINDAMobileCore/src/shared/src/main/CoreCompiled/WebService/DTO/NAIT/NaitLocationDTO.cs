/*
 * Data contract pairing a location number with a friendly display name.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitLocationDTO
    {
        [DataMember]
        public int NaitLocationNumber { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }
    }
}
