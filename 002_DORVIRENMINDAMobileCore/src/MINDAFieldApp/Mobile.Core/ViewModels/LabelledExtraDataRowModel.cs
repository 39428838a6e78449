/*
 * Labelled row with a third text column; the base constructor applies the sync rule to the value,
 * and Extra is blanked as well when not synced.
 */
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LabelledExtraDataRowModel : LabelledDataRowModel
    {
        public string Extra { get; set; }

        public LabelledExtraDataRowModel() : base()
        {
        }

        public LabelledExtraDataRowModel(string label, string value, string extra, bool synced = true) : base(label, value, synced)
        {
            Extra = synced ? extra : string.Empty;
        }

    }
}
