using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The home screen's tiles: a tile for each section of the herd (or of the farm); a tile is disabled while its
    /// section is not open to the user for the current herd or farm.
    /// </summary>
    public class TileAdapter : BaseAdapter<SectionStatus>
    {
        private readonly Activity _activity;
        private readonly LookupHomeViewModel _viewModel;
        private readonly bool _herdTiles;

        public TileAdapter(Activity activity, LookupHomeViewModel viewModel, bool herdTiles)
        {
            _activity = activity;
            _viewModel = viewModel;
            _herdTiles = herdTiles;
        }

        private SectionStatus[] Tiles => _herdTiles ? _viewModel.HerdFeatures : _viewModel.FarmFeatures;

        public override SectionStatus this[int position] => Tiles[position];

        public override int Count => Tiles.Length;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.home_tile, parent, false));
            var section = this[position].Section;

            view.Text = section.Description();
            view.Enabled = _viewModel.GetSession().ShouldEnableSection(section);

            return view;
        }
    }
}
