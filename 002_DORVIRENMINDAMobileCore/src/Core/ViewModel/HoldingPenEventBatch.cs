using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The holding pen events shown together on the event detail page; the first is the one opened.</summary>
    public class HoldingPenEventBatch
    {
        public HoldingPenEventBatch(HoldingPenEventModel holdingPenEvent)
        {
            Events = new List<HoldingPenEventModel> { holdingPenEvent };
        }

        public List<HoldingPenEventModel> Events { get; }

        public HoldingPenEventModel FirstEvent => Events.First();

        /// <summary>A batch of a copy of the event, so changes on the detail page leave the list's event as it was.</summary>
        public static HoldingPenEventBatch CopyFrom(HoldingPenEventModel holdingPenEvent)
        {
            return new HoldingPenEventBatch(HoldingPenEventModel.CopyFrom(holdingPenEvent));
        }
    }
}
