/*
 * Binds GroupAnimalModel items to list rows that show two identifiers, a lookup button and an
 * optional selection checkbox. Row views are recycled, so handlers are attached only when a row is
 * first inflated. Each later bind writes the current position into the controls' Tag, and the
 * handlers read it back to find their item. Checkbox changes update the item's Selected flag and
 * raise SelectCommand, while lookup taps raise LookupCommand.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using String = Java.Lang.String;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class GroupAnimalsListAdapter : MindaListAdapter<GroupAnimalModel>
    {
        public ICommand SelectCommand = new Command("Select");
        public ICommand LookupCommand = new Command("Lookup");

        private bool _showCheckboxes;

        public GroupAnimalsListAdapter(Activity context, Func<IEnumerable<GroupAnimalModel>> cowsSelector, bool showCheckboxes) : base(context, cowsSelector)
        {
            _showCheckboxes = showCheckboxes;
        }

        /// <summary>
        /// Every row reports the same id, 0.
        /// </summary>
        public override long GetItemId(int position) => 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var cow = Cache[position];
            View view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.GroupAnimalRow, null);

                view.FindViewById<CheckBox>(Resource.Id.SelectCheckBox).CheckedChange += (sender, e) =>
                {
                    // Setting Checked during binding also fires this event, so returning when the
                    // item already matches stops a Select command on every bind.
                    if (this[(int)((View)sender).Tag].Selected == e.IsChecked) return;
                    this[(int)((View)sender).Tag].Selected = e.IsChecked;
                    InvokeCommand(sender, SelectCommand, this[(int)((View)sender).Tag]);
                };

                view.FindViewById(Resource.Id.AnimalLookupButton).Click += (s, e) => {
                    InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
                };
                view.FindViewById<TextView>(Resource.Id.AnimalLookupText).Text = "🔍";
            }

            view.FindViewById<TextView>(Resource.Id.RowPrimaryIdentifier).Text = cow.PrimaryIdentifier;
            view.FindViewById<TextView>(Resource.Id.RowSecondaryIdentifier).Text = cow.SecondaryIdentifier;
            // Tags are refreshed on each bind because a recycled view may hold another position.
            view.FindViewById(Resource.Id.AnimalLookupButton).Tag = position;
            var removeCowButton = view.FindViewById<CheckBox>(Resource.Id.SelectCheckBox);
            removeCowButton.Tag = position;
            removeCowButton.Checked = cow.Selected;
            // Gone, unlike Invisible, makes the hidden checkbox take no layout space.
            removeCowButton.Visibility = _showCheckboxes ? ViewStates.Visible : ViewStates.Gone;
            return view;
        }
    }
}
