/*
 * Turns date-grouped recent mating batches into one flat list and fills a recycled row view for
 * each batch. The constructor flattens the groups once into Events, which Count, the indexer and
 * GetView all read. GetView sets the date header, the upload spinner, the multi-cow marker and
 * border, the optional bull and detail section, the text colour and the cyclical icon from the
 * batch and its event status.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentMatingsListAdapter : BaseAdapter<RecentMatingEventBatchViewModel>
    {
        Activity _context;

        public List<RecentMatingEventBatchViewModel> Events { get; set; }

        public RecentMatingsListAdapter(Activity context, List<RecentMatingEventDateGroupModel> items)
        {
            // SelectMany keeps group order and then batch order, so the date grouping shows only
            // through each batch's ShowHeader flag.
            Events = items.SelectMany(x => x.Batches).ToList();
            _context = context;
        }

        public override RecentMatingEventBatchViewModel this [int position]
        {
            get { return Events [position]; }
        }

        public override int Count
        {
            get { return Events.Count; }
        }

        public override long GetItemId(int position)
        {
            // Every row reports id 0, so ids cannot tell rows apart.
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled convertView still holds the previous row's state, so every branch below
            // sets visibility, background and colour explicitly rather than relying on layout
            // defaults.
            var view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.row_record_mating, null);
            var item = Events [position];


            view.FindViewById<TextView>(Resource.Id.EventDateTextView).Text = item.EventDateDisplay;
            if (item.ShowHeader)
                view.FindViewById<LinearLayout>(Resource.Id.llDate).Visibility = ViewStates.Visible;
            else
                view.FindViewById<LinearLayout>(Resource.Id.llDate).Visibility = ViewStates.Gone;
            //Make sure we can't edit anything until we're done
            if (item.Event.Status == EventStatus.Uploading)
            {
                // An uploading event wins over the multi-cow case: the marker is made Invisible
                // (keeping its space) and the spinner is shown.
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Invisible;
                view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Visible;
            }
            else if (item.Cows.Count > 1)
            {
                // For a batch of two or more cows the same image acts as a marker and the spinner
                // stays hidden.
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Visible;
                view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Invisible;
            }
            else
            {
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Invisible;
            }
            // Both branches set the background so a recycled multi-cow border never stays on a
            // single-cow row.
            if (item.Cows.Count > 1)
                view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);
            else
                view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundColor(Color.White);

            //Cows
            view.FindViewById<TextView>(Resource.Id.CowsSummaryTextView).Text = item.CowSummary;

            view.FindViewById<TextView>(Resource.Id.EventTypeTextView).Text = item.EventTypeDisplay;
            if (item.HasExtraDetail)
            {
                //Extra Detail
                view.FindViewById<LinearLayout>(Resource.Id.DetailsLayout).Visibility = ViewStates.Visible;
                // Bull and detail texts are set only here, so a hidden section may still hold
                // another row's text.
                view.FindViewById<TextView>(Resource.Id.BullsTextView).Text = item.BullDisplay;
                view.FindViewById<TextView>(Resource.Id.DetailsTextView).Text = item.Detail;
            }
            else
                view.FindViewById<LinearLayout>(Resource.Id.DetailsLayout).Visibility = ViewStates.Gone;

            // ReadyForUpload events get the updated colour and every other status gets the
            // default.
            var textColour = item.Event.Status == EventStatus.ReadyForUpload ? _context.Resources.GetColor(Resource.Color.colour_heat_result_updated) : _context.Resources.GetColor(Resource.Color.colour_heat_result_default);

            view.FindViewById<TextView>(Resource.Id.BullsTextView).SetTextColor(textColour);
            view.FindViewById<TextView>(Resource.Id.EventTypeTextView).SetTextColor(textColour);
            view.FindViewById<TextView>(Resource.Id.DetailsTextView).SetTextColor(textColour);

            // This runs after the status block, so when it matches it overrides the marker or
            // Invisible state set earlier, hiding that image and showing the cyclical icon
            // instead.
            if (item.Event.Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.TargetMating))
            {
                view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Visible;
            }
            else
                view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Gone;
            return view;
        }
    }
}
