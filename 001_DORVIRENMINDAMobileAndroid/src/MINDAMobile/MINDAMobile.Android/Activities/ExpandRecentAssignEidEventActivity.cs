/*
 * Read-only detail list of the events in one recent assign-EID date group. Next and the discard
 * option are hidden, so the only way out is back.
 */
namespace DORVIREN.MINDAMobile.Android
{
	using DORVIREN.MINDAMobile.Android.Adapters;
	using DORVIREN.MINDAMobile.Core.ViewModels;
	using global::Android.App;
	using global::Android.Content.PM;
	using global::Android.Views;
	using global::Android.Widget;
    using Debug = System.Diagnostics.Debug;

    [Activity(Label = "Recent event details", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class ExpandRecentAssignEidEventActivity : WorkflowStepBaseActivity
	{
		protected override string ScreenTitle => "Details";

		protected override bool ShowAnimalHeader => false;

		public ExpandAssignEidDateGroupViewModel ViewModel { get; set; }

		public ExpandRecentAssignEidEventActivity()
			: base(Resource.Layout.ExpandRecentAssignEidEvent)
        {
        }

		protected override void Initialise()
		{
			// The view model is initialised before its EventModels are handed to the adapter.
			ForceHideDiscard = true;
			ViewModel.Initialise();
            Next.Visibility = ViewStates.Invisible;

            ListView mobRecordsListView = FindViewById<ListView>(Resource.Id.list_all_events);
            // The adapter gets the EventModels value once, at setup.
            ExpandedAssignEidEventBatchListAdapter eventsAdapter = new ExpandedAssignEidEventBatchListAdapter(this, ViewModel.EventModels);
            mobRecordsListView.Adapter = eventsAdapter;
        }
	}
}
