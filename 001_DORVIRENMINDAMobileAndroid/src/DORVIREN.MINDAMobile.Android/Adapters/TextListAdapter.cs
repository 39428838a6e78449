/*
 * Base for simple text lists: a subclass supplies the title and detail text for an item. This
 * class handles the row layout, the reuse of recycled rows and the hiding of empty detail lines.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>A list view of items shown as a title and a line of detail each.</summary>
    public abstract class TextListAdapter<T> : BaseAdapter<T>
    {
        protected TextListAdapter(Activity activity, List<T> items)
        {
            Activity = activity;
            Items = items;
        }

        protected Activity Activity { get; }

        protected List<T> Items { get; }

        public override T this[int position] => Items[position];

        public override int Count => Items.Count;

        public override long GetItemId(int position) => position;

        protected abstract string Title(T item);

        protected abstract string Detail(T item);

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.text_row, null);
            // The detail is computed once because it sets both the text and the visibility. A null
            // or empty detail hides the line so the title stands alone, and a reused row shows the
            // line again when a later item has detail.
            var detail = Detail(Items[position]);

            view.FindViewById<TextView>(Resource.Id.text_row_title).Text = Title(Items[position]);
            view.FindViewById<TextView>(Resource.Id.text_row_detail).Text = detail;
            view.FindViewById(Resource.Id.text_row_detail).Visibility = string.IsNullOrEmpty(detail) ? ViewStates.Gone : ViewStates.Visible;

            return view;
        }
    }
}
