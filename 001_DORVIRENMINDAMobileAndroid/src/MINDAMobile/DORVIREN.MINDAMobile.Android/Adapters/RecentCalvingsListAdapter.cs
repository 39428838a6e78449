/*
 * Builds the view for a single recent calving, showing the dam and either the calf's sex, fate and
 * ID or a message saying no calf data was recorded. RecentCalvingDateGroupListAdapter creates one
 * per date group and calls GetView directly, passing no recycled view. The method still handles
 * recycling, because it writes every widget it touches in both branches. The text enabled state,
 * progress bar and outbox indicator are then set from the calving's upload status and the outbox
 * badge feature.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentCalvingsListAdapter : BaseAdapter<RecentCalvingModel>
    {
        private List<RecentCalvingModel> RecentCalvings;
        private Activity _context;

        public RecentCalvingsListAdapter(Activity context, List<RecentCalvingModel> recentCalvings) : base()
        {
            // Copies the caller's list with ToList; SetData, by contrast, keeps the list it is
            // given.
            RecentCalvings = recentCalvings.ToList();
            _context = context;
        }

        public override RecentCalvingModel this[int position]
        {
            get { return RecentCalvings[position]; }
        }

        public override int Count
        {
            get { return RecentCalvings.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetData(List<RecentCalvingModel> recentCalvings)
        {
            RecentCalvings = recentCalvings;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = _context.LayoutInflater.Inflate(Resource.Layout.list_item_recent_calving_details, null);
            }

            var item = RecentCalvings[position];

            var damIDCalvingDisplay = row.FindViewById<TextView>(Resource.Id.calvingAnimalIdWithName);
            damIDCalvingDisplay.Text = item.DamIDWithAnimal;

            // Both branches write the sex, fate, tag and missing-data text, so a reused row never
            // shows a previous calving's calf details.
            if (item.CalvingDataRecorded)
            {
                var sex = row.FindViewById<TextView>(Resource.Id.sex);
                sex.Text = item.CalfSex;
                var fate = row.FindViewById<TextView>(Resource.Id.fate);
                fate.Text = item.CalfFate;
                var animalTag = row.FindViewById<TextView>(Resource.Id.animalTag);
                animalTag.Text = item.CalfIDDisplay;
                var calfDataMissingText = row.FindViewById<TextView>(Resource.Id.calfDataMissingText);
                calfDataMissingText.Text = string.Empty;
            }
            else
            {
                var sex = row.FindViewById<TextView>(Resource.Id.sex);
                var fate = row.FindViewById<TextView>(Resource.Id.fate);
                var animalTag = row.FindViewById<TextView>(Resource.Id.animalTag);

                // With no calf data, all three calf fields are blanked and only the missing-data
                // text carries content.
                fate.Text = animalTag.Text = sex.Text = string.Empty;

                var calfDataMissingText = row.FindViewById<TextView>(Resource.Id.calfDataMissingText);
                calfDataMissingText.Text = item.NoCalvingDataRecordedMessage;
            }

            var calfDataRecordedText = row.FindViewById<TextView>(Resource.Id.calfDataMissingText);
            var sexDataText = row.FindViewById<TextView>(Resource.Id.sex);
            var fateDataText = row.FindViewById<TextView>(Resource.Id.fate);
            var animalTagDataText = row.FindViewById<TextView>(Resource.Id.animalTag);
            // All four text views are enabled only when the status is Failed and are disabled for
            // every other status, e.g. Uploading or ReadyForUpload.
            fateDataText.Enabled = animalTagDataText.Enabled = sexDataText.Enabled = calfDataRecordedText.Enabled = item.Status == EventStatus.Failed;

            var sendingIndicatorProgressBar = row.FindViewById<ProgressBar>(Resource.Id.sendingIndicatorProgressBar);
            // Invisible rather than Gone keeps the progress bar's space when the calving is not
            // uploading.
            sendingIndicatorProgressBar.Visibility = item.Status == EventStatus.Uploading ? ViewStates.Visible : ViewStates.Invisible;

            // The outbox indicator and bordered background appear only for ReadyForUpload or
            // EditingUnsent while the outbox badge feature is enabled. Otherwise the indicator is
            // hidden and the background is reset to plain white, so a recycled row drops a
            // previous badge.
            if ((item.Status == EventStatus.ReadyForUpload || item.Status == EventStatus.EditingUnsent) &&
                FeatureManager.IsOtherFeatureEnabled(OtherFeature.OutboxNotificationBadge))
            {
                var unsentOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentOutboxIndicatorButton);
                unsentOutboxIndicatorButton.Visibility = ViewStates.Visible;
                var unsentOutboxItemBackgroundLayout = row.FindViewById<RelativeLayout>(Resource.Id.unsentOutboxItemBackgroundLayout);
                unsentOutboxItemBackgroundLayout.SetBackgroundResource(Resource.Drawable.white_overlay_border);
            }
            else
            {
                var unsentOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentOutboxIndicatorButton);
                unsentOutboxIndicatorButton.Visibility = ViewStates.Gone;
                var unsentOutboxItemBackgroundLayout = row.FindViewById<RelativeLayout>(Resource.Id.unsentOutboxItemBackgroundLayout);
                unsentOutboxItemBackgroundLayout.SetBackgroundColor(global::Android.Graphics.Color.White);
            }

            return row;
        }
    }
}
