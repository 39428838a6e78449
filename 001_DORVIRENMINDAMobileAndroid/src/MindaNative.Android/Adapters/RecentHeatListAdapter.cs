/*
 * Feeds heat records to an Android list view. The constructor concatenates the Heats of every date
 * group into one list. SetData instead takes a list that is already flat and uses it as it is. The
 * indexer, Count and GetView read that list. GetView resets the icons, progress bar, result text
 * colour and background on every call, then applies status rules. Whether a date header shows
 * comes from each model's ShowHeader; this adapter does not work it out.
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
    public class RecentHeatListAdapter : BaseAdapter<RecentHeatModel>
    {
        List<RecentHeatModel> RecentHeat;
        Activity _context;
        DateTime _currentDate;

        public RecentHeatListAdapter(Activity context, List<RecentHeatEventDateGroupModel> recentHeat)
        {
            // Groups are joined in their given order, so heats from the same date stay next to
            // each other and keep the order they had within the group.
            this.RecentHeat = recentHeat.SelectMany(x => x.Heats).ToList();
            _context = context;
            _currentDate = DateTime.MinValue;
        }

        public override RecentHeatModel this [int position]
        {
            get { return RecentHeat [position]; }
        }

        public override int Count
        {
            get { return RecentHeat.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row id is the position itself, so an id points to a different record after the
            // list is replaced.
            return position;
        }

        public void SetData(List<RecentHeatModel> recentHeat)
        {
            // The caller's list object is stored directly, and the list view redraws from it.
            RecentHeat = recentHeat;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // Inflates a new row only when Android has no row to recycle.
            if (view == null) // no view to re-use, create new
                view = _context.LayoutInflater.Inflate(Resource.Layout.row_record_heat, null);
            var item = RecentHeat [position];

            view.FindViewById<LinearLayout>(Resource.Id.llDate).Visibility = item.ShowHeader ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.EventDateTextView).Text = item.EventDateDisplay;
            view.FindViewById<TextView>(Resource.Id.EventAnimalsTextView).Text = item.AnimalSummary;
            // Every call resets these views first, because a recycled row still carries the icons,
            // colour and background of its previous item.
            view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Gone;
            view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Gone;
            view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.tvHeatResult).SetTextColor(_context.Resources.GetColor(Resource.Color.colour_heat_result_default));
            view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundColor(Color.White);
            // Uploaded shows the cyclical icon when TargetMating is on. Otherwise a multi-animal
            // record gets the scoured icon and a border. Uploading shows only the progress bar.
            // ReadyForUpload colours the result text as updated and gives multi-animal records the
            // icon and border.
            switch (item.Status)
            {
                case EventStatus.Uploaded:
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.TargetMating))
                        view.FindViewById<ImageView>(Resource.Id.CyclicalImageView).Visibility = ViewStates.Visible;
                    else if (item.MultiAnimal)
                    {
                        view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Visible;
                        view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);
                    }
                    break;
                //During send            
                case EventStatus.Uploading:
                    view.FindViewById<ProgressBar>(Resource.Id.HealthEventSendingProgressBar).Visibility = ViewStates.Visible;
                    break;
                case EventStatus.ReadyForUpload:
                    view.FindViewById<TextView>(Resource.Id.tvHeatResult).SetTextColor(_context.Resources.GetColor(Resource.Color.colour_heat_result_updated));
                    if (item.MultiAnimal)
                    {
                        view.FindViewById<ImageView>(Resource.Id.ScouredImageView).Visibility = ViewStates.Visible;
                        view.FindViewById<RelativeLayout>(Resource.Id.EventLayout).SetBackgroundResource(Resource.Drawable.custom_border);
                    }
                    break;
            }
            return view;
        }
    }
}
