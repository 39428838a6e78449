/*
 * Carries notification details from the web service: one set for everything, plus one set for each
 * integer key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NotificationResponseDTO
    {
        [DataMember] public NotificationDetailsDTO Global { get; set; }

        [DataMember] public Dictionary<int, NotificationDetailsDTO> Herd { get; set; }
    }
}
