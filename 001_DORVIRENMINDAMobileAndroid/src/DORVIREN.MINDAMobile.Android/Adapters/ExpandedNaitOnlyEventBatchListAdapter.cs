using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The EIDs of a recorded NAIT-only event (registration, feeder calf, removal), each with its birth ID.
    /// </summary>
    public class ExpandedNaitOnlyEventBatchListAdapter : MindaListAdapter<NaitOnlyAssociatedEid>
    {
        public ExpandedNaitOnlyEventBatchListAdapter(Activity context, IEnumerable<NaitOnlyAssociatedEid> eids) : base(context, () => eids)
        {
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.ExpandedEventRow, null);

            view.FindViewById<TextView>(Resource.Id.ExpandedEventPrimaryText).Text = Cache[position].LabelText;
            view.FindViewById<TextView>(Resource.Id.ExpandedEventSecondaryText).Visibility = ViewStates.Gone;

            return view;
        }
    }
}
