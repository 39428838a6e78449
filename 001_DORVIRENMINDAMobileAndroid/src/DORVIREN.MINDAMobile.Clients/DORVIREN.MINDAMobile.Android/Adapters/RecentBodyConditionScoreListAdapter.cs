/*
 * Feeds an Android list with recent body condition score events taken out of date groups. SetData
 * runs from the constructor and is available for later refreshes. It gives each group at most two
 * rows, its recovered event and then its ordinary event, and hides the date header on the second
 * when both exist. GetView reads the resulting flat list by position and fills the date, animal
 * and average score text. It then resets all indicators and sets them for a recovered event or for
 * the event's upload status.
 */
using System.Collections.Generic;
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentBodyConditionScoreListAdapter : BaseAdapter<RecentBodyConditionScoreBatchModel>
    {
        /// <summary>
        /// Flat list in display order; item n of the list is row n on screen.
        /// </summary>
        private List<RecentBodyConditionScoreBatchModel> RecentBodyConditionScore;
        private Activity _context;
        private DateTime _currentDate;

        public RecentBodyConditionScoreListAdapter(Activity context, List<RecentBodyConditionScoreEventDateGroupModel> recentBodyConditionScore) : base()
        {
            _context = context;
            _currentDate = DateTime.MinValue;
            SetData(recentBodyConditionScore);
        }

        public override RecentBodyConditionScoreBatchModel this[int position]
        {
            get { return RecentBodyConditionScore[position]; }
        }

        public override int Count
        {
            get { return RecentBodyConditionScore.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetData(List<RecentBodyConditionScoreEventDateGroupModel> recentBodyConditionScoreDateGroups)
        {
            var events = recentBodyConditionScoreDateGroups
                .SelectMany(x =>
                {
                    var theEvents = new List<RecentBodyConditionScoreBatchModel>();

                    // Each group holds single models here rather than collections, so a group adds
                    // zero, one or two rows.
                    if (x.BodyConditionScoresRecovered != null)
                    {
                        theEvents.Add(x.BodyConditionScoresRecovered);
                    }

                    if (x.BodyConditionScores != null)
                    {
                        theEvents.Add(x.BodyConditionScores);
                    }

                    // If there are 2 items (One recovered event and one other event) then we want to hide the date header for the other event since the date should be visible above the recovered event.
                    if (theEvents.Count == 2)
                    {
                        // Only the second item is changed; the first keeps the header visibility
                        // its model already has.
                        theEvents[1].DateHeaderVisible = false;
                    }

                    // Example: a group with only an ordinary event returns one row whose header
                    // follows the model; a group with neither returns an empty list and adds
                    // nothing to the flat list.
                    return theEvents;
                })
                .ToList();

            RecentBodyConditionScore = events;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The row may be recycled from another position, so every indicator and the label
            // colour are reset below before this item's own rules apply.
            View row = convertView;
            if (row == null)
            {
                row = _context.LayoutInflater.Inflate(Resource.Layout.list_item_recent_body_condition_score, null);
            }

            var item = RecentBodyConditionScore[position];

            var eventDateHeaderLayout = row.FindViewById<LinearLayout>(Resource.Id.eventDateHeaderLayout);
            eventDateHeaderLayout.Visibility = item.DateHeaderVisible == true ? ViewStates.Visible : ViewStates.Gone;

            var eventDateTextView = row.FindViewById<TextView>(Resource.Id.eventDateDisplay);
            eventDateTextView.Text = item.EventDateDisplay;

            var animalSummaryText = row.FindViewById<TextView>(Resource.Id.calvingAnimalIdWithName);
            animalSummaryText.Text = item.AnimalSummary;
            var averageBCSLabel = row.FindViewById<TextView>(Resource.Id.averageBCSLabel);
            // The label is rebuilt on every call, so a recycled row never keeps the previous
            // event's score.
            averageBCSLabel.Text = "Average BCS: " + item.AverageBCS;

            var unsentOutboxItemBackgroundLayout = row.FindViewById<RelativeLayout>(Resource.Id.unsentOutboxItemBackgroundLayout);
            unsentOutboxItemBackgroundLayout.SetBackgroundResource(Resource.Drawable.white_overlay_border);

            var unsentOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentOutboxIndicatorButton);
            unsentOutboxIndicatorButton.Visibility = ViewStates.Gone;
            var recoveredOutboxIndicatorButton = row.FindViewById<ImageView>(Resource.Id.recoveredOutboxIndicatorButton);
            recoveredOutboxIndicatorButton.Visibility = ViewStates.Gone;
            var unsentIndicatorButton = row.FindViewById<ImageView>(Resource.Id.unsentIndicatorButton);
            unsentIndicatorButton.Visibility = ViewStates.Visible;
            var sendingIndicatorProgressBar = row.FindViewById<ProgressBar>(Resource.Id.sendingIndicatorProgressBar);
            sendingIndicatorProgressBar.Visibility = ViewStates.Invisible;
            // The base colour is set on each call so that only failed events, handled below, end
            // up red.
            averageBCSLabel.SetTextColor(_context.Resources.GetColor(Resource.Color.colorPrimaryDefaultLight));

            // Recovered events should not have any buttons displayed
            if (item is RecoveredBodyConditionScoreBatchModel)
            {
                // If event is recovered we do not want to indicate editable
                recoveredOutboxIndicatorButton.Visibility = ViewStates.Visible;
                unsentIndicatorButton.Visibility = ViewStates.Gone;
                sendingIndicatorProgressBar.Visibility = ViewStates.Gone;
                return row;
            }

            // Uploading uses Gone for the unsent indicator, so its space is freed, unlike
            // Invisible which keeps it. ReadyForUpload and EditingUnsent show the outbox indicator
            // instead of the unsent one only when the outbox badge feature is enabled. Any other
            // status leaves the base state.
            switch (item.Status)
            {
                case EventStatus.Uploading:
                    unsentIndicatorButton.Visibility = ViewStates.Gone;
                    sendingIndicatorProgressBar.Visibility = ViewStates.Visible;
                    break;
                case EventStatus.Failed:
                    averageBCSLabel.SetTextColor(_context.Resources.GetColor(Resource.Color.colorRedLight));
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
