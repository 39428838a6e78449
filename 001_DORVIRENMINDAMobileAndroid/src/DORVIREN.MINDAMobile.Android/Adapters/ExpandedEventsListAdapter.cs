/*
 * Shows the animals of a recorded event, one row each with the animal's display ID and, when it
 * has any, its warnings text. The remove button of the shared row layout is always hidden. The
 * dry-off subclass reuses the same rows through the selector constructor.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The animals of a recorded event, with the warnings each had.</summary>
    public class ExpandedEventsListAdapter : MindaListAdapter<AssociatedCow>
    {
        /// <summary>
        /// Wraps the given list in a selector so it goes through the same constructor the
        /// subclasses use.
        /// </summary>
        public ExpandedEventsListAdapter(Activity activity, List<AssociatedCow> animals) : this(activity, () => animals)
        {
        }

        protected ExpandedEventsListAdapter(Activity activity, Func<IEnumerable<AssociatedCow>> animalsSelector) : base(activity, animalsSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.AssociatedCowListRow, null);
            var animal = Cache[position];

            view.FindViewById<TextView>(Resource.Id.RowCowID).Text = animal.AnimalDisplayID;
            view.FindViewById(Resource.Id.RemoveCowButton).Visibility = ViewStates.Gone;

            var warnings = view.FindViewById<TextView>(Resource.Id.RowCowWarningResult);
            warnings.Text = animal.Warnings;
            // Set on every bind so a recycled row doesn't keep a previous animal's warnings area
            // showing when this animal has none.
            warnings.Visibility = string.IsNullOrEmpty(animal.Warnings) ? ViewStates.Gone : ViewStates.Visible;

            return view;
        }
    }

    /// <summary>The animals dried off together in a recorded dry off.</summary>
    public class ExpandedDryOffEventsListAdapter : ExpandedEventsListAdapter
    {
        public ExpandedDryOffEventsListAdapter(Activity activity, Func<IEnumerable<AssociatedCow>> animalsSelector) : base(activity, animalsSelector)
        {
        }
    }
}
