/*
 * Shows each MindaEnum item from the base adapter's Cache as a row labelled with its description
 * in readable form, and highlights one selected row. SelectedIndex links the two paths that paint
 * rows: GetView colours rows as they are built or recycled, and UpdateSelectedItem repaints rows
 * already on screen when the selection changes. Together they keep one highlighted row visible
 * however the list scrolls.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using System;
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Android.App;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class NaitOnlyProductionTypeAdapter : MindaListAdapter<MindaEnum>
    {
        /// <summary>
        /// Position of the highlighted row, or null when nothing is selected.
        /// </summary>
        public int? SelectedIndex { get; set; }
        public NaitOnlyProductionTypeAdapter(Activity context, Func<IEnumerable<MindaEnum>> itemSelector)
            : base(context, itemSelector)
        {}

        public override long GetItemId(int position)
        {
            // The row id is the enum entry's Value rather than its position.
            return Cache[position].Value;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled convertView keeps the background from its previous position, so both
            // branches below set the colour every time.
            View view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.row_production_type, null);

            var productionType = Cache[position];

            var label = view.FindViewById<TextView>(Resource.Id.name);
            label.Text = productionType.Description.HumanReadableString();
            if (SelectedIndex != null && SelectedIndex.Value == position)
            {
                view.FindViewById<LinearLayout>(Resource.Id.clickable_area).SetBackgroundColor(Activity.Resources.GetColor(Resource.Color.ghost_white2));
            }
            else
            {
                view.FindViewById<LinearLayout>(Resource.Id.clickable_area).SetBackgroundColor(Color.White);
            }

            return view;
        }

        public void UpdateSelectedItem(int index, ListView listView)
        {
            if (SelectedIndex != null)
            {
                var preIndex = SelectedIndex.Value;
                // GetChildAt counts only visible children, so the list position is shifted by
                // FirstVisiblePosition; for example, previous index 12 with first visible 10 gives
                // child 2. Rows scrolled off screen give null and are skipped, and GetView paints
                // them white when they return.
                var preTypeView = (ViewGroup)listView.GetChildAt(preIndex - listView.FirstVisiblePosition);
                if (preTypeView != null) preTypeView.FindViewById<LinearLayout>(Resource.Id.clickable_area).SetBackgroundColor(Color.White);
            }
            var typeView = (ViewGroup)listView.GetChildAt(index - listView.FirstVisiblePosition);
            if (typeView != null) typeView.FindViewById<LinearLayout>(Resource.Id.clickable_area).SetBackgroundColor(Activity.Resources.GetColor(Resource.Color.ghost_white2));
            // Stored last so the next call knows which row to clear.
            SelectedIndex = index;
        }
    }
}
