/*
 * Feeds an Android list with recent assign-EID batches, flattened out of date groups. SetData runs
 * from the constructor and whenever the caller has new data. It turns each date group into its
 * recovered batches followed by its ordinary batches, marks the first of them to carry the date
 * header, then replaces the backing list and asks the list to redraw. GetView reads that flat list
 * by position and resets every indicator in the row to a base state. It then adjusts the
 * indicators for a recovered batch or for the batch's upload status.
 */
using System;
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
    public class RecentAssignEidListAdapter : BaseAdapter<RecentAssignEidBatchModel>
    {
        /// <summary>
        /// Flat, display-ordered list built by SetData; the indexer, Count and GetView all read it
        /// by the same position, so it must be set before the adapter is shown.
        /// </summary>
        private List<RecentAssignEidBatchModel> RecentAssignEids;
        private Activity _context;
        private DateTime _currentDate;
        private bool _showUnsentStatus;

        public RecentAssignEidListAdapter(Activity context, List<RecentAssignEidDateGroupModel> recentAssignEids, bool showUnsentStatus = true) : base()
        {
            this._context = context;
            _currentDate = DateTime.MinValue;
            _showUnsentStatus = showUnsentStatus;
            // SetData fills the backing list here so Count and the indexer never see it unset.
            SetData(recentAssignEids);
        }

        public override RecentAssignEidBatchModel this[int position]
        {
            get { return RecentAssignEids[position]; }
        }

        public override int Count
        {
            get { return RecentAssignEids.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetData(List<RecentAssignEidDateGroupModel> recentAssignEidDateGroups)
        {
            // Within one date group, recovered batches come before ordinary ones; e.g. a group
            // with one recovered and two ordinary batches yields three rows in that order, with
            // only the recovered one flagged for the header. A group whose collections are both
            // null or empty adds no rows, and the group list itself must not be null.
            var events = recentAssignEidDateGroups
                .SelectMany(x =>
                {
                    var allBatches = new List<RecentAssignEidBatchModel>();

                    if (x.RecoveredBatches != null)
                    {
                        allBatches.AddRange(x.RecoveredBatches);
                    }

                    if (x.Batches != null)
                    {
                        allBatches.AddRange(x.Batches);
                    }

                    // We need to update the first one to have the date header at the beginning of the list
                    if (allBatches.Any())
                    {
                        // This sets the flag on the shared model object; the other items keep
                        // whatever ShowHeader value they already carry.
                        allBatches[0].ShowHeader = true;
                    }

                    return allBatches;
                })
                .ToList();

            RecentAssignEids = events;
            // Makes the attached list re-query Count and rebuild its visible rows from the new
            // list.
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row still shows the previous item's indicators, so every widget below is
            // set back to a base state before the status rules are applied.
            View row = convertView;
            if (row == null)
            {
                row = _context.LayoutInflater.Inflate(Resource.Layout.list_item_recent_assign_eid, null);
            }

            var item = RecentAssignEids[position];

            var eventDateTextView = row.FindViewById<TextView>(Resource.Id.eventDateDisplay);
            eventDateTextView.Text = item.EventDateDisplay;
            var eventDateHeaderLayout = row.FindViewById(Resource.Id.eventDateHeaderLayout);
            eventDateHeaderLayout.Visibility = item.ShowHeader ? ViewStates.Visible : ViewStates.Gone;

            var animalSummaryText = row.FindViewById<TextView>(Resource.Id.animalSummary);
            animalSummaryText.Text = item.AnimalSummary;
            var summaryText = row.FindViewById<TextView>(Resource.Id.summary);
            summaryText.Text = item.Summary;

            var unsentOutboxItemBackgroundLayout = row.FindViewById<RelativeLayout>(Resource.Id.unsentOutboxItemBackgroundLayout);
            unsentOutboxItemBackgroundLayout.SetBackgroundResource(Resource.Drawable.white_overlay_border);

            var unsentOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentOutboxIndicatorButton);
            unsentOutboxIndicatorButton.Visibility = ViewStates.Gone;
            var recoveredOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.recoveredOutboxIndicatorButton);
            recoveredOutboxIndicatorButton.Visibility = ViewStates.Gone;
            var unsentIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentIndicatorButton);
            // Base state: the unsent indicator shows and the progress bar is invisible but still
            // takes its space; the status cases below only change things from here.
            unsentIndicatorButton.Visibility = ViewStates.Visible;
            var sendingIndicatorProgressBar = row.FindViewById<ProgressBar>(Resource.Id.sendingIndicatorProgressBar);
            sendingIndicatorProgressBar.Visibility = ViewStates.Invisible;
            summaryText.SetTextColor(_context.Resources.GetColor(Resource.Color.colorPrimaryDefaultLight));

            // Recovered events should not have any buttons displayed
            if (item is RecoveredAssignEidBatchModel)
            {
                // If event is recovered we do not want to indicate editable
                recoveredOutboxIndicatorButton.Visibility = ViewStates.Visible;
                unsentIndicatorButton.Visibility = ViewStates.Gone;
                sendingIndicatorProgressBar.Visibility = ViewStates.Gone;
                return row;
            }

            // Statuses not listed keep the base state. Uploading hides the unsent indicator with
            // Invisible, so its space is kept, and shows the progress bar. ReadyForUpload and
            // EditingUnsent swap the unsent indicator for the outbox indicator only while the
            // outbox badge feature is enabled.
            switch (item.Status)
            {
                case EventStatus.Uploading:
                    unsentIndicatorButton.Visibility = ViewStates.Invisible;
                    sendingIndicatorProgressBar.Visibility = ViewStates.Visible;
                    break;
                case EventStatus.Failed:
                    // Only failed batches get red summary text; every other row was reset to the
                    // default colour above.
                    summaryText.SetTextColor(_context.Resources.GetColor(Resource.Color.colorRedLight));
                    break;
                case EventStatus.ReadyForUpload:
                case EventStatus.EditingUnsent:
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.OutboxNotificationBadge))
                    {
                        unsentOutboxIndicatorButton.Visibility = ViewStates.Visible;
                        unsentIndicatorButton.Visibility = ViewStates.Gone;
                    }
                    break;
            }

            return row;
        }
    }
}
