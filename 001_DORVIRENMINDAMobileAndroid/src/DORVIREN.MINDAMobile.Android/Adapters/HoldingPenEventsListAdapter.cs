/*
 * Shows holding pen events in grouped sections through the generic grouped adapter. Each is a text
 * row with the animal summary as the title, and the date plus any error and warning counts as the
 * detail. SetActionable turns every row's check box on or off and rebinds the whole list. The
 * check state comes from each event's IsChecked.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The holding pen events of one type: the animal, the date and the errors and warnings; checkable in action mode.</summary>
    public class HoldingPenEventsListAdapter
        : GenericGroupedListAdapter<GenericSectionModel<HoldingPenEventModel>, HoldingPenEventModel, TextRowViewHolder<HoldingPenEventModel>>
    {
        private bool _actionable;

        public HoldingPenEventsListAdapter(Activity context, List<GenericSectionModel<HoldingPenEventModel>> sections, Action<HoldingPenEventModel> onItemClicked)
            : base(context, sections, onItemClicked)
        {
        }

        /// <summary>In action mode each row shows its check box.</summary>
        public void SetActionable(bool actionable)
        {
            _actionable = actionable;
            // Rebinds all rows so each visible row picks up the new check box visibility.
            NotifyDataSetChanged();
        }

        protected override GenericListItemViewHolder<HoldingPenEventModel> CreateItemViewHolder()
        {
            return new TextRowViewHolder<HoldingPenEventModel>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Holders of any other type are left as the base bound them.
            if (holder is TextRowViewHolder<HoldingPenEventModel> row)
            {
                var holdingPenEvent = row.RowModel.Item;
                // An event with 2 errors and no warnings reads as its date followed by ", 2
                // errors"; zero counts are left out.
                var counts = new List<string> { holdingPenEvent.Date.LocalDateTime.GetDateTheWayEliLikesIt() };

                if (holdingPenEvent.Errors.Count > 0)
                {
                    counts.Add(HoldingPenCounts.Count(holdingPenEvent.Errors.Count, "error"));
                }

                if (holdingPenEvent.Warnings.Count > 0)
                {
                    counts.Add(HoldingPenCounts.Count(holdingPenEvent.Warnings.Count, "warning"));
                }

                row.Bind(holdingPenEvent.AnimalSummary, string.Join(", ", counts));
                row.Check.Visibility = _actionable ? ViewStates.Visible : ViewStates.Gone;
                row.Check.Checked = holdingPenEvent.IsChecked;
            }
        }
    }
}
