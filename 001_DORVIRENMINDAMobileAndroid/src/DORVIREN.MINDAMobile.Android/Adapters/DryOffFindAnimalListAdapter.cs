/*
 * List adapter for the cows added to a dry off. It shows each cow's id, a close button and a
 * four-quarter picker. Both buttons raise their command through InvokeCommand with the row's item.
 * The item is found from the position stored in each button's Tag, which is rewritten on every
 * bind so recycled views point at the right row. StatusWithTreatment decides the text colour and
 * whether close can be seen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The cows added to a dry off, with the quarters treated: a cow still editable can be removed (RemoveCommand) or
    /// have its quarters changed (QuartersCommand).
    /// </summary>
    public class DryOffFindAnimalListAdapter : MindaListAdapter<DryOffEventViewModel>
    {
        /// <summary>
        /// Listeners compare a raised command against these instances to tell a removal from a
        /// quarters change.
        /// </summary>
        public ICommand RemoveCommand = new Command("Remove");
        public ICommand QuartersCommand = new Command("Quarters");

        public DryOffFindAnimalListAdapter(Activity context, Func<IEnumerable<DryOffEventViewModel>> eventSelector) : base(context, eventSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.HealthFindAnimalsRow, null);
                // Both click handlers are attached only once, when the view is inflated. They
                // resolve the item through the Tag when tapped, not through the position at
                // inflation time.
                view.FindViewById(Resource.Id.CloseButton).Click += (sender, args) => InvokeCommand(sender, RemoveCommand, this[(int)((View)sender).Tag]);
                view.FindViewById(Resource.Id.AffectedQuarterLayout).Click += (sender, args) => InvokeCommand(sender, QuartersCommand, this[(int)((View)sender).Tag]);
            }

            var item = Cache[position];
            var editable = item.StatusWithTreatment.IsEditable();

            var id = view.FindViewById<TextView>(Resource.Id.Id);
            id.Text = item.AnimalDisplay;
            // Rows that can no longer be changed show their id in mid grey.
            id.SetTextColor(Activity.Resources.GetColor(editable ? Resource.Color.textcolor : Resource.Color.midgray));

            var close = view.FindViewById(Resource.Id.CloseButton);
            close.Tag = position;
            // Invisible keeps the button's space, so ids line up on every row.
            close.Visibility = editable ? ViewStates.Visible : ViewStates.Invisible;

            var quarters = view.FindViewById(Resource.Id.AffectedQuarterLayout);
            quarters.Tag = position;
            // All four quarter flags are written on every bind, so a recycled view never shows the
            // previous cow's quarters.
            quarters.FindViewById(Resource.Id.LeftFrontCrossLayout).Selected = item.IsLFAffected;
            quarters.FindViewById(Resource.Id.RightFrontCrossLayout).Selected = item.IsRFAffected;
            quarters.FindViewById(Resource.Id.LeftRearCrossLayout).Selected = item.IsLRAffected;
            quarters.FindViewById(Resource.Id.RightRearCrossLayout).Selected = item.IsRRAffected;

            return view;
        }
    }
}
