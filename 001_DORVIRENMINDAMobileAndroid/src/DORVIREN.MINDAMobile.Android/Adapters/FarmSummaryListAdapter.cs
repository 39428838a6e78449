/*
 * Lists paddock summaries from a selector, a text row each with the paddock name as the title and
 * its cover and dry matter as the detail. The constructor's flag decides, for the adapter's
 * lifetime, whether each detail also gives the previous cover and its date.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The farm walk summary, a paddock a row: its cover and dry matter; for today's walk, with the cover it had at
    /// the walk before.
    /// </summary>
    public class FarmSummaryListAdapter : MindaListAdapter<PaddockSummaryViewModel>
    {
        private readonly bool _summaryIsForToday;

        public FarmSummaryListAdapter(Activity activity, Func<IEnumerable<PaddockSummaryViewModel>> paddocksSelector, bool summaryIsForToday)
            : base(activity, paddocksSelector)
        {
            _summaryIsForToday = summaryIsForToday;
        }

        /// <summary>
        /// Uses the paddock's own Id rather than the position, so an item id stays with its paddock
        /// if the order changes.
        /// </summary>
        public override long GetItemId(int position) => Cache[position].Id;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.text_row, null);
            var paddock = Cache[position];

            var detail = $"Cover {paddock.CurrentPastureCoverDisplay}, dry matter {paddock.CurrentAvailableDryMatterDisplay}";
            if (_summaryIsForToday)
            {
                // For example, with cover 2400, dry matter 900 and a previous cover of 2100, the
                // detail reads "Cover 2400, dry matter 900 (was 2100 on" followed by the previous
                // date and ")".
                detail += $" (was {paddock.PreviousPastureCoverDisplay} on {paddock.PreviousCoverDateDisplay})";
            }

            view.FindViewById<TextView>(Resource.Id.text_row_title).Text = paddock.Name;
            view.FindViewById<TextView>(Resource.Id.text_row_detail).Text = detail;

            return view;
        }
    }
}
