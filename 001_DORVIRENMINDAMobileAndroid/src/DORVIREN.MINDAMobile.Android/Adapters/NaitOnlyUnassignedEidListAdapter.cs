/*
 * Lists unassigned EIDs from a selector in one of two modes fixed at construction. Normally each
 * row shows a check box whose changes raise CheckedChangedCommand, and taps on the row do nothing.
 * When editing a holding pen, the box is hidden, an expander is shown, and a tap on the row raises
 * AnimalSelectedCommand. In both modes the adapter leaves Selected unchanged. It only reflects
 * that value on bind, as the row's selected state and the box's check.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The EIDs free to register with NAIT: a check box toggles an EID into the event (CheckedChangedCommand; the
    /// screen changes the selection). Editing a holding pen event, a tap picks the one EID instead (AnimalSelectedCommand).
    /// </summary>
    public class NaitOnlyUnassignedEidListAdapter : MindaListAdapter<NaitOnlyUnassignedEidViewModel>
    {
        private readonly bool _isEditingHoldingPen;

        public ICommand CheckedChangedCommand = new Command("CheckedChanged");
        public ICommand AnimalSelectedCommand = new Command("Selected");

        public NaitOnlyUnassignedEidListAdapter(Activity context, Func<IEnumerable<NaitOnlyUnassignedEidViewModel>> eidSelector, bool isEditingHoldingPen)
            : base(context, eidSelector)
        {
            _isEditingHoldingPen = isEditingHoldingPen;
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.row_registered_animal_eid, null);

                // Wired once per inflated row; the handlers read the current position from the
                // tagged view.
                view.FindViewById<CheckBox>(Resource.Id.checkbox).CheckedChange += (sender, e) =>
                {
                    var eid = this[(int)((View)sender).Tag];
                    // Filters out the change that binding itself causes when it sets Checked to
                    // Selected.
                    if (eid.Selected != e.IsChecked)
                    {
                        InvokeCommand(sender, CheckedChangedCommand, eid);
                    }
                };

                view.FindViewById(Resource.Id.clickable_area).Click += (sender, e) =>
                {
                    if (_isEditingHoldingPen)
                    {
                        InvokeCommand(sender, AnimalSelectedCommand, this[(int)((View)sender).Tag]);
                    }
                };
            }

            var item = Cache[position];
            view.FindViewById<TextView>(Resource.Id.eid).Text = item.LabelText;
            // Invisible rather than Gone, so the row keeps the expander's space even when not
            // editing a holding pen.
            view.FindViewById(Resource.Id.expander).Visibility = _isEditingHoldingPen ? ViewStates.Visible : ViewStates.Invisible;

            var area = view.FindViewById(Resource.Id.clickable_area);
            area.Tag = position;
            area.Selected = item.Selected;

            var checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
            checkbox.Visibility = _isEditingHoldingPen ? ViewStates.Gone : ViewStates.Visible;
            // Set before Checked, because setting Checked fires the handler that reads this tag.
            checkbox.Tag = position;
            checkbox.Checked = item.Selected;

            return view;
        }
    }
}
