/*
 * Feeds an Android list with recent dry-off event batches flattened out of date groups. SetData is
 * called by the constructor and lists each group's recovered batches before its ordinary ones. It
 * flags the group's first item to show the date header, then replaces the backing list and asks
 * the list to redraw. GetView fills the date, animal, event and treatment text for a position and
 * puts every indicator and the text enabled state back to a base setting. It then adjusts them for
 * recovered batches or by upload status.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentDryOffEventsAdapter : BaseAdapter<RecentDryOffEventBatchViewModel>
    {
        /// <summary>
        /// Flat, display-ordered rows produced by SetData; all position-based members index into
        /// it.
        /// </summary>
        private List<RecentDryOffEventBatchViewModel> _events;
        private Activity _context;

        public RecentDryOffEventsAdapter(Activity context, List<RecentDryOffEventDateGroupModel> items) : base()
        {
            _context = context;
            SetData(items);
        }

        public override RecentDryOffEventBatchViewModel this[int position]
        {
            get { return _events[position]; }
        }

        public override int Count
        {
            get { return _events.Count; }
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public void SetData(List<RecentDryOffEventDateGroupModel> recentEvents)
        {
            // Example: groups [A: 1 recovered, 1 ordinary] and [B: 2 ordinary] become four rows
            // R(A), O(A), O1(B), O2(B), with header flags set on R(A) and O1(B). Null collections
            // are skipped and an empty group yields no rows.
            var events = recentEvents
                .SelectMany(x =>
                {
                    var dryOffEvents = new List<RecentDryOffEventBatchViewModel>();

                    if (x.RecoveredBatches != null)
                    {
                        dryOffEvents.AddRange(x.RecoveredBatches);
                    }

                    if (x.Batches != null)
                    {
                        dryOffEvents.AddRange(x.Batches);
                    }

                    // We need to update the first one to have the date header at the beginning of the list
                    if (dryOffEvents.Any())
                    {
                        // Mutates the shared model; the later items keep whatever ShowHeader value
                        // they already had.
                        dryOffEvents[0].ShowHeader = true;
                    }
                    
                    return dryOffEvents;
                })
                .ToList();
            
            _events = events;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = _context.LayoutInflater.Inflate(Resource.Layout.list_item_recent_dry_off_preg_detection, null);
            }

            // The row may be recycled from another position, so the widget states below are all
            // reset before the item's own rules apply.
            var item = _events[position];

            var eventDateHeaderLayout = row.FindViewById<LinearLayout>(Resource.Id.eventDateHeaderLayout);
            eventDateHeaderLayout.Visibility = item.ShowHeader ? ViewStates.Visible : ViewStates.Gone;

            var eventDateTextView = row.FindViewById<TextView>(Resource.Id.eventDateDisplay);
            eventDateTextView.Text = item.EventDateDisplay;
            var animalSummaryText = row.FindViewById<TextView>(Resource.Id.animalSummary);
            animalSummaryText.Text = item.AnimalSummary;
            var animalDetailsText = row.FindViewById<TextView>(Resource.Id.animalDetails);
            animalDetailsText.Text = item.EventSummary;
            var treatmentLabel = row.FindViewById<TextView>(Resource.Id.treatmentLabel);
            treatmentLabel.Text = item.TreatmentDisplay;

            var unsentOutboxItemBackgroundLayout = row.FindViewById<RelativeLayout>(Resource.Id.unsentOutboxItemBackgroundLayout);
            unsentOutboxItemBackgroundLayout.SetBackgroundResource(Resource.Drawable.white_overlay_border);

            var unsentOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentOutboxIndicatorButton);
            unsentOutboxIndicatorButton.Visibility = ViewStates.Gone;

            var recoveredOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.recoveredOutboxIndicatorButton);
            recoveredOutboxIndicatorButton.Visibility = ViewStates.Gone;

            var sendingIndicatorProgressBar = row.FindViewById<ProgressBar>(Resource.Id.sendingIndicatorProgressBar);
            sendingIndicatorProgressBar.Visibility = ViewStates.Invisible;

            // Details and treatment text start disabled on every row and only the Failed case
            // turns them back on, so a recycled failed row does not leave them enabled.
            animalDetailsText.Enabled = treatmentLabel.Enabled = false;

            var unsentIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentIndicatorButton);
            unsentIndicatorButton.Visibility = ViewStates.Visible;
            unsentOutboxItemBackgroundLayout.SetBackgroundResource(Resource.Drawable.white_overlay_border);

            // Recovered events should not have any buttons displayed
            if (item is RecoveredDryOffEventBatchViewModel)
            {
                // If event is recovered we do not want to indicate editable
                recoveredOutboxIndicatorButton.Visibility = ViewStates.Visible;
                unsentIndicatorButton.Visibility = ViewStates.Gone;
                sendingIndicatorProgressBar.Visibility = ViewStates.Gone;
                // Returning here skips the status switch, so a recovered batch never shows upload
                // progress or the outbox badge, whatever its Status.
                return row;
            }

            // Statuses not handled keep the base state. Uploading keeps the unsent indicator's
            // space with Invisible while the progress bar shows. ReadyForUpload and EditingUnsent
            // swap to the outbox indicator only while the outbox badge feature is enabled.
            switch (item.Status)
            {
                case EventStatus.Uploading:
                    unsentIndicatorButton.Visibility = ViewStates.Invisible;
                    sendingIndicatorProgressBar.Visibility = ViewStates.Visible;
                    break;
                case EventStatus.Failed:
                    animalDetailsText.Enabled = treatmentLabel.Enabled = true;
                    break;
                case EventStatus.ReadyForUpload:
                case EventStatus.EditingUnsent:
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.OutboxNotificationBadge))
                    {
                        unsentIndicatorButton.Visibility = ViewStates.Gone;
                        unsentOutboxIndicatorButton.Visibility = ViewStates.Visible;
                    }
                    break;
            }

            return row;
        }
    }
}
