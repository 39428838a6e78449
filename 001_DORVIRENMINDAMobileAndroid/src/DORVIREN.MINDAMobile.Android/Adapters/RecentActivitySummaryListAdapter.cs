/*
 * Fills a grouped recycler list of recent activity, with day headers and one text row per
 * activity. The generic base supplies the section and row models and calls the two factory methods
 * below to make the views. Binding runs the base first, which sets the header text or the row
 * model, and then rewrites that output for this layout.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The herd's recent activity: what was recorded, by whom and when.</summary>
    public class RecentActivitySummaryListAdapter
        : GenericGroupedListAdapter<GenericSectionModel<RecentActivityHomeModel>, RecentActivityHomeModel, TextRowViewHolder<RecentActivityHomeModel>>
    {
        public RecentActivitySummaryListAdapter(Activity context, List<GenericSectionModel<RecentActivityHomeModel>> sections, Action<RecentActivityHomeModel> onItemClicked)
            : base(context, sections, onItemClicked)
        {
        }

        protected override GenericListHeaderViewHolder CreateHeaderViewHolder()
        {
            return new GenericListHeaderViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.RecentActivityHeaderRow, null));
        }

        protected override GenericListItemViewHolder<RecentActivityHomeModel> CreateItemViewHolder()
        {
            return new TextRowViewHolder<RecentActivityHomeModel>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // A day's header comes as "{date};{count of the day's events}"
            if (holder is GenericListHeaderViewHolder header)
            {
                // The base has already put the section's header string in place, and that string
                // must hold a ';'. A header of "Yesterday;4" shows "Yesterday" as the title and
                // "4" in the count view.
                var parts = header.Header.Text.Split(';');
                header.Header.Text = parts[0];
                header.ItemView.FindViewById<TextView>(Resource.Id.RecentActivityHeaderCountTextView).Text = parts[1];
            }
            else if (holder is TextRowViewHolder<RecentActivityHomeModel> row)
            {
                var activity = row.RowModel.Item;
                // The row's title is the activity count text, and its detail is the user name
                // followed by the activity date converted to local time.
                row.Bind(activity.GetActivityCountText(), $"{activity.UserName} {activity.ActivityDate.LocalDateTime.GetDateTheWayEliLikesIt(true)}");
            }
        }
    }
}
