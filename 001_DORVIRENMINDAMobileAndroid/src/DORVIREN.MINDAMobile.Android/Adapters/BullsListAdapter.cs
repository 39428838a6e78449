/*
 * Fills an Android list from the Bulls list of an EnterBullBirthIDViewModel, showing each bull's
 * BirthId in one BullListRow row. The list reference is taken from the view model once, in the
 * constructor, and Count, the indexer and GetView all read that same reference.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class BullsListAdapter : BaseAdapter<Animal>
    {
        private List<Animal> _bulls;
        private Activity _context;
        private EnterBullBirthIDViewModel _viewModel;

        public BullsListAdapter(Activity context, EnterBullBirthIDViewModel viewModel)
        {
            _viewModel = viewModel;
            _bulls = viewModel.Bulls;
            _context = context;
        }

        public override Animal this[int position]
        {
            get { return _bulls[position]; }
        }

        public override int Count
        {
            get { return _bulls.Count; }
        }

        public override long GetItemId(int position) => 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // A null convertView means there is no row to reuse, so one is inflated; otherwise the
            // recycled row only has its text overwritten.
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.BullListRow, null);
            }

            var bull = _bulls[position];
            view.FindViewById<TextView>(Resource.Id.RowBullID).Text = bull.BirthId;

            return view;
        }
    }
}
