/*
 * Carries a health plan completion event. The base constructor fills the shared event fields, and
 * this class adds the plan's ID.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class CompleteHealthPlanEventDTO : AnimalEventDTO
    {
        [DataMember]
        public Guid HealthRecordId { get; set; }

        public CompleteHealthPlanEventDTO(CompleteHealthPlanEvent animalEvent, AssociatedCow animal)
            : base(animalEvent, animal)
        {
            // The event's HealthPlanId is sent under the name HealthRecordId.
            this.HealthRecordId = animalEvent.Data.HealthPlanId;
        }
    }
}
