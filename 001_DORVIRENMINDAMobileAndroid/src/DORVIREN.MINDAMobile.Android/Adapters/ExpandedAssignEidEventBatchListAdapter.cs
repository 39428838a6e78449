/*
 * Shows each animal of an EID assignment batch as a text row, with the animal as the title and the
 * EID it got as the detail, both read straight from the item through the TextListAdapter
 * overrides.
 */
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The animals given an EID together, with the EID each got.</summary>
    public class ExpandedAssignEidEventBatchListAdapter : TextListAdapter<RecentAssignEidModel>
    {
        public ExpandedAssignEidEventBatchListAdapter(Activity activity, List<RecentAssignEidModel> events) : base(activity, events)
        {
        }

        protected override string Title(RecentAssignEidModel item) => item.AnimalDisplay;

        protected override string Detail(RecentAssignEidModel item) => item.NewEidDisplay;
    }
}
