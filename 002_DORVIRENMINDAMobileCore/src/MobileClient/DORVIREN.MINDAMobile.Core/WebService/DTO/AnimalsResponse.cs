/*
 * Response pairing a sequence of animals with a location string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AnimalsResponse
    {
        [DataMember]
        public IEnumerable<AnimalDTO> Animals { get; set; }

        [DataMember]
        public string Location { get; set; }
    }
}
