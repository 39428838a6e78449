/*
 * A removal event with display helpers over its data: the reason description and the buyer's
 * participant, region and herd codes.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public class RemovalEvent : AnimalEventBase<RemovalEventData>
    {
        public string ReasonDisplay
        {
            get
            {
                return Data.ReasonDescription;
            }
        }

        public bool BuyerDetailsEntered
        {
            get
            {
                // True only when all three buyer codes are non-null.
                return Data.BuyerParticipantCode != null &&
                       Data.BuyerRegionCode != null &&
                       Data.BuyerHerdCode != null;
            }
        }

        public string BuyerDetailsDisplay
        {
            get
            {
                // Formats the codes as participant, a space, then region and herd separated by a
                // slash. Null codes become empty text, so check BuyerDetailsEntered first.
                return $"{Data.BuyerParticipantCode} {Data.BuyerRegionCode}/{Data.BuyerHerdCode}";
            }
        }
    }
}
