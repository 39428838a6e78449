/*
 * Lists the animals chosen for a health event, one row per HealthEventViewModel. Each row has a
 * close button that raises RemoveCommand and an affected-quarter area that raises QuartersCommand.
 * Each row marks the four quarters as selected from the model's flags. When the event's status is
 * not editable, the ID is grayed and the close button is hidden.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class HealthFindAnimalListAdapter : MindaListAdapter<HealthEventViewModel>
    {
        public ICommand RemoveCommand = new Command("Remove");
        public ICommand QuartersCommand = new Command("Quarters");

        public HealthFindAnimalListAdapter(Activity context, Func<IEnumerable<HealthEventViewModel>> eventSelector)
            : base(context, eventSelector)
        {
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // Click handlers are attached only when a view is first inflated. They find the item
            // at click time through the Tag, which each bind rewrites with the current position,
            // so a recycled view acts on the row it now shows.
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.HealthFindAnimalsRow, null);
                view.FindViewById(Resource.Id.CloseButton).Click += (sender, args) => InvokeCommand(sender, RemoveCommand, this[(int)((View)sender).Tag]);
                view.FindViewById(Resource.Id.AffectedQuarterLayout).Click += (sender, args) => InvokeCommand(sender, QuartersCommand, this[(int)((View)sender).Tag]);
            }

            var item = Cache[position];
            view.FindViewById<TextView>(Resource.Id.Id).Text = item.AnimalDisplay;
            view.FindViewById(Resource.Id.CloseButton).Tag = position;

            var affectedQuartersLayout = view.FindViewById(Resource.Id.AffectedQuarterLayout);
            affectedQuartersLayout.Tag = position;

            // Selected state drives the look of each quarter cross, and all four are set on every
            // bind so recycled rows do not keep old marks.
            affectedQuartersLayout.FindViewById<View>(Resource.Id.LeftFrontCrossLayout).Selected = item.IsLFAffected;
            affectedQuartersLayout.FindViewById<View>(Resource.Id.RightFrontCrossLayout).Selected = item.IsRFAffected;
            affectedQuartersLayout.FindViewById<View>(Resource.Id.LeftRearCrossLayout).Selected = item.IsLRAffected;
            affectedQuartersLayout.FindViewById<View>(Resource.Id.RightRearCrossLayout).Selected = item.IsRRAffected;

            var idColour = item.Status.IsEditable()
                ? Activity.Resources.GetColor(Resource.Color.textcolor)
                : Activity.Resources.GetColor(Resource.Color.midgray);
            view.FindViewById<TextView>(Resource.Id.Id).SetTextColor(idColour);
            // Invisible rather than Gone keeps the button's space, so IDs line up whether or not
            // the row can be removed.
            view.FindViewById(Resource.Id.CloseButton).Visibility = item.Status.IsEditable()
                ? ViewStates.Visible
                : ViewStates.Invisible;

            return view;
        }
    }
}
