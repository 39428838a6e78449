/*
 * Row pairing a label with a value; when the data has not been synced, the value and the highlight
 * text both become the sync prompt instead of the real value.
 */
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LabelledDataRowModel : DataRowModel
    {
        public string Label { get; set; }

        public LabelledDataRowModel() : base()
        {
        }

        /// <summary>
        /// For example, ("Breed", "Angus", false) gives Value and HighlightText both "Please sync
        /// app", and "Angus" is dropped.
        /// </summary>
        public LabelledDataRowModel(string label, string value, bool synced = true) : base()
        {
            Label = label;
            Value = synced ? value : "Please sync app";
            HighlightText = synced ? string.Empty : "Please sync app";
        }
        /// <summary>
        /// Gives the same state as the constructor with synced false, but is built through the
        /// parameterless constructor.
        /// </summary>
        public static LabelledDataRowModel GetNotSyncedWithTitle(string title)
        {
            return new LabelledDataRowModel
            {
                Label = title,
                Value = "Please sync app",
                HighlightText = "Please sync app",
            };
        }
    }

}
