/*
 * Lets the user choose a movement type from a list of MovementType values and stores the choice
 * with ViewModel.SelectType. Tapping a row both selects and advances: in edit mode the screen
 * finishes back to its caller, otherwise it opens NaitCurrentLocationActivity. The Next button is
 * hidden because the list tap replaces it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Type", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class NaitMovementTypeActivity : WorkflowStepBaseActivity
	{
        protected override string ScreenTitle {get {return ViewModel.Title;}}

        public NaitMovementTypeActivity() : base(Resource.Layout.NAITMovementTypeActivity)
        {
        }
        
        public NaitMovementTypeViewModel ViewModel{ get; set; }

        protected override void Initialise ()
		{
			FindViewById<Button>(Resource.Id.NextButton).Visibility = ViewStates.Invisible;
			FindViewById<Button>(Resource.Id.BackButton).Click += BackButton_Click;
			FindViewById<TextView>(Resource.Id.TopTextView).Text = ViewModel.Title;
		    ForceShowDiscard = true;
            InitialiseList();
        }

		void InitialiseList()
		{
            var items = ViewModel.OptionsList;

			var listView = FindViewById<ListView>(Resource.Id.ListView);
			// EnumListAdapter renders the view model's MovementType options one per row using the
			// single-item layout.
			var adapter = new EnumListAdapter<MovementType>(this, items, Resource.Layout.SingleListItem);
			listView.Adapter = adapter;
			listView.ItemClick += ListView_ItemClick;
		}

		void ListView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// Taps that arrive after a selection has started are ignored, so one type is recorded
			// and only one next screen opens.
			if (!InteractionEnabled) return;
			DisableInteraction();
			var listView = sender as ListView;
			var adapter = listView.Adapter as EnumListAdapter<MovementType>;
			// The row is marked as selected before the choice is read back from the adapter at the
			// same position.
			adapter.UpdateSelectedItem(e.Position, listView);

			var selectedItem = adapter[e.Position];

			ViewModel.SelectType(selectedItem);

			// In edit mode, finishing returns to whichever screen launched this one, such as the
			// summary, instead of continuing the flow.
			if (IsEdit)
			{
				Finish();
			}
			else
			{
				var naitOnlyLocationActivityIntent = new Intent(this, typeof(NaitCurrentLocationActivity));
				StartActivity(naitOnlyLocationActivityIntent);
			}
		}
    }
}
