/*
 * Turns a set of sections into one flat list for an Android list view. Each section contributes
 * its header object, unless the header is hidden, followed by its items. GetView draws header
 * entries with the SectionHeader layout and all other entries with the ListRow layout. The
 * sections come from a delegate, so FlattenTree reads it again on construction and on every
 * SetData call, and SetData then asks the view to redraw. Count and every position refer to the
 * flattened cache, not to the sections.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Android.Views;
using System;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class GroupedListAdapter<T> : MindaBaseAdapter<T>
    {
        protected Func<IEnumerable<SectionModel>> _sectionSelector;
        protected List<object> FlattenedCache { get; set; }

        public GroupedListAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector)
            : base(context)
        {
            _sectionSelector = sectionSelector;
            FlattenTree();
        }

        public override int Count => FlattenedCache.Count;

        /// <summary>
        /// Header entries are SectionModel objects stored in the same cache, so a position holding
        /// something that is not a T yields default(T) instead of throwing.
        /// </summary>
        public override T this[int position] => FlattenedCache[position] is T ? (T)FlattenedCache[position] : default(T);

        public override sealed void SetData()
        {
            FlattenTree();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Rebuilds the cache from scratch. With a null selector or a null result the cache stays
        /// empty, so Count is 0. Example: section A with 2 items, then section B with a hidden
        /// header and 1 item, gives [A, a1, a2, b1].
        /// </summary>
        protected void FlattenTree()
        {
            FlattenedCache = new List<object>();

            var sections = _sectionSelector?.Invoke();
            if (sections == null)
            {
                return;
            }

            foreach (var section in sections)
            {
                if (!section.HideHeader)
                {
                    FlattenedCache.Add(section);
                }
                foreach (var item in section.Items)
                {
                    FlattenedCache.Add(item);
                }
            }
        }

        public override int ViewTypeCount => 2;

        public override long GetItemId(int position)
        {
            return position;
        }

        protected virtual string GetGroupTitle(object item)
        {
            return (item as SectionModel).Header;
        }

        protected virtual string GetItemLabel(object item)
        {
            string result = item.ToString();
            if (item is Enum)
            {
                result = EnumUtil.Description((Enum)item);
            }
            return result;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            var item = FlattenedCache[position];
            if (item == null)
                return null;
            if (item is SectionModel)
            {
                // A recycled row view has no Header text view, so the header layout is inflated
                // instead of reused. The same check on ListRowTitle chooses the row layout below.
                if (view == null || view.FindViewById<TextView>(Resource.Id.Header) == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.SectionHeader, null);
                }

                view.FindViewById<TextView>(Resource.Id.Header).Text = GetGroupTitle(item);
            }
            else
            {
                if (view == null || view.FindViewById<TextView>(Resource.Id.ListRowTitle) == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.ListRow, null);
                }

                view.FindViewById<TextView>(Resource.Id.ListRowTitle).Text = GetItemLabel(item);
                view.FindViewById<ImageView>(Resource.Id.ListRowChevron).Visibility = ViewStates.Visible;
                // Position here is the flattened index, which counts visible headers, not the
                // index within the section.
                view.FindViewById<ImageView>(Resource.Id.ListRowChevron).Tag = position;
            }

            return view;
        }
    }
}
