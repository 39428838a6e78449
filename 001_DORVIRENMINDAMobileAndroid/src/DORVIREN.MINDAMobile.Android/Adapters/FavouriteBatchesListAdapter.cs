/*
 * Lists the favourite semen batches of an EnterBullCodeViewModel, one row per batch. Each row
 * shows the batch code, the bull code and a button that removes the batch from the favourites. The
 * remove handler is attached once per inflated row, and it finds its batch through the position
 * stored in the button's Tag on each bind.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class FavouriteBatchesListAdapter : BaseAdapter<SemenBatch>
    {
        private List<SemenBatch> _batches;
        private Activity _context;
        private EnterBullCodeViewModel _viewModel;

        public FavouriteBatchesListAdapter(Activity context, EnterBullCodeViewModel viewModel)
        {
            _viewModel = viewModel;
            _batches = viewModel.FavouriteBatches;
            _context = context;
        }

        public override SemenBatch this[int position]
        {
            get { return _batches[position]; }
        }

        public override int Count
        {
            get { return _batches.Count; }
        }

        public override long GetItemId(int position) => 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.FavouriteBatchRow, null);
                // The position is read from the Tag at click time. A recycled row therefore
                // removes the batch it currently shows, not the one it was first built for.
                view.FindViewById<ImageView>(Resource.Id.RemoveFavouriteSpermBatchButton).Click += (sender, args) =>
                {
                    var batch = this[(int) ((ImageView) sender).Tag];
                    _viewModel.RemoveFavourite(batch);
                    NotifyDataSetChanged();
                    // This cast requires the adapter's context to be an EnterBullCodeActivity.
                    // Once the last favourite is removed, its whole favourites container is
                    // hidden.
                    var favourites = ((EnterBullCodeActivity)_context).FindViewById<LinearLayout>(Resource.Id.FavouriteSpermBatchesContainer);
                    if (_viewModel.FavouriteBatches.Count == 0)
                    {
                        favourites.Visibility = ViewStates.Gone;
                        view.FindViewById<ImageView>(Resource.Id.RemoveFavouriteSpermBatchButton).Visibility = ViewStates.Gone;
                    }
                };
            }
            var semenBatch = _batches[position];
            view.FindViewById<TextView>(Resource.Id.RowBatchCode).Text = semenBatch.BatchCode;
            // The bull code gets a "Bull " prefix; for example, code 12 is shown as "Bull 12".
            view.FindViewById<TextView>(Resource.Id.RowBatchBull).Text = "Bull " + semenBatch.BullCode.ToString();
            view.FindViewById<ImageView>(Resource.Id.RemoveFavouriteSpermBatchButton).Tag = position;
            return view;
        }
    }
}
