/*
 * Lists MindaEnum values as rows showing their human-readable descriptions, with at most one row
 * highlighted as selected. GetView paints each row from SelectedIndex as it is bound.
 * UpdateSelectedItem repaints the rows already on screen and then stores the new index, so rows
 * bound later also show the right state.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters;

using System;
using Activity = global::Android.App.Activity;
using global::Android.Views;
using global::Android.Widget;
using DORVIREN.MINDASuite.Core.Utilities;
using Core.Domain;
using global::Android.Content.Res;
using global::Android.Graphics;

public class AssignEidReplacementReasonsAdapter : MindaListAdapter<MindaEnum>
{

    public AssignEidReplacementReasonsAdapter(Activity context, Func<IEnumerable<MindaEnum>> itemSelector) : base(context, itemSelector)
    {
    }

    public int? SelectedIndex { get; set; }

    /// <summary>
    /// The row id is the enum's Value rather than its position, so an id stays with its item.
    /// </summary>
    public override long GetItemId(int position)
    {
        return this.Cache[position].Value;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        var view = convertView;
        if (view == null)
        {
            view = this.Activity.LayoutInflater.Inflate(Resource.Layout.ListRowWithLeftSelectionBorder, null);
        }

        var item = this.Cache[position];

        view.FindViewById<TextView>(Resource.Id.ItemTextView).Text = StringExtensions.HumanReadableString(item.Description);

        // Both branches set the background because a reused convertView keeps the colour of the
        // row it showed before, so painting only the selected row would leave old highlights
        // behind.
        if (this.SelectedIndex.HasValue && this.SelectedIndex.Value == position)
        {
            view.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundColor(this.Activity.Resources.GetColor(Resource.Color.selection_border));
        }
        else
        {
            view.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundColor(Color.White);
        }

        return view;
    }

    public void UpdateSelectedItem(int index, ListView listView)
    {
        if (this.SelectedIndex.HasValue)
        {
            // GetChildAt counts only rows on screen, so the adapter position is shifted by
            // FirstVisiblePosition: with rows from 5 onward visible, position 7 is child 2. A row
            // that is off screen gives null and is painted later by GetView.
            var previousView = listView.GetChildAt(this.SelectedIndex.Value - listView.FirstVisiblePosition);
            if (previousView != null)
            {
                previousView.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundColor(Color.White);
            }
        }
        var selectedView = listView.GetChildAt(index - listView.FirstVisiblePosition);
        if (selectedView != null)
        {
            selectedView.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundColor(this.Activity.Resources.GetColor(Resource.Color.selection_border));
        }
        this.SelectedIndex = index;
    }
}
