/*
 * Extends the animal event contract with a weight copied from a domain liveweight event. The weigh
 * method and batched flag are serialized public fields with fixed defaults.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class LiveweightEventDTO : AnimalEventDTO
    {
        [DataMember]
        public decimal Weight { get; set; }

        /// <summary>
        /// Public fields defaulting to "Static" and true; neither constructor changes them.
        /// </summary>
        [DataMember]
        public string WeighMethod = "Static";

        [DataMember]
        public bool BatchedWeight = true;

        #region Contructors

        public LiveweightEventDTO(LiveweightEvent animalEvent, AssociatedCow associatedCow) : base(animalEvent, associatedCow)
        {
            Weight = animalEvent.Data.Weight;
        }

        public LiveweightEventDTO() { }

        #endregion
    }
}
