/*
 * Lists temporary tag colours, painting each row's background in its colour with a contrasting
 * text colour. Any colour found in the used list is marked as in use.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The temporary tag colours, each row in its colour; the colours already on other calves' temp tags are marked.</summary>
    public class TemporaryTagColourListAdapter : BaseAdapter<TemporaryTagColor>
    {
        private readonly Activity _activity;
        private readonly List<TemporaryTagColor> _colours;
        private readonly List<TemporaryTagColor> _usedColours;

        public TemporaryTagColourListAdapter(Activity activity, List<TemporaryTagColor> colours, List<TemporaryTagColor> usedColours)
        {
            _activity = activity;
            _colours = colours;
            _usedColours = usedColours;
        }

        public override TemporaryTagColor this[int position] => _colours[position];

        public override int Count => _colours.Count;

        /// <summary>
        /// The enum value, cast to long, is the row id.
        /// </summary>
        public override long GetItemId(int position) => (long)_colours[position];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.simple_list_row, parent, false));
            var colour = _colours[position];
            // The swatch supplies the background hex and, through the contrast helper, the text
            // colour's hex; both are parsed to Android colours below.
            var swatch = EnumUtil.GetColour(colour);

            // Membership uses the list's Contains, so a colour already in the used list shows its
            // description followed by " (in use)". The row is otherwise shown like the others.
            view.Text = _usedColours.Contains(colour) ? $"{colour.Description()} (in use)" : colour.Description();
            view.SetBackgroundColor(Color.ParseColor(swatch.hex));
            view.SetTextColor(Color.ParseColor(ColourUtil.ContrastTextColour(swatch).hex));

            return view;
        }
    }
}
