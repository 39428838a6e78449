/*
 * Identifies a user in recent activity by a numeric Id and a username, serialized as a data
 * contract.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class RecentActivityUserDTO
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Username { get; set; }
    }
}
