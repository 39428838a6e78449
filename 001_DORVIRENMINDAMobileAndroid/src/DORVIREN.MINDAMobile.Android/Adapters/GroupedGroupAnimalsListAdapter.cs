/*
 * Renders a flattened list of section entries as three kinds of row. The first is a header with a
 * select-all checkbox, the second a plain section header. The third is an animal row with
 * identifiers, warning text, a select checkbox, a remove button and a lookup button. User actions
 * become SelectAllCommand, SelectCommand, RemoveCommand or LookupCommand, sent through
 * InvokeCommand with the entry at the position read from the control's Tag. The row kind is chosen
 * from the entry's type and from whether a recycled view already has the matching controls.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class GroupedGroupAnimalsListAdapter : GroupedListAdapter<object>
    {
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public ICommand SelectAllCommand = new Command("SelectAll");
        public ICommand SelectCommand = new Command("Select");
        public ICommand LookupCommand = new Command("Lookup");
        public ICommand RemoveCommand = new Command("Remove");

        public GroupedGroupAnimalsListAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector) : base(context, sectionSelector)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            var group = FlattenedCache[position];
            if (group == null)
            {
                return null;
            }
            else if(group is SelectAllSectionModel selectAllGroup)
            {
                // This check comes before the SectionModel check, so a select-all entry that is
                // also a SectionModel gets this row. Select-all rows are always inflated fresh and
                // never reuse convertView, so they get new handlers each time.
                view = Activity.LayoutInflater.Inflate(Resource.Layout.GroupedGroupSelectAllRow, null);
                view.FindViewById<TextView>(Resource.Id.GroupListItemHeaderTextView).Text = selectAllGroup.Header;
                view.FindViewById<TextView>(Resource.Id.SelectAllText).Text = selectAllGroup.SelectAllText;
                view.FindViewById<CheckBox>(Resource.Id.BulkCheckbox).CheckedChange += (sender, e) =>
                {
                    var bulkCheckBox = (CheckBox)sender;
                    var selectAllSection = this[(int)((View)bulkCheckBox).Tag] as SelectAllSectionModel;
                    // Changes that already match the model are ignored, so setting Checked from
                    // the model while binding does not raise SelectAllCommand.
                    if (selectAllSection == null || bulkCheckBox.Checked == selectAllSection.Selected)
                    {
                        return;
                    }
                    InvokeCommand(sender, SelectAllCommand, selectAllSection);
                };
                view.FindViewById(Resource.Id.SelectAllButton).Click += (sender, args) =>
                {
                    // The checkbox is looked up inside the clicked view, so the button's layout
                    // must contain it. Toggling it raises CheckedChange, and that handler sends
                    // the command.
                    var bulkCheckBox = ((View)sender).FindViewById<CheckBox>(Resource.Id.BulkCheckbox);
                    bulkCheckBox.Checked = !bulkCheckBox.Checked;
                };
                view.FindViewById(Resource.Id.BulkCheckbox).Tag = position;
                view.FindViewById<CheckBox>(Resource.Id.BulkCheckbox).Checked = selectAllGroup.Selected;
                return view;
            }
            else if(group is SectionModel header)
            {
                // A recycled view is reused only if it has the header text view and no select-all
                // button. This keeps select-all and animal rows from being shown as plain headers.
                if(view == null || view.FindViewById<TextView>(Resource.Id.GroupListItemHeaderTextView) == null || view.FindViewById(Resource.Id.SelectAllButton) != null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.GroupedGroupHeaderRow, null);
                }
                view.FindViewById<TextView>(Resource.Id.GroupListItemHeaderTextView).Text = header.Header;
                return view;
            }
            // Only a view that already has the lookup button is an animal row that can be reused.
            // Any other view is replaced, and the new one gets its handlers attached here.
            if (view == null || view.FindViewById(Resource.Id.AnimalLookupButton) == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.GroupAnimalRow, null);

                view.FindViewById<TextView>(Resource.Id.AnimalLookupText).Text = "🔍";
                view.FindViewById<CheckBox>(Resource.Id.SelectCheckBox).CheckedChange += (sender, e) =>
                {
                    var checkbox = (CheckBox)sender;
                    var cow = this[(int)((View)checkbox).Tag] as SelectGroupAnimalModel;
                    
                    if(cow == null || checkbox.Checked == cow.Selected)
                    {
                        return;
                    }
                    InvokeCommand(sender, SelectCommand, cow);
                };
                view.FindViewById(Resource.Id.RemoveCowButton).Click += (sender, args) =>
                {
                    InvokeCommand(this, RemoveCommand, this[(int) ((View) sender).Tag]);
                };
                view.FindViewById(Resource.Id.AnimalLookupButton).Click += (s, e) => {
                    InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
                };
            }
            var groupAnimal = group as SelectGroupAnimalModel;
            view.FindViewById<TextView>(Resource.Id.RowPrimaryIdentifier).Text = groupAnimal.PrimaryIdentifier;
            view.FindViewById<TextView>(Resource.Id.RowSecondaryIdentifier).Text = groupAnimal.SecondaryIdentifier;
            view.FindViewById(Resource.Id.AnimalLookupButton).Tag = position;
            CheckWarningResult(groupAnimal, view);
            
            var removeCowButton = view.FindViewById(Resource.Id.RemoveCowButton);
            removeCowButton.Visibility = groupAnimal.AlreadyAdded ? ViewStates.Visible : ViewStates.Gone;
            removeCowButton.Tag = position;
            var selectCheckBox = view.FindViewById<CheckBox>(Resource.Id.SelectCheckBox);
            // The Tag is set before Checked, so a CheckedChange raised by this assignment already
            // reads this row's position. The handler then returns early, because Checked matches
            // Selected.
            selectCheckBox.Tag = position;
            selectCheckBox.Checked = groupAnimal.Selected;
            selectCheckBox.Visibility = groupAnimal.Selectable ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }

        private void CheckWarningResult(SelectGroupAnimalModel cow, View view)
        {
            var warnings = view.FindViewById<TextView>(Resource.Id.RowCowWarningResult);
            // With no validation result the warning line is hidden. Otherwise only the primary
            // validation result is shown, as text.
            if (cow.ValidationResult == GroupAnimalValidationResult.None)
            {
                warnings.Visibility = ViewStates.Gone;
                return;
            }
            warnings.Visibility = ViewStates.Visible;

            var warning = cow.PrimaryValidationResult;
            warnings.Text = cow.WarningResultText(warning);
        }
    }
}
