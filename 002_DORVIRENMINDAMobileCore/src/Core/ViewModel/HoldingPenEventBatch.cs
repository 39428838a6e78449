/*
 * Holds the holding pen events shown together, starting with a single event; FirstEvent is null
 * when Events is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The holding pen events shown together on the event detail page
    /// </summary>
    public class HoldingPenEventBatch
    {
        public List<HoldingPenEventModel> Events { get; set; }

        public HoldingPenEventModel FirstEvent => Events.FirstOrDefault();

        public HoldingPenEventBatch(HoldingPenEventModel holdingPenEvent)
        {
            Events = new List<HoldingPenEventModel> { holdingPenEvent };
        }

        public static HoldingPenEventBatch CopyFrom(HoldingPenEventModel model)
        {
            // The batch holds the copy returned by HoldingPenEventModel.CopyFrom, not the model
            // passed in.
            return new HoldingPenEventBatch(HoldingPenEventModel.CopyFrom(model));
        }
    }
}
