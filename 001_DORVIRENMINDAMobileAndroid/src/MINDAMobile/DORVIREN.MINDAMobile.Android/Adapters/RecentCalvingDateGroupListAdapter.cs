/*
 * Shows recent calvings as one row per date group, with each group's calvings stacked inside that
 * row. GetView builds a fresh RecentCalvingsListAdapter for the group's calvings, sorted newest
 * first, and asks it for each child view directly. It adds those views to the row's inner layout
 * and wires each child's click to the optional callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentCalvingDateGroupListAdapter : BaseAdapter<RecentCalvingDateGroupModel>
    {
        protected Activity _context;
        protected List<RecentCalvingDateGroupModel> _recentCalvings;
        private readonly Action<RecentCalvingModel> _onRowClick;

        public RecentCalvingDateGroupListAdapter(Activity context, List<RecentCalvingDateGroupModel> recentCalvings, Action<RecentCalvingModel> onRowClick = null) : base()
        {
            this._context = context;
            // ToList gives the adapter its own copy, so changes to the caller's list do not affect
            // Count until SetData is called.
            this._recentCalvings = recentCalvings.ToList();
            this._onRowClick = onRowClick;
        }

        public override RecentCalvingDateGroupModel this[int position]
        {
            get { return _recentCalvings[position]; }
        }

        public override int Count
        {
            get { return _recentCalvings.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetData(List<RecentCalvingDateGroupModel> recentCalvings)
        {
            this._recentCalvings = recentCalvings;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.list_item_recent_calving_group_details, null);

            var item = this[position];

            var calvingDate = row.FindViewById<TextView>(Resource.Id.calvingDateDisplay);
            calvingDate.Text = item.CalvingDateDisplay;

            var linearLayout = row.FindViewById<LinearLayout>(Resource.Id.recentCalvingLayout);

            // Clear out the lineayLayout within the view as we'll need to add all the recent calvings within this
            linearLayout.RemoveAllViews();

            // Sorts with most recent dates at the top of the group
            var sortedCalvings = item.Calvings.OrderByDescending(c => c.Event.CreatedDate).ToList();

            // The child adapter is used only as a view factory and is never attached to a list.
            // Its GetView is called with no recycled view and no parent, giving a newly inflated
            // view each time.
            var childAdapter = new RecentCalvingsListAdapter(_context, sortedCalvings);

            for (var i = 0; i < childAdapter.Count; i++)
            {
                var calvingView = childAdapter.GetView(i, null, null);
                var calving = childAdapter[i];

                // calving is declared inside the loop, so each handler keeps its own item; when no
                // callback was given, the click does nothing.
                calvingView.Click += (s, e) => 
                {
                    this._onRowClick?.Invoke(calving);
                };

                linearLayout.AddView(calvingView);
            }

            return row;
        }
    }
}
