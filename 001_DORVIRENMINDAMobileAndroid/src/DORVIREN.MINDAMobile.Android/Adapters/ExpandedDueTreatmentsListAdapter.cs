using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The planned doses of a health plan: each dose's date and whether it is due or given; the next due dose has a
    /// button that raises <see cref="GiveDoseCommand"/>.
    /// </summary>
    public class ExpandedDueTreatmentsListAdapter : MindaListAdapter<PlannedDoseModel>
    {
        public ICommand GiveDoseCommand = new Command("GiveDose");

        public ExpandedDueTreatmentsListAdapter(Activity context, Func<IEnumerable<PlannedDoseModel>> dosesSelector) : base(context, dosesSelector)
        {
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.DueTreatmentRow, null);
                view.FindViewById<Button>(Resource.Id.GiveDoseButton).Click += (sender, e) =>
                {
                    InvokeCommand(sender, GiveDoseCommand, this[(int)((View)sender).Tag]);
                };
            }

            var dose = Cache[position];
            view.FindViewById<TextView>(Resource.Id.DoseDateText).Text = dose.DateDisplay;
            view.FindViewById<TextView>(Resource.Id.DoseStatusText).Text = dose.StatusDisplay;

            var giveDose = view.FindViewById<Button>(Resource.Id.GiveDoseButton);
            giveDose.Tag = position;
            giveDose.Visibility = dose.IsNextDueDose ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }
    }
}
