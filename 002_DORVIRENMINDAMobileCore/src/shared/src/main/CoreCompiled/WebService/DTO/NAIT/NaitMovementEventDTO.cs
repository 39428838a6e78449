/*
 * Extends the animal event contract with a movement type and with destination and current location
 * numbers taken from a domain movement event. The event constructor lets the base copy the shared
 * fields first, then fills the movement fields through CopyValuesFromEvent. That method is public,
 * so an existing instance can also be refreshed from an event.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitMovementEventDTO : AnimalEventDTO
    {
        [DataMember] public string MovementType { get; set; }
        [DataMember] public int? NaitMovementToNumber { get; set; }
        [DataMember] public int? NaitMovementFromNumber { get; set; }

        #region Contructors

        public NaitMovementEventDTO(NaitMovementEvent animalEvent, AssociatedCow associatedCow) : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent);
        }

        public NaitMovementEventDTO() { }
        #endregion

        #region Public Methods

        public void CopyValuesFromEvent(NaitMovementEvent animalEvent)
        {
            // The movement type enum is sent as its description text through EnumUtil.Description,
            // and as null when the event has no type.
            MovementType = animalEvent.Data.NaitMovementType.HasValue ? EnumUtil.Description(animalEvent.Data.NaitMovementType.Value) : null;
            NaitMovementToNumber = animalEvent.Data.NaitDestinationNumber;
            // The From number comes from the event's current location, and the To number comes
            // from its destination.
            NaitMovementFromNumber = animalEvent.Data.NaitCurrentLocationNumber;
        }

        #endregion
    }
}
