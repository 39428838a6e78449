using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The farm walk summary: each paddock's name and area, its latest pasture cover and its available dry matter.
    /// The figures of a walk made before today are greyed; a row's id is its paddock's id.
    /// </summary>
    public class FarmSummaryListAdapter : MindaListAdapter<PaddockSummaryViewModel>
    {
        private readonly bool _isForToday;

        public FarmSummaryListAdapter(Activity context, Func<IEnumerable<PaddockSummaryViewModel>> paddocksSelector, bool isForToday) : base(context, paddocksSelector)
        {
            _isForToday = isForToday;
        }

        public override long GetItemId(int position)
        {
            return Cache[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.FarmSummaryRow, null);
            var paddock = Cache[position];

            view.FindViewById<TextView>(Resource.Id.SummaryPaddockName).Text = paddock.Name;
            view.FindViewById<TextView>(Resource.Id.SummaryPaddockArea).Text = paddock.AreaDisplay;

            var color = Activity.Resources.GetColor(_isForToday ? Resource.Color.green1 : Resource.Color.gray3);
            var cover = view.FindViewById<TextView>(Resource.Id.SummaryCover);
            cover.Text = paddock.CurrentPastureCoverDisplay;
            cover.SetTextColor(color);
            var dryMatter = view.FindViewById<TextView>(Resource.Id.SummaryDryMatter);
            dryMatter.Text = paddock.CurrentAvailableDryMatterDisplay;
            dryMatter.SetTextColor(color);

            return view;
        }
    }
}
