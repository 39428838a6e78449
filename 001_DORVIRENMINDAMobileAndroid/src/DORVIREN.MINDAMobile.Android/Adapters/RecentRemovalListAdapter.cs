/*
 * Shows recent removals as flat list rows, with a date header on rows whose model has ShowHeader
 * set. The constructor flattens the date groups itself and does not mark headers. SetData takes a
 * list that is already flat, so header flags always come from the models as given. GetView resets
 * a recycled or newly inflated row to plain white with no icons. It adds the exported icon and a
 * bordered background for multi-animal removals, then adjusts colours and icons by upload status.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
 
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentRemovalListAdapter : BaseAdapter<RecentRemovalModel>
    {
        private List<RecentRemovalModel> RecentRemovals;
        private Activity _context;
        private System.DateTime _currentDate;

        public RecentRemovalListAdapter(Activity context, List<RecentRemovalDateGroupModel> recentRemovals)
        {
            // Removals keep the order of their date groups; ShowHeader is not changed here.
            RecentRemovals = recentRemovals
                .SelectMany(x => x.Removals)
                .ToList();
            _context = context;
            _currentDate = System.DateTime.MinValue;
        }

        public override RecentRemovalModel this[int position] => RecentRemovals[position];

        public override int Count => RecentRemovals.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Replaces the rows as given, with no flattening and no header marking.
        /// </summary>
        public void SetData(List<RecentRemovalModel> recentRemovals)
        {
            RecentRemovals = recentRemovals;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.vw_recentremoval, null);
            }

            var removal = RecentRemovals[position];

            (view.FindViewById<LinearLayout>(Resource.Id.uxHeaderContainer)).Visibility = removal.ShowHeader ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.uxEventDate).Text = removal.EventDateDisplay;

            view.FindViewById<TextView>(Resource.Id.uxAnimalId).Text = removal.AnimalSummary;
            view.FindViewById<TextView>(Resource.Id.uxRemovalType).Text = removal.RemovalType;
            view.FindViewById<TextView>(Resource.Id.uxRemovalReason).Text = removal.Reason;

            view.FindViewById<TextView>(Resource.Id.uxRemovalType).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));
            view.FindViewById<TextView>(Resource.Id.uxRemovalReason).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));

            (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
            (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Gone;
            // A plain white background is the default, because a recycled row may still carry the
            // bordered drawable set by an earlier row.
            view.FindViewById<RelativeLayout>(Resource.Id.uxItemContainer).SetBackgroundColor(Color.White);
            (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Gone;

            // Multi-animal removals are the only rows that get the exported icon and border before
            // the status is checked.
            if(removal.MultiAnimal)
            {
                (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Visible;
                (view.FindViewById<RelativeLayout>(Resource.Id.uxItemContainer)).SetBackgroundResource(Resource.Drawable.blue_grey_cell_border_bottom);
            }

            switch (removal.Status)
            {
                // Failed colours both the removal type and the reason as errors.
                case EventStatus.Failed:
                    view.FindViewById<TextView>(Resource.Id.uxRemovalType).SetTextColor(_context.Resources.GetColor(Resource.Color.error));
                    view.FindViewById<TextView>(Resource.Id.uxRemovalReason).SetTextColor(_context.Resources.GetColor(Resource.Color.error));
                    break;
                // Gone, rather than Invisible, frees the exported icon's space for the spinner.
                case EventStatus.Uploading:
                    (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
                    (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Visible;
                    break;
                case EventStatus.Uploaded:
                    // When the flag is on, any uploaded row gets the photo icon and the bordered
                    // background, even a single-animal one.
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.ShowSDSLATag))
                    {
                        (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
                        (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Visible;
                        (view.FindViewById<RelativeLayout>(Resource.Id.uxItemContainer)).SetBackgroundResource(Resource.Drawable.blue_grey_cell_border_bottom);
                    }
                    break;
            }

            return view;
        }
    }
}
