/*
 * Turns date-grouped NAIT movement lists into one flat row list for an Android list view. The
 * first movement of each date group is marked so that its row shows a date header. GetView reuses
 * or inflates a row view and puts every icon, colour and background back to a default look. It
 * then changes that look according to the movement's upload status. SetData can be called again to
 * replace all rows; the constructor also calls it, which works before _context is set because
 * SetData never reads _context.
 */
using Android.App;
using Android.Content.Res;
using Android.Nfc;
using Android.OS;
using Android.Systems;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentNaitMovementListAdapter : BaseAdapter<RecentNaitMovementModel>
    {
        private List<RecentNaitMovementModel> RecentNaitMovements;
        private Activity _context;
        private DateTime _currentDate;

        public RecentNaitMovementListAdapter(Activity context, List<RecentNaitMovementDateGroupModel> recentNaitMovements)
        {
            SetData(recentNaitMovements);
            _context = context;
            _currentDate = DateTime.MinValue;
        }

        /// <summary>
        /// Positions index the flattened list built by SetData, not the date groups.
        /// </summary>
        public override RecentNaitMovementModel this[int position] => RecentNaitMovements[position];

        public override int Count => RecentNaitMovements.Count;

        public override long GetItemId(int position)
        {
            // The id is just the position, so it changes when SetData reorders or replaces the
            // rows.
            return position;
        }

        public void SetData(List<RecentNaitMovementDateGroupModel> recentNaitMovements)
        {
            // Only the first movement of each group gets ShowHeader set to true, so each date
            // appears once. An empty NaitMovements group makes First() throw
            // InvalidOperationException.
            recentNaitMovements.ForEach(x => x.NaitMovements.First().ShowHeader = true);

            RecentNaitMovements = recentNaitMovements.SelectMany(x => x.NaitMovements).ToList();
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            // Android passes a recycled row in convertView when it has one, so a new row is
            // inflated only on the first use.
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.vw_recentnaitmovement, null);
            }

            var nm = RecentNaitMovements[position];

            (view.FindViewById<LinearLayout>(Resource.Id.uxHeaderContainer)).Visibility = nm.ShowHeader ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.uxEventDate).Text = nm.EventDateDisplay;

            view.FindViewById<TextView>(Resource.Id.uxAnimalId).Text = nm.AnimalSummary;
            view.FindViewById<TextView>(Resource.Id.uxDestinationSummary).Text = nm.DestinationDisplay;

            (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
            (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Gone;
            (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Gone;
            // With the hides above, this returns the row to its neutral state, because a recycled
            // view keeps whatever an earlier status set. The default before the switch is:
            // exported icon shown, photo icon and sync circle hidden, destination in the secondary
            // colour, bordered background.
            view.FindViewById<TextView>(Resource.Id.uxDestinationSummary).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));

            (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Visible;
            (view.FindViewById<RelativeLayout>(Resource.Id.uxItemContainer)).SetBackgroundResource(Resource.Drawable.blue_grey_cell_border_bottom);

            switch (nm.Status)
            {
                // Failed only recolours the destination text; the icons keep their default.
                case EventStatus.Failed:
                    view.FindViewById<TextView>(Resource.Id.uxDestinationSummary).SetTextColor(_context.Resources.GetColor(Resource.Color.error));
                    break;
                // Invisible keeps the exported icon's space, so the spinner takes its place
                // without shifting the text.
                case EventStatus.Uploading:
                    (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Invisible;
                    (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Visible;
                    break;

                case EventStatus.Uploaded:
                    // An uploaded row shows the photo icon instead of the exported icon only when
                    // this feature flag is on; otherwise it keeps the default look, as any status
                    // not listed does.
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.ShowSDSLATag))
                    {
                        (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
                        (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Visible;
                    }
                    break;
            }

            return view;
        }
    }
}
