/*
 * Holds a label and value pair for display, either set directly or copied from a
 * HoldingPenEventDataRow.
 */
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HoldingPenEventSummaryRowModel
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public HoldingPenEventSummaryRowModel() { }

        public HoldingPenEventSummaryRowModel(HoldingPenEventHelper.HoldingPenEventDataRow dataRow)
        {
            Label = dataRow.Label;
            Value = dataRow.Value;
        }
    }
}
