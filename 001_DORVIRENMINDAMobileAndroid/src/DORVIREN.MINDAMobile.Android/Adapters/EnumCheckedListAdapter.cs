using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>A list of enum options of which several can be checked: the list view keeps which are.</summary>
    public class EnumCheckedListAdapter<T> : EnumListAdapter<T> where T : Enum
    {
        public EnumCheckedListAdapter(Activity activity, IList<T> items) : base(activity, items, Resource.Layout.ListCheckItem)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (CheckedTextView)base.GetView(position, convertView, parent);
            view.Checked = (parent as ListView)?.IsItemChecked(position) == true;
            return view;
        }
    }
}
