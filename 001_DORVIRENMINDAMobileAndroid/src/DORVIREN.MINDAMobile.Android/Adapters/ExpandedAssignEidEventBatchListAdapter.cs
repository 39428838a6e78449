using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The EID assignments of a recorded batch: each animal with the new EID it was given.
    /// </summary>
    public class ExpandedAssignEidEventBatchListAdapter : MindaListAdapter<RecentAssignEidModel>
    {
        public ExpandedAssignEidEventBatchListAdapter(Activity context, IEnumerable<RecentAssignEidModel> events) : base(context, () => events)
        {
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.ExpandedEventRow, null);
            var item = Cache[position];

            view.FindViewById<TextView>(Resource.Id.ExpandedEventPrimaryText).Text = item.AnimalDisplay;
            view.FindViewById<TextView>(Resource.Id.ExpandedEventSecondaryText).Text = item.NewEidDisplay;

            return view;
        }
    }
}
