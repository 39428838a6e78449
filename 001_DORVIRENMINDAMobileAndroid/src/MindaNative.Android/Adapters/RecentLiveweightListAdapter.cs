/*
 * Feeds liveweight batches to an Android list view, with each batch's average weight. SetData
 * turns each date group into at most two rows, the recovered batch first and then the ordinary
 * batch. When both are present it hides the date header on the second row, so the date shows once.
 * The indexer, Count and GetView read that flattened list. GetView resets every indicator, shows
 * the batch text and average weight, returns early for recovered batches, and otherwise applies
 * upload-status rules.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentLiveweightListAdapter : BaseAdapter<RecentLiveweightBatchModel>
    {
        List<RecentLiveweightBatchModel> RecentLiveweight;
        Activity _context;
        DateTime _currentDate;

        public RecentLiveweightListAdapter(Activity context, List<RecentLiveweightEventDateGroupModel> recentLiveweight)
        {
            _context = context;
            _currentDate = DateTime.MinValue;
            // Filling the list through SetData here means RecentLiveweight exists before the list
            // view asks for Count.
            SetData(recentLiveweight);
        }

        public override RecentLiveweightBatchModel this [int position]
        {
            get { return RecentLiveweight [position]; }
        }

        public override int Count
        {
            get { return RecentLiveweight.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Example: a group with both a recovered and an ordinary batch gives two rows, and the
        /// ordinary row's header is hidden. A group with only one of them gives a single row, and
        /// its DateHeaderVisible stays as the model set it. A group with neither gives no rows.
        /// </summary>
        public void SetData(List<RecentLiveweightEventDateGroupModel> recentLiveweightDateGroups)
        {
            RecentLiveweight = recentLiveweightDateGroups.SelectMany(x =>
            {
                var batches = new List<RecentLiveweightBatchModel>();
                if (x.LiveweightsRecovered != null)
                    batches.Add(x.LiveweightsRecovered);
                if (x.Liveweights != null)
                    batches.Add(x.Liveweights);

                // A count of two means both batches are present. Only the second row, the ordinary
                // batch, loses its header.
                if (batches.Count == 2)
                    batches[1].DateHeaderVisible = false;
                return batches;
            }).ToList();

            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // Inflates a new row only when there is no recycled row to reuse.
            if (view == null)
                view = _context.LayoutInflater.Inflate(Resource.Layout.row_record_liveweight, null);

            var item = RecentLiveweight [position];

            view.FindViewById<LinearLayout>(Resource.Id.llDate).Visibility = item.DateHeaderVisible ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.EventDateTextView).Text = item.EventDateDisplay;
            view.FindViewById<TextView>(Resource.Id.EventAnimalsTextView).Text = item.AnimalSummary;
            // Renders as "Average liveweight: " followed by the value's default string form and "
            // kg".
            view.FindViewById<TextView>(Resource.Id.AverageWeightTextView).Text = $"Average liveweight: {item.AverageWeight}" + " kg";
            view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);
            view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Gone;
            view.FindViewById<ImageView>(Resource.Id.RecoveredBatchImageView).Visibility = ViewStates.Gone;
            // Unlike the other adapters, this row shows the scoured icon by default. The status
            // cases below either hide it or swap it out.
            view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Visible;
            view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Invisible;
           // The weight text goes back to the default colour so a recycled row does not keep the
           // updated colour.
           view.FindViewById<TextView>(Resource.Id.AverageWeightTextView).SetTextColor(_context.Resources.GetColor(Resource.Color.colour_heat_result_default));

            // Recovered batches show only the recovered icon and return before the status switch,
            // so their Status has no effect.
            if (item is RecoveredLiveweightBatchModel)
            {
                view.FindViewById<ImageView>(Resource.Id.RecoveredBatchImageView).Visibility = ViewStates.Visible;
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Gone;
                return view;
            }

            // Uploading shows the progress bar in place of the icon. ReadyForUpload colours the
            // weight text as updated. Uploaded swaps to the cyclical icon only while TargetMating
            // is on.
            switch (item.Status)
            {
                //try again
                case EventStatus.Uploading:
                    view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Invisible;
                    view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Visible;
                    break;
                //update
                case EventStatus.ReadyForUpload:
                    view.FindViewById<TextView>(Resource.Id.AverageWeightTextView).SetTextColor(_context.Resources.GetColor(Resource.Color.colour_heat_result_updated));
                    break;
                case EventStatus.Uploaded:
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.TargetMating))
                    {
                        view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Visible;
                        view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                    }
                    break;
            }
            return view;
        }
    }
}
