/*
 * Carries an electronic ID assignment event. The base constructor sets the shared event fields
 * first. CopyValuesFromEvent then copies the EID, location and replacement reason. It is public,
 * so an existing instance can be refilled from another event without touching the base fields.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AssignEidEventDTO : AnimalEventDTO
    {
        [DataMember]
        public string Eid { get; set; }

        [DataMember]
        public int? NaitLocationNumber { get; set; }

        [DataMember]
        public string ReplacementReason { get; set; }

        public AssignEidEventDTO(AssignEidEvent animalEvent, AssociatedCow associatedCow)
            : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent);
        }

        public void CopyValuesFromEvent(AssignEidEvent animalEvent)
        {
            this.Eid = animalEvent.Data.Eid;
            // The event's destination number is sent under the name NaitLocationNumber.
            this.NaitLocationNumber = animalEvent.Data.NaitDestinationNumber;
            // Null-conditional, so an event with no replacement reason sends null instead of
            // throwing.
            this.ReplacementReason = animalEvent.Data.ReplacementReason?.Description;
        }

        public AssignEidEventDTO()
        {
        }
    }
}
