/*
 * Carries an animal's EId and visual identifier as a data contract for web service serialization.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitOnlyAnimalDTO
    {
        [DataMember]
        public string EId { get; set; }

        [DataMember]
        public string VisualIdentifier { get; set; }
    }
}
