using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// A list of enum options, each shown by its description in the row layout given (a text, check or radio row);
    /// the chosen option's row is checked.
    /// </summary>
    public class EnumListAdapter<T> : BaseAdapter<T> where T : Enum
    {
        private readonly Activity _activity;
        private readonly IList<T> _items;
        private readonly int _layoutResourceId;

        public EnumListAdapter(Activity activity, IList<T> items, int layoutResourceId)
        {
            _activity = activity;
            _items = items;
            _layoutResourceId = layoutResourceId;
        }

        /// <summary>The position of the chosen option; null when none is chosen.</summary>
        public int? SelectedIndex { get; set; }

        public override T this[int position] => _items[position];

        public override int Count => _items.Count;

        public override long GetItemId(int position) => position;

        public int GetPosition(T item) => _items.IndexOf(item);

        public void UpdateSelectedItem(int position, ListView listView)
        {
            SelectedIndex = position;
            listView.SetItemChecked(position, true);
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? _activity.LayoutInflater.Inflate(_layoutResourceId, parent, false));
            view.Text = _items[position].Description();

            var selected = position == SelectedIndex;
            if (view is CheckedTextView checkedText)
            {
                checkedText.Checked = selected;
            }
            else if (view is CompoundButton button)
            {
                button.Checked = selected;
            }

            return view;
        }
    }
}
