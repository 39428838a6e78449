/*
 * Carries a dry-off event. CopyValuesFromEvent converts the domain dry-off reason to
 * DryOffReasonDTO. A missing reason and NotSpecified both become null, so the wire has no "not
 * specified" value. Each other listed reason maps to the DTO member of the same name, and any
 * reason not listed throws. The base constructor runs first, so the shared event fields are
 * already set when the reason is copied.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class DryOffEventDTO : AnimalEventDTO
    {
        [DataMember]
        public DryOffReasonDTO? DryOffReason { get; set; }

        public DryOffEventDTO(DryOffEvent animalEvent, AssociatedCow associatedCow)
            : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent);
        }

        public void CopyValuesFromEvent(DryOffEvent animalEvent)
        {
            if (animalEvent.Data.Reason != null)
            {
                switch (animalEvent.Data.Reason)
                {
                    // NotSpecified is sent as null, the same as a missing reason.
                    case Domain.DryOffReason.NotSpecified:
                        DryOffReason = null;
                        break;
                    case Domain.DryOffReason.Eczema:
                        DryOffReason = DryOffReasonDTO.Eczema;
                        break;
                    case Domain.DryOffReason.EndLactation:
                        DryOffReason = DryOffReasonDTO.EndLactation;
                        break;
                    case Domain.DryOffReason.Lameness:
                        DryOffReason = DryOffReasonDTO.Lameness;
                        break;
                    case Domain.DryOffReason.FarmManagement:
                        DryOffReason = DryOffReasonDTO.FarmManagement;
                        break;
                    case Domain.DryOffReason.Mastitis:
                        DryOffReason = DryOffReasonDTO.Mastitis;
                        break;
                    case Domain.DryOffReason.OtherCauses:
                        DryOffReason = DryOffReasonDTO.OtherCauses;
                        break;
                    case Domain.DryOffReason.SicknessDisease:
                        DryOffReason = DryOffReasonDTO.SicknessDisease;
                        break;
                    default:
                        // Reached by a domain reason with no case above. The DTO is never built
                        // for such an event.
                        throw new ArgumentOutOfRangeException("Can't map dry off reason (" + animalEvent.Data.Reason.ToString() + ") to DTO");
                }
            }
            else
            {
                // No reason on the event gives a null reason on the wire.
                DryOffReason = null;
            }
        }

        public DryOffEventDTO()
        {
        }
    }
}
