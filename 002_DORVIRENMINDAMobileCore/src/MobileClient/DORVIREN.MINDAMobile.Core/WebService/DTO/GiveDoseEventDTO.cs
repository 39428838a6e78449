/*
 * Carries a give-dose event. The base constructor fills the shared event fields, and this class
 * adds the health plan and planned dose it belongs to.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class GiveDoseEventDTO : AnimalEventDTO
    {
        [DataMember]
        public Guid HealthRecordId { get; set; }

        [DataMember]
        public Guid PlannedDoseId { get; set; }

        public GiveDoseEventDTO(GiveDoseEvent animalEvent, AssociatedCow animal)
            : base(animalEvent, animal)
        {
            // The event's HealthPlanId is sent as HealthRecordId. PlannedDoseId is copied
            // unchanged.
            this.HealthRecordId = animalEvent.Data.HealthPlanId;
            this.PlannedDoseId = animalEvent.Data.PlannedDoseId;
        }
    }
}
