using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The animals of a recorded event, as shown when the event is opened from its recent list: each animal's ID,
    /// with the warnings it was recorded with under it.
    /// </summary>
    public class ExpandedEventsListAdapter : MindaListAdapter<AssociatedCow>
    {
        public ExpandedEventsListAdapter(Activity context, IEnumerable<AssociatedCow> animals) : this(context, () => animals)
        {
        }

        protected ExpandedEventsListAdapter(Activity context, Func<IEnumerable<AssociatedCow>> animalsSelector) : base(context, animalsSelector)
        {
        }

        public override long GetItemId(int position)
        {
            return Cache[position].AnimalKey;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.ExpandedEventRow, null);
            var animal = Cache[position];

            view.FindViewById<TextView>(Resource.Id.ExpandedEventPrimaryText).Text = animal.AnimalDisplayID;

            var warnings = view.FindViewById<TextView>(Resource.Id.ExpandedEventSecondaryText);
            warnings.Text = animal.Warnings;
            warnings.Visibility = string.IsNullOrEmpty(animal.Warnings) ? ViewStates.Gone : ViewStates.Visible;

            return view;
        }
    }
}
