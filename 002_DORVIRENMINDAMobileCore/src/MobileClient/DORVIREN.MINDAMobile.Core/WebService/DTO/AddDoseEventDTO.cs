/*
 * Carries an add-dose event to the web service. The base constructor fills the shared event fields
 * from the event and cow, and this class adds the health record link.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AddDoseEventDTO : AnimalEventDTO
    {
        [DataMember]
        public Guid HealthRecordId { get; set; }

        public AddDoseEventDTO(AddDoseEvent animalEvent, AssociatedCow animal)
            : base(animalEvent, animal)
        {
            // The event data names it HealthPlanId, but it is sent as HealthRecordId.
            this.HealthRecordId = animalEvent.Data.HealthPlanId;
        }
    }
}
