using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// An animal's earlier matings as tiles, labelled by how long ago (in days or weeks); a tile picks the mating the
    /// diagnosis confirms, unless it is disabled or the matings cannot be picked (runs with a bull).
    /// </summary>
    public class PreviousMatingsAdapter : BaseAdapter<PreviousMatingRowModel>
    {
        private readonly Activity _activity;
        private readonly List<PreviousMatingRowModel> _matings;
        private readonly PregnancyDiagnosisInterval _ageUnit;
        private readonly bool _selectable;

        public PreviousMatingsAdapter(Activity activity, List<PreviousMatingRowModel> matings, PregnancyDiagnosisInterval ageUnit, bool selectable)
        {
            _activity = activity;
            _matings = matings;
            _ageUnit = ageUnit;
            _selectable = selectable;
        }

        public override PreviousMatingRowModel this[int position] => _matings[position];

        public override int Count => _matings.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.home_tile, parent, false));
            var mating = _matings[position];

            view.Text = mating.GetLabelText(_ageUnit);
            view.Enabled = _selectable && !mating.Disabled;

            return view;
        }
    }
}
