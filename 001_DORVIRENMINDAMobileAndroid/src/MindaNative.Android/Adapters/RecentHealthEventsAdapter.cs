/*
 * Feeds health event batches to an Android list view, one row per batch, grouped under date
 * headers. SetData turns each date group into recovered batches, then recovered dry-off treatment
 * batches, then ordinary batches, and flags the first batch of each non-empty group to show the
 * date header. The indexer, Count and GetView all read that single flattened list. GetView reuses
 * or inflates a row and resets its icons, progress bar and text enabled state. It then applies
 * event-type rules, returns early for recovered batches, and otherwise applies upload-status
 * rules.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentHealthEventsAdapter : BaseAdapter<RecentHealthEventBatchViewModel>
    {
        /// <summary>
        /// Rows in display order, rebuilt as a whole by each SetData call; everything the list view
        /// asks for is read from here.
        /// </summary>
        List<RecentHealthEventBatchViewModel> _events;
        Activity _context;

        public RecentHealthEventsAdapter(Activity context, List<RecentHealthEventDateGroupModel> items)
        {
            _context = context;
            // The constructor goes through SetData so that _events is filled before the list view
            // first reads Count.
            SetData(items);
        }

        public override RecentHealthEventBatchViewModel this [int position]
        {
            get { return _events [position]; }
        }

        public override int Count
        {
            get { return _events.Count; }
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        /// <summary>
        /// Example: date group A holds one recovered batch and two ordinary batches, and group B
        /// holds one ordinary batch; this gives four rows, with headers on rows 0 and 3. Null batch
        /// lists are skipped, and a group with no batches adds no rows and no header.
        /// </summary>
        public void SetData(List<RecentHealthEventDateGroupModel> recentEvents)
        {
            _events = recentEvents.SelectMany(x =>
            {
                var batches = new List<RecentHealthEventBatchViewModel>();
                if (x.RecoveredBatches != null)
                    batches.AddRange(x.RecoveredBatches);

                if (x.RecoveredDryOffTreatmentBatches != null)
                    batches.AddRange(x.RecoveredDryOffTreatmentBatches);

                if (x.Batches != null)
                    batches.AddRange(x.Batches);

                // Only the first row of each date group gets ShowHeader set, so the date shows
                // once above that group's rows.
                if (batches.Any())
                    batches[0].ShowHeader = true;

                return batches;
            }).ToList();

            // Makes the list view read Count again and redraw its rows from the new list.
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Android may pass back a row that showed another item; inflating happens only when
            // there is none to reuse.
            var view = convertView;
            if (view == null) // no view to re-use, create new
                view = _context.LayoutInflater.Inflate(Resource.Layout.row_health_event, null);

            var item = _events [position];
            view.FindViewById<LinearLayout>(Resource.Id.llDate).Visibility = item.ShowHeader ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.EventDateTextView).Text = item.EventDateDisplay;
            view.FindViewById<TextView>(Resource.Id.AnimalsSummaryTextView).Text = item.AnimalSummary;
            view.FindViewById<TextView>(Resource.Id.EventSummaryTextView).Text = item.EventSummary;
            view.FindViewById<TextView>(Resource.Id.TreatmentsTextView).Text = item.TreatmentDisplay;
            view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);

            // These defaults are set before the conditional branches because a recycled row may
            // still show the icons, progress bar or enabled text of the item it held before.
            view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Gone;
            view.FindViewById<ImageView>(Resource.Id.RecoveredBatchImageView).Visibility = ViewStates.Gone;
            view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Invisible;
            view.FindViewById<TextView>(Resource.Id.EventSummaryTextView).Enabled =
                view.FindViewById<TextView>(Resource.Id.TreatmentsTextView).Enabled = false;


            // Both scoured event types show the scoured icon on the bordered background. Any other
            // type hides the icon and switches the background to white, replacing the border set
            // above.
            if (item.EventType == EventType.CalvingScoured)
            {
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Visible;
                view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);
            }
            else if (item.EventType == EventType.CalvingExtremelyScoured)
            {
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Visible;
                view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);
            }
            else
            {
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundColor(Color.White);
            }

            // Recovered batches show only the recovered icon and return here, so their Status
            // never changes the row.
            if (item is RecoveredHealthEventBatchViewModel)
            {
                view.FindViewById<ImageView>(Resource.Id.RecoveredBatchImageView).Visibility = ViewStates.Visible;
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Gone;
                return view;
            }

            // Uploading shows the progress bar and keeps the scoured icon's space empty.
            // ReadyForUpload enables the summary and treatment text. Statuses not listed keep the
            // defaults.
            switch (item.Status)
            {
                case EventStatus.Uploading:
                    view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Invisible;
                    view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Visible;
                    break;
                case EventStatus.ReadyForUpload:
                    view.FindViewById<TextView>(Resource.Id.EventSummaryTextView).Enabled =
                        view.FindViewById<TextView>(Resource.Id.TreatmentsTextView).Enabled = true;
                    break;
                //successful
                case EventStatus.Uploaded:
                    // An uploaded scoured event swaps the scoured icon for the cyclical icon, but
                    // only while the TargetMating feature is on.
                    if ((item.EventType == EventType.CalvingScoured || item.EventType == EventType.CalvingExtremelyScoured) && FeatureManager.IsOtherFeatureEnabled(OtherFeature.TargetMating))
                    {
                        view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                        view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Visible;
                    }
                    break;
            }
            return view;
        }

    }
}
