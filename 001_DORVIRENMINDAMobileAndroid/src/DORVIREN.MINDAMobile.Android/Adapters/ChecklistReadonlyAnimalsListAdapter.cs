/*
 * Binds checklist animal models into rows that have no remove action: each row shows both
 * identifiers and the checked state, and a lookup tap area sends the item at the row's tagged
 * position to LookupCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
	public class ChecklistReadonlyAnimalsListAdapter : MindaListAdapter<ChecklistAnimalModel>
    {
		public ICommand LookupCommand = new Command("Lookup");

		public ChecklistReadonlyAnimalsListAdapter(Activity context, Func<IEnumerable<ChecklistAnimalModel>> cowsSelector) : base(context, cowsSelector)
		{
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
				view = Activity.LayoutInflater.Inflate(Resource.Layout.checklist_readonly_animal_row, null);
				view.FindViewById(Resource.Id.checklist_animal_row_clickable).Click += (s, e) => InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
				view.FindViewById<TextView>(Resource.Id.checklist_animal_row_search_icon).Text = "🔍";
			}
			
			// The primary identifier is shown as given, with no TagRegex test.
			view.FindViewById<TextView>(Resource.Id.checklist_animal_row_primary_id).Text = checklistAnimalModel.PrimaryIdentifier;
			view.FindViewById<TextView>(Resource.Id.checklist_animal_row_secondary_id).Text = checklistAnimalModel.SecondaryIdentifier;
			view.FindViewById(Resource.Id.checklist_animal_row_clickable).Tag = position;
			view.FindViewById(Resource.Id.checklist_animal_row_checkbox).Selected = checklistAnimalModel.Checked;
			// Unchecked rows use Invisible rather than Gone, so the bar still reserves its space
			// and the row height does not change with the checked state.
			view.FindViewById(Resource.Id.checklist_animal_row_editable_bar).Visibility = checklistAnimalModel.Checked ? ViewStates.Visible : ViewStates.Invisible;
			
			return view;
		}

		/// <summary>
		/// Recovers the position that GetView stored. The view must have come from this adapter and
		/// been bound at least once, since unboxing a null Tag throws.
		/// </summary>
		public int GetPositionForView(View view)
        {
            return (int)view.FindViewById(Resource.Id.checklist_animal_row_clickable).Tag;
        }
    }
}
