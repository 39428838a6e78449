/*
 * Shows holding pen event types in grouped sections, a text row each with the type's description
 * as the title and its animal, error and warning counts as the detail. Check boxes appear only in
 * action mode. HoldingPenCounts builds the count text for this list and for the events list.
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
    /// <summary>The holding pen's events by type: the type, how many animals, errors and warnings; checkable in action mode.</summary>
    public class HoldingPenSummaryListAdapter
        : GenericGroupedListAdapter<GenericSectionModel<HoldingPenHomeEventModel>, HoldingPenHomeEventModel, TextRowViewHolder<HoldingPenHomeEventModel>>
    {
        private bool _actionable;

        public HoldingPenSummaryListAdapter(Activity context, List<GenericSectionModel<HoldingPenHomeEventModel>> sections, Action<HoldingPenHomeEventModel> onItemClicked)
            : base(context, sections, onItemClicked)
        {
        }

        /// <summary>In action mode each row shows its check box.</summary>
        public void SetActionable(bool actionable)
        {
            _actionable = actionable;
            // Rebinds every row so the check boxes appear or disappear at once.
            NotifyDataSetChanged();
        }

        protected override GenericListItemViewHolder<HoldingPenHomeEventModel> CreateItemViewHolder()
        {
            return new TextRowViewHolder<HoldingPenHomeEventModel>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder is TextRowViewHolder<HoldingPenHomeEventModel> row)
            {
                var summary = row.RowModel.Item;
                row.Bind(summary.LandingPageType.Description(), HoldingPenCounts.Describe(summary.AnimalCount, summary.ErrorCount, summary.WarningCount));
                row.Check.Visibility = _actionable ? ViewStates.Visible : ViewStates.Gone;
                // Set on every bind because holders are reused across summaries.
                row.Check.Checked = summary.IsChecked;
            }
        }
    }

    /// <summary>"3 animals, 1 error, 2 warnings".</summary>
    internal static class HoldingPenCounts
    {
        public static string Describe(int animals, int errors, int warnings)
        {
            // The animal count is always included, even at zero. Describe(0, 0, 0) gives "0
            // animals", and Describe(3, 1, 2) gives "3 animals, 1 error, 2 warnings".
            var parts = new List<string> { Count(animals, "animal") };

            if (errors > 0)
            {
                parts.Add(Count(errors, "error"));
            }

            if (warnings > 0)
            {
                parts.Add(Count(warnings, "warning"));
            }

            return string.Join(", ", parts);
        }

        /// <summary>
        /// Only a count of exactly 1 stays singular. Zero, negative and larger counts get an "s",
        /// so Count(2, "error") is "2 errors".
        /// </summary>
        public static string Count(int count, string noun) => $"{count} {noun}{(count == 1 ? string.Empty : "s")}";
    }
}
