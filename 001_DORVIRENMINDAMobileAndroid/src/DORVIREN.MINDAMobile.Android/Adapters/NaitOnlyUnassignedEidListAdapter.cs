using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The unassigned EIDs of a NAIT-only registration, each with a check box. Ticking one raises
    /// <see cref="CheckedChangedCommand"/> (the screen toggles the selection); when a holding pen event is edited the
    /// check boxes are hidden and tapping a row raises <see cref="AnimalSelectedCommand"/>.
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

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.row_registered_animal_eid, null);

                view.FindViewById<CheckBox>(Resource.Id.checkbox).CheckedChange += (sender, e) =>
                {
                    var viewModel = this[(int)((View)sender).Tag];
                    // the box showing the model's state again is no change of the user's
                    if (viewModel.Selected == e.IsChecked)
                    {
                        return;
                    }
                    InvokeCommand(sender, CheckedChangedCommand, viewModel);
                };

                view.FindViewById<View>(Resource.Id.clickable_area).Click += (sender, e) =>
                {
                    if (_isEditingHoldingPen)
                    {
                        InvokeCommand(sender, AnimalSelectedCommand, this[(int)((View)sender).Tag]);
                    }
                };
            }

            var eid = Cache[position];
            view.FindViewById<TextView>(Resource.Id.eid).Text = eid.LabelText;
            view.FindViewById<ImageView>(Resource.Id.expander).Visibility = _isEditingHoldingPen ? ViewStates.Visible : ViewStates.Invisible;

            var area = view.FindViewById<View>(Resource.Id.clickable_area);
            area.Tag = position;
            area.Selected = eid.Selected;

            var checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
            checkbox.Tag = position;
            checkbox.Checked = eid.Selected;
            checkbox.Visibility = _isEditingHoldingPen ? ViewStates.Gone : ViewStates.Visible;

            return view;
        }
    }
}
