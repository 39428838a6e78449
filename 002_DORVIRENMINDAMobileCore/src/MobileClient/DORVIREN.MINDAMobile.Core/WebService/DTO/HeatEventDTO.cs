/*
 * Serializable data contract for a heat event. It adds nothing to AnimalEventDTO, and one
 * constructor fills it from an event and its cow while the other leaves it empty.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HeatEventDTO : AnimalEventDTO
    {
        public HeatEventDTO(AnimalEvent animalEvent, AssociatedCow associatedCow)
            : base(animalEvent, associatedCow)
        {
        }

        public HeatEventDTO()
        {
        }
    }
}
