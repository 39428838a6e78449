using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The disposal methods of a died removal; the chosen one is marked by its row's selection border.
    /// </summary>
    public class DisposalMethodListAdapter : MindaListAdapter<MindaEnum>
    {
        public DisposalMethodListAdapter(Activity context, Func<IEnumerable<MindaEnum>> methodsSelector) : base(context, methodsSelector)
        {
        }

        public int? SelectedIndex { get; set; }

        public override long GetItemId(int position)
        {
            return Cache[position].Value;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.ListRowWithLeftSelectionBorder, null);

            view.FindViewById<TextView>(Resource.Id.ItemTextView).Text = Cache[position].Description.HumanReadableString();
            SetSelected(view, SelectedIndex == position);

            return view;
        }

        public void UpdateSelectedItem(int index, ListView listView)
        {
            if (SelectedIndex.HasValue)
            {
                var previousView = listView.GetChildAt(SelectedIndex.Value);
                if (previousView != null)
                {
                    SetSelected(previousView, false);
                }
            }

            var view = listView.GetChildAt(index);
            if (view != null)
            {
                SetSelected(view, true);
            }
            SelectedIndex = index;
        }

        private void SetSelected(View view, bool selected)
        {
            var border = view.FindViewById<LinearLayout>(Resource.Id.EventListItemText);
            if (selected)
            {
                border.SetBackgroundColor(Activity.Resources.GetColor(Resource.Color.selection_border));
            }
            else
            {
                border.SetBackgroundColor(Color.White);
            }
        }
    }
}
