/*
 * Turns one label/value data row from the holding-pen event helper into a display model with a
 * label and a detail string.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentActivitySupplementaryModel
    {
        public string Label { get; set; }
        public string Detail { get; set; }

        public RecentActivitySupplementaryModel(HoldingPenEventHelper.HoldingPenEventDataRow dataRow)
        {
            Label = dataRow.Label;
            Detail = dataRow.Value;
        }
    }
}
