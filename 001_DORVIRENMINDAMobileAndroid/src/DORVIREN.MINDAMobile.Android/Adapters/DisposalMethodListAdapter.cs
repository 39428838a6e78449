/*
 * Each row shows the option's description in readable form, and the row at SelectedIndex gets the
 * border colour; UpdateSelectedItem repaints only the rows on screen, while GetView repaints rows
 * as they scroll back in.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>How a dead animal was disposed of: the options, with the chosen one marked by its border.</summary>
    public class DisposalMethodListAdapter : MindaListAdapter<MindaEnum>
    {
        public DisposalMethodListAdapter(Activity activity, Func<IEnumerable<MindaEnum>> itemSelector) : base(activity, itemSelector)
        {
        }

        public int? SelectedIndex { get; set; }

        /// <summary>
        /// The id is the option's enum value, not its position.
        /// </summary>
        public override long GetItemId(int position) => Cache[position].Value;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row may still carry another row's highlight; MarkSelected below sets both
            // colours, so it is cleared.
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.ListRowWithLeftSelectionBorder, null);

            view.FindViewById<TextView>(Resource.Id.ItemTextView).Text = StringExtensions.HumanReadableString(Cache[position].Description);
            MarkSelected(view, SelectedIndex == position);

            return view;
        }

        public void UpdateSelectedItem(int index, ListView listView)
        {
            // GetChildAt counts visible rows only, so the position is offset: selected 7 with
            // first visible 5 gives child 2; an off-screen row gives null and is skipped.
            if (SelectedIndex.HasValue && listView.GetChildAt(SelectedIndex.Value - listView.FirstVisiblePosition) is View previous)
            {
                MarkSelected(previous, false);
            }

            SelectedIndex = index;

            if (listView.GetChildAt(index - listView.FirstVisiblePosition) is View selected)
            {
                MarkSelected(selected, true);
            }
        }

        private void MarkSelected(View row, bool selected)
        {
            row.FindViewById<LinearLayout>(Resource.Id.EventListItemText)
                .SetBackgroundColor(selected ? Activity.Resources.GetColor(Resource.Color.selection_border) : Color.White);
        }
    }
}
