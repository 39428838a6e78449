/*
 * ListView adapter over registered EID view models, snapshotted by MindaListAdapter. Normally each
 * row shows a checkbox. In holding-pen editing mode the checkbox is hidden, an expander is shown
 * and a row tap raises Selected. Checkbox changes update the model's Selected flag and raise
 * CheckedChanged through the base CommandInvoked event. Views are recycled, and each control's Tag
 * holds the row position, so handlers attached once per inflated view can find the current model.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class NaitOnlyRegisteredEidListAdapter : MindaListAdapter<NaitOnlyRegisteredEidViewModel>
    {
        /// <summary>
        /// Fixed at construction; it switches both the row appearance and whether row clicks raise
        /// a command.
        /// </summary>
        private bool _isEditingHoldingPen;

        /// <summary>
        /// Command instances belong to each adapter, so listeners can tell the two actions apart by
        /// these fields.
        /// </summary>
        public ICommand CheckedChangedCommand = new Command("CheckedChanged");
        public ICommand AnimalSelectedCommand = new Command("Selected");

        public NaitOnlyRegisteredEidListAdapter(Activity context, Func<IEnumerable<NaitOnlyRegisteredEidViewModel>> eidSelector, bool isEditingHoldingPen)
            : base(context, eidSelector)
        {
            _isEditingHoldingPen = isEditingHoldingPen;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            var eidViewModel = Cache[position];

            // A null model in the cache gives a null view.
            if (eidViewModel == null)
            {
                return null;
            }

            // Inflates when there is no view to recycle, or when the recycled view lacks the eid
            // text view and so comes from another layout.
            if(view == null || view.FindViewById<TextView>(Resource.Id.eid) == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.row_registered_animal_eid, null);

                var checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
                checkbox.CheckedChange += (sender, e) => {
                    // Handlers are attached only when the view is inflated and then stay on
                    // recycled views, so they read the current position from Tag rather than
                    // capturing it.
                    var viewModel = this[(int)((View)sender).Tag];
                    // Setting Checked during binding also fires CheckedChange; returning when the
                    // model already agrees keeps a bind from raising a command.
                    if(viewModel.Selected == e.IsChecked) { return; } //Quick check incase events are checked

                    viewModel.Selected = e.IsChecked;
                    InvokeCommand(sender, CheckedChangedCommand, viewModel);
                };

                var clickableArea = view.FindViewById<View>(Resource.Id.clickable_area);
                clickableArea.Click += (sender, e) =>
                {
                    var viewModel = this[(int)((View)sender).Tag];

                    // Outside holding-pen editing, row taps do nothing and selection happens
                    // through the checkbox.
                    if(_isEditingHoldingPen)
                    {
                        InvokeCommand(sender, AnimalSelectedCommand, viewModel);
                    }
                };
            }
            view.FindViewById<TextView>(Resource.Id.eid).Text = eidViewModel.LabelText;
            view.FindViewById<CheckBox>(Resource.Id.checkbox).Visibility = _isEditingHoldingPen ? ViewStates.Gone : ViewStates.Visible;
            view.FindViewById<ImageView>(Resource.Id.expander).Visibility = _isEditingHoldingPen ? ViewStates.Visible : ViewStates.Invisible;

            var area = view.FindViewById<View>(Resource.Id.clickable_area);
            // Tags are refreshed on every bind, and before Checked is set, because a CheckedChange
            // fired by that assignment reads the Tag.
            area.Tag = position;
            area.Selected = eidViewModel.Selected;

            var checkboxView = view.FindViewById<CheckBox>(Resource.Id.checkbox);
            checkboxView.Tag = position;
            checkboxView.Checked = eidViewModel.Selected;
            return view;
        }

        /// <summary>
        /// Every row reports id 0.
        /// </summary>
        public override long GetItemId(int position)
        {
            return 0;
        }
    }
}
