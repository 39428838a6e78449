/*
 * Extends the animal event contract with the bull of a mating, copied from a domain mating event
 * and its associated cow. After the base constructor runs, CopyValuesFromEvent sets the event id
 * and animal key from the cow. It builds a bull identifier only when the event carries a bull key.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaturalMatingDTO : AnimalEventDTO
    {
        [DataMember]
        public BullIdentifierDTO Bull { get; set; }

        #region Contructors

        public NaturalMatingDTO(MatingEvent animalEvent, AssociatedCow associatedCow) : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent, associatedCow);
        }

        public void CopyValuesFromEvent(MatingEvent animalEvent, AssociatedCow associatedCow)
        {
            // Sets the event id and animal key from the cow, so calling this on an instance built
            // with the parameterless constructor fills them as well.
            EventId = associatedCow.Id;
            AnimalKey = associatedCow.AnimalKey;

            // With no bull key, Bull keeps its current value, which is null on a new instance;
            // BirthId is never set here.
            if (animalEvent.Data.BullAnimalKey != null)
            {
                Bull = new BullIdentifierDTO { AnimalKey = animalEvent.Data.BullAnimalKey.Value };
            }
        }

        public NaturalMatingDTO() { }

        #endregion
    }

    /// <summary>
    /// Carries no DataContract attribute, so the data contract serializer treats all its public
    /// read/write properties as members by default.
    /// </summary>
    public class BullIdentifierDTO
    {
        public int? AnimalKey { get; set; }
        public BirthIdDTO BirthId { get; set; }
    }
}
