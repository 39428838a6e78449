/*
 * Binds checklist animal models from the base adapter's Cache into reusable rows that each offer a
 * lookup tap area and a remove button. Click handlers are attached only when a row is first
 * inflated. A recycled row keeps those handlers, so each handler reads the row position from the
 * clicked view's Tag at tap time and resolves the item through the adapter indexer before passing
 * it to LookupCommand or RemoveCommand. Checked state is drawn only when the adapter is built with
 * showChecks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class ChecklistDeletableAnimalsListAdapter : MindaListAdapter<ChecklistAnimalModel>
    {
		/// <summary>
		/// Assigned only in the constructor, so a given adapter either always or never draws
		/// checkbox state.
		/// </summary>
		private bool _showChecks;

		public ICommand LookupCommand = new Command("Lookup");
		public ICommand RemoveCommand = new Command("Remove");

		public ChecklistDeletableAnimalsListAdapter(Activity context, Func<IEnumerable<ChecklistAnimalModel>> cowsSelector, bool showChecks) : base(context, cowsSelector)
		{
			_showChecks = showChecks;
		}
		
		public override long GetItemId(int position)
		{
			return 0;
		}
            
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var checklistAnimalModel = Cache[position];
			var view = convertView;
			if (view is null)
			{
				view = Activity.LayoutInflater.Inflate(Resource.Layout.checklist_deletable_animal_row, null);
				// The position is unboxed from the sender's Tag when tapped, not captured here, so
				// the handler stays correct after the view is recycled for another position.
				view.FindViewById(Resource.Id.checklist_animal_row_clickable).Click += (s, e) => InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
				view.FindViewById<TextView>(Resource.Id.checklist_animal_row_search_icon).Text = "🔍";
				view.FindViewById(Resource.Id.checklist_animal_remove_button).Click += (sender, args) => InvokeCommand(sender, RemoveCommand, this[(int)((ImageView)sender).Tag]);
			}

			// `is { }` is a non-null test. Because the else branch writes an empty string, a
			// recycled row never keeps the previous animal's identifier.
			if (checklistAnimalModel.PrimaryIdentifier is { } && DomainHelper.TagRegex.IsMatch(checklistAnimalModel.PrimaryIdentifier))
			{
				view.FindViewById<TextView>(Resource.Id.checklist_animal_row_primary_id).Text = checklistAnimalModel.PrimaryIdentifier;
			}
			else
			{
				// Return empty text when it is a lice sub name to avoid showing missing tag label
				view.FindViewById<TextView>(Resource.Id.checklist_animal_row_primary_id).Text = "";
			}
			view.FindViewById<TextView>(Resource.Id.checklist_animal_row_secondary_id).Text = checklistAnimalModel.SecondaryIdentifier;
			// Both Tags are rewritten on every bind, because the click handlers attached at
			// inflation depend on them to find the current item.
			view.FindViewById(Resource.Id.checklist_animal_row_clickable).Tag = position;
			view.FindViewById(Resource.Id.checklist_animal_remove_button).Tag = position;
			// When showChecks is false, the checkbox and the editable bar are never touched and
			// keep their layout defaults.
			if (_showChecks)
			{
				view.FindViewById(Resource.Id.checklist_animal_row_checkbox).Selected = checklistAnimalModel.Checked;
				view.FindViewById(Resource.Id.checklist_animal_row_editable_bar).Visibility = checklistAnimalModel.Checked ? ViewStates.Visible : ViewStates.Gone;
			}

			DisplayWithholdingIcon(view.FindViewById<ImageView>(Resource.Id.checklist_row_milk_withholding), checklistAnimalModel.ShowMilkWithholding);
			DisplayWithholdingIcon(view.FindViewById<ImageView>(Resource.Id.checklist_row_meat_withholding), checklistAnimalModel.ShowMeatWithholding);
			
			return view;
		}

		/// <summary>
		/// Gone rather than Invisible, so a hidden icon takes no space in the row.
		/// </summary>
		private void DisplayWithholdingIcon(ImageView view, bool showWithholdingIcon)
		{
			if (showWithholdingIcon)
			{
				view.Visibility = ViewStates.Visible;
			}
			else
			{
				view.Visibility = ViewStates.Gone;
			}
		}

    }
}
