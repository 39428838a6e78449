/*
 * Shows each EID of a recorded NAIT-only batch as a text row, with the EID as the title and the
 * birth ID as the detail, both taken from the item as they are.
 */
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The animals (EIDs) of a recorded NAIT-only event.</summary>
    public class ExpandedNaitOnlyEventBatchListAdapter : TextListAdapter<NaitOnlyAssociatedEid>
    {
        public ExpandedNaitOnlyEventBatchListAdapter(Activity activity, List<NaitOnlyAssociatedEid> animals) : base(activity, animals)
        {
        }

        protected override string Title(NaitOnlyAssociatedEid item) => item.EID;

        protected override string Detail(NaitOnlyAssociatedEid item) => item.BirthId;
    }
}
