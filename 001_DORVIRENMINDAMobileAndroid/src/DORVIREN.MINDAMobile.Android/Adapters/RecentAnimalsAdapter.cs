/*
 * Lists recent animals in a plain list view, one text row each, and reuses a recycled row when the
 * list passes one.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The animals last looked up or recorded in the herd, by their primary identifier.</summary>
    public class RecentAnimalsAdapter : BaseAdapter<RecentAnimal>
    {
        private readonly Activity _activity;
        private readonly List<RecentAnimal> _animals;

        public RecentAnimalsAdapter(Activity activity, List<RecentAnimal> animals)
        {
            _activity = activity;
            _animals = animals;
        }

        public override RecentAnimal this[int position] => _animals[position];

        public override int Count => _animals.Count;

        /// <summary>
        /// The animal's key, not the row's position, serves as the row id.
        /// </summary>
        public override long GetItemId(int position) => _animals[position].AnimalKey;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.simple_list_row, parent, false));
            var animal = _animals[position].Animal;

            // With no name the row shows only the primary identifier; otherwise it shows both,
            // space separated, so identifier "123" and name "Daisy" give "123 Daisy". A missing
            // animal leaves the text null.
            view.Text = string.IsNullOrEmpty(animal?.Name) ? animal?.PrimaryIdentifier : $"{animal.PrimaryIdentifier} {animal.Name}";

            return view;
        }
    }
}
