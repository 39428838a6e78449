/*
 * Holds every animal record of a historic response in a single list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricAnimalResponse
    {
        [DataMember] public List<HistoricAnimalDTO> Animal { get; set; }
    }
}
