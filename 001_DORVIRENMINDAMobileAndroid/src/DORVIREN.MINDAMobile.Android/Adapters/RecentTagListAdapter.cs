/*
 * Shows recent tagging events as flat list rows, with a date header on rows whose model has
 * ShowHeader set. Either SetData overload replaces the rows; the grouped one flattens and passes
 * the result to the flat one. GetView resets a row to error-coloured text, a white background and
 * no icons. It then, only when _showAccessoryIcon is true, changes the look for rows that are
 * uploading or uploaded.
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
    public class RecentTagListAdapter : BaseAdapter<RecentTagModel>
    {
        private List<RecentTagModel> RecentTags;
        private Activity _context;
        /// <summary>
        /// When false, status never affects a row, so every row keeps the default error-coloured
        /// look.
        /// </summary>
        private readonly bool _showAccessoryIcon;

        public RecentTagListAdapter(Activity context, List<RecentTagDateGroupModel> recentTags, bool showAccessoryIcon = true)
        {
            // Flattens without changing ShowHeader, so header flags come from the models as given.
            RecentTags = recentTags.SelectMany(x => x.Tags).ToList();
            _context = context;
            _showAccessoryIcon = showAccessoryIcon;
        }
        
        public override RecentTagModel this[int position] => RecentTags[position];

        public override int Count => RecentTags.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetData(List<RecentTagDateGroupModel> recentTags)
        {
            // Flattens the date groups, then sends the result to the list overload, which also
            // notifies the view.
            SetData(recentTags.SelectMany(x => x.Tags).ToList());
        }

        public void SetData(List<RecentTagModel> recentTags)
        {
            RecentTags = recentTags;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.vw_recenttag, null);
            }

            var tag = RecentTags[position];

            (view.FindViewById<LinearLayout>(Resource.Id.uxHeaderContainer)).Visibility = tag.ShowHeader ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.uxEventDate).Text = tag.EventDateDisplay;

            view.FindViewById<TextView>(Resource.Id.uxAnimalId).Text = tag.AnimalID;

            view.FindViewById<TextView>(Resource.Id.uxNewTag).Text = tag.NewTag;
            (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Gone;
            (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Gone;
            // Error colour is the starting point; only Uploading and Uploaded turn it to
            // secondary. So a Failed row, or one with any status not listed, stays red. Only the
            // tag scheme's colour is set in this adapter.
            view.FindViewById<TextView>(Resource.Id.uxNewTag).SetTextColor(_context.Resources.GetColor(Resource.Color.error));
            view.FindViewById<TextView>(Resource.Id.uxTagScheme).SetTextColor(_context.Resources.GetColor(Resource.Color.error));
            (view.FindViewById<RelativeLayout>(Resource.Id.uxItemContainer)).SetBackgroundColor(Color.White);

            // Example: with showAccessoryIcon false, an uploaded tag still shows red text on white
            // with no photo icon.
            if (_showAccessoryIcon)
            {
                switch (tag.Status)
                {
                    // The spinner shows and the text changes to the secondary colour.
                    case EventStatus.Uploading:
                        view.FindViewById<TextView>(Resource.Id.uxNewTag).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));
                        view.FindViewById<TextView>(Resource.Id.uxTagScheme).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));
                        (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Visible;
                        break;
                    // Uploaded rows get the bordered background; the photo icon also depends on
                    // the feature flag.
                    case EventStatus.Uploaded:
                        view.FindViewById<TextView>(Resource.Id.uxNewTag).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));
                        view.FindViewById<TextView>(Resource.Id.uxTagScheme).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));
                        (view.FindViewById<RelativeLayout>(Resource.Id.uxItemContainer)).SetBackgroundResource(Resource.Drawable.blue_grey_cell_border_bottom);

                        if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.ShowSDSLATag))
                        {
                            (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Visible;
                        }
                        break;
                }
            }

            return view;
        }
    }
}
