/*
 * Lists planned doses from a selector, one text row each with the status and date as the title and
 * no detail. Only the dose flagged as next due shows a give-dose button, and tapping it raises
 * GiveDoseCommand with that dose.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The doses of a health plan, given or due; the next dose due has a button to give it (GiveDoseCommand).</summary>
    public class ExpandedDueTreatmentsListAdapter : MindaListAdapter<PlannedDoseModel>
    {
        public ICommand GiveDoseCommand = new Command("GiveDose");

        public ExpandedDueTreatmentsListAdapter(Activity activity, Func<IEnumerable<PlannedDoseModel>> dosesSelector) : base(activity, dosesSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                // Listeners are wired only when a row is first inflated, and recycled rows keep
                // them. The click handler therefore reads the position from the button's tag
                // instead of capturing it.
                view = Activity.LayoutInflater.Inflate(Resource.Layout.text_row, null);
                var giveDose = view.FindViewById<Button>(Resource.Id.text_row_action);
                giveDose.Text = "Give dose";
                giveDose.Click += (sender, e) => InvokeCommand(sender, GiveDoseCommand, this[(int)((View)sender).Tag]);
            }

            var dose = Cache[position];
            view.FindViewById<TextView>(Resource.Id.text_row_title).Text = $"{dose.StatusDisplay} {dose.DateDisplay}";
            view.FindViewById(Resource.Id.text_row_detail).Visibility = ViewStates.Gone;

            var button = view.FindViewById(Resource.Id.text_row_action);
            // Re-tagged on every bind so a recycled row's button points at the dose the row now
            // shows.
            button.Tag = position;
            button.Visibility = dose.IsNextDueDose ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }
    }
}
