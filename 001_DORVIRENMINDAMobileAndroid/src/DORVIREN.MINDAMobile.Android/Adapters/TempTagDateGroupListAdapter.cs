/*
 * Shows each calving date group as a row holding its date and a nested set of temporary tag rows.
 * A ResolveTempTagListAdapter built for each group makes those inner rows and receives the tap and
 * remove actions passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The calvings whose calves still carry a temporary tag, by calving date; a calving is tapped to resolve its tag or removed.</summary>
    public class TempTagDateGroupListAdapter : RecentCalvingDateGroupListAdapter
    {
        private readonly Action<RecentCalvingModel> _itemClick;
        private readonly Action<RecentCalvingModel> _removeTempTagClick;

        public TempTagDateGroupListAdapter(Activity context, List<RecentCalvingDateGroupModel> calvingGroups, Action<RecentCalvingModel> itemClick, Action<RecentCalvingModel> removeTempTagClick)
            : base(context, calvingGroups)
        {
            _itemClick = itemClick;
            _removeTempTagClick = removeTempTagClick;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.list_item_recent_calving_group_details, null);
            var group = this[position];

            row.FindViewById<TextView>(Resource.Id.calvingDateDisplay).Text = group.CalvingDateDisplay;

            var calvings = row.FindViewById<LinearLayout>(Resource.Id.recentCalvingLayout);
            // A recycled row still holds the previous group's calving views, so they are cleared
            // before this group's views are added.
            calvings.RemoveAllViews();

            // Calvings appear newest recorded first. Each inner view is built without a recycled
            // view, so a group of three calvings adds three fresh views.
            var tempTags = new ResolveTempTagListAdapter(_context, group.Calvings.OrderByDescending(c => c.Event.CreatedDate).ToList(), _itemClick, _removeTempTagClick);
            for (var i = 0; i < tempTags.Count; i++)
            {
                calvings.AddView(tempTags.GetView(i, null, calvings));
            }

            return row;
        }
    }
}
