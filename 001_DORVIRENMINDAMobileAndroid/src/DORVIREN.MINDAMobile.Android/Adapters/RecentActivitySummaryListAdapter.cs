using System;
using System.Collections.Generic;
using Android.App;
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

        protected override GenericListItemViewHolder<RecentActivityHomeModel> CreateItemViewHolder()
        {
            return new TextRowViewHolder<RecentActivityHomeModel>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder is TextRowViewHolder<RecentActivityHomeModel> row)
            {
                var activity = row.RowModel.Item;
                row.Bind(activity.GetActivityCountText(), $"{activity.UserName} {activity.ActivityDate.LocalDateTime.GetDateTheWayEliLikesIt(true)}");
            }
        }
    }
}
