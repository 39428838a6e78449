/*
 * Lists herd audit result groups from a selector, a text row each with the state as the title and
 * its animal count as the detail. Tapping a row raises BreakdownCommand with that group.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>A herd audit's results, a row each (matched, not matching, ID not found, ...): tapping one with animals breaks it down (BreakdownCommand).</summary>
    public class HerdAuditSummaryListAdapter : MindaListAdapter<HerdAuditAggregateModel>
    {
        public ICommand BreakdownCommand = new Command("Breakdown");

        public HerdAuditSummaryListAdapter(Activity activity, Func<IEnumerable<HerdAuditAggregateModel>> breakdownSelector) : base(activity, breakdownSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.text_row, null);
                // Attached once per inflated row. The row's tag, reset on every bind, tells the
                // handler which group the row now shows.
                view.Click += (sender, e) => InvokeCommand(sender, BreakdownCommand, this[(int)((View)sender).Tag]);
            }

            var result = Cache[position];
            view.Tag = position;
            view.FindViewById<TextView>(Resource.Id.text_row_title).Text = result.HerdAuditStateDisplay;
            // A count of 1 gives "1 animal", while 0 or 5 give "0 animals" and "5 animals".
            view.FindViewById<TextView>(Resource.Id.text_row_detail).Text = $"{result.AnimalCount} animal{(result.AnimalCount == 1 ? string.Empty : "s")}";

            return view;
        }
    }
}
