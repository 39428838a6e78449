/*
 * Converts a domain removal event into the web service form. The base class fills the shared event
 * and cow fields, then CopyValuesFromEvent maps the removal type and copies the reason, the NAIT
 * movement numbers, the buyer codes and the integer values of the disposal method and died type.
 * Removal types map both ways between the domain and DTO enums, and any unmapped value throws.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class RemovalEventDTO : AnimalEventDTO
    {
        [DataMember] 
        public RemovalTypeDTO RemovalType { get; set; }

        [DataMember]
        public string RemovalReasonCode { get; set; }

        [DataMember]
        public int? NaitMovementToNumber { get; set; }

        [DataMember]
        public string BuyerParticipantCode { get; set; }

        [DataMember]
        public int? BuyerRegionCode { get; set; }

        [DataMember]
        public int? BuyerHerdCode { get; set; }

        [DataMember]
        public int? NaitMovementFromNumber { get; set; }

        [DataMember]
        public int? DisposalMethod { get; set; }

        [DataMember]
        public int? WhetherSlaughtered { get; set; }

        public RemovalEventDTO(RemovalEvent animalEvent, AssociatedCow associatedCow) 
            : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent);
        }

        public void CopyValuesFromEvent(RemovalEvent animalEvent)
        {
            RemovalType = MapRemovalType(animalEvent.Data.RemovalType);

            RemovalReasonCode = animalEvent.Data.ReasonCode;

            // The domain destination number becomes the movement-to number. Further down, the
            // current location number becomes the movement-from number.
            NaitMovementToNumber = animalEvent.Data.NaitDestinationNumber;

            BuyerParticipantCode = animalEvent.Data.BuyerParticipantCode;

            BuyerRegionCode = animalEvent.Data.BuyerRegionCode;
            
            BuyerHerdCode = animalEvent.Data.BuyerHerdCode;

            NaitMovementFromNumber = animalEvent.Data.NaitCurrentLocationNumber;

            // Null-conditional access leaves these null when the domain values are absent instead
            // of throwing.
            DisposalMethod = animalEvent.Data.DisposalMethod?.Value;

            WhetherSlaughtered = animalEvent.Data.DiedType?.Value;
        }
        public RemovalEventDTO() { }

        /// <summary>
        /// Only Culled, Sold and Died map. Any other value throws ArgumentOutOfRangeException,
        /// which aborts the constructor.
        /// </summary>
        private RemovalTypeDTO MapRemovalType(RemovalType type)
        {
            return type switch
            {
                Domain.RemovalType.Culled => RemovalTypeDTO.Culled,
                Domain.RemovalType.Sold => RemovalTypeDTO.Sold,
                Domain.RemovalType.Died => RemovalTypeDTO.Died,
                _ => throw new System.ArgumentOutOfRangeException($"Can't map removal type ({type}) to DTO"),
            };
        }

        /// <summary>
        /// Reverse of MapRemovalType over the same three values; unknown DTO values throw instead
        /// of falling back to a default.
        /// </summary>
        public RemovalType MapRemovalTypeDTO(RemovalTypeDTO type)
        {
            return type switch
            {
                RemovalTypeDTO.Culled => Domain.RemovalType.Culled,
                RemovalTypeDTO.Sold => Domain.RemovalType.Sold,
                RemovalTypeDTO.Died => Domain.RemovalType.Died,
                _ => throw new System.ArgumentOutOfRangeException($"Can't map removal type DTO({type}) to type"),
            };
        }
    }
}
