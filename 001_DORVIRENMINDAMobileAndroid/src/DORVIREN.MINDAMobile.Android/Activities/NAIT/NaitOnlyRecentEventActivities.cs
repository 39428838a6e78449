/*
 * Provides two read-only detail screens for recent NAIT-only events, one for registrations and one
 * for feeder calves. Each initialises its view model in Initialise, then binds the event models to
 * an ExpandedNaitOnlyEventBatchListAdapter and fills the summary text views from view model
 * properties. Both hide Next and force the discard option off, since nothing here is edited or
 * saved.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentNaitOnlyRegisterEventActivity : WorkflowStepBaseActivity
    {
        public RecentRegisterEventDetailsViewModel ViewModel { get; set; }

        protected override string ScreenTitle => @"Details";
        protected override bool ShowAnimalHeader => false;

        public ExpandRecentNaitOnlyRegisterEventActivity() : base(Resource.Layout.ExpandRecentNaitOnlyRegisterEventActivityLayout)
        {
        }
        
        /// <summary>
        /// ViewModel.Initialise must run before EventModels and the summary properties are read
        /// below.
        /// </summary>
        protected override void Initialise()
        {
            ForceHideDiscard = true;
            ViewModel.Initialise();
            Next.Visibility = ViewStates.Invisible;

            var listView = FindViewById<ListView>(Resource.Id.eventDetailsListView);
            // Each event model in the batch becomes one row of the details list.
            listView.Adapter = new ExpandedNaitOnlyEventBatchListAdapter(this, ViewModel.EventModels);
            FindViewById<TextView>(Resource.Id.dateTextView).Text = ViewModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id.animalTextView).Text = ViewModel.AnimalSummary;
            FindViewById<TextView>(Resource.Id.productionTextView).Text = ViewModel.ProductionSummary;
            FindViewById<TextView>(Resource.Id.locationTextView).Text = ViewModel.LocationSummary;
            FindViewById<TextView>(Resource.Id.birthDateTextView).Text = ViewModel.BirthDateSummary;
            FindViewById<TextView>(Resource.Id.headerTextView).Text = ViewModel.RecentRegisterListTitle;
        }
    }

    /// <summary>
    /// This extends the register details screen with destination and sale date rows, using its own
    /// layout.
    /// </summary>
    [Activity(Label = "Recent event details",
	    ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentNaitOnlyFeederCalfEventActivity : WorkflowStepBaseActivity
    {
        public RecentFeederCalfEventDetailsViewModel ViewModel { get; set; }

        protected override string ScreenTitle => @"Details";
        protected override bool ShowAnimalHeader => false;

        public ExpandRecentNaitOnlyFeederCalfEventActivity() : base(Resource.Layout.ExpandRecentNaitOnlyFeederCalfEventActivityLayout)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;
            ViewModel.Initialise();
            Next.Visibility = ViewStates.Invisible;

            var listView = FindViewById<ListView>(Resource.Id.eventDetailsListView);
            listView.Adapter = new ExpandedNaitOnlyEventBatchListAdapter(this, ViewModel.EventModels);
            // The date field in this layout uses the eventDateTextView id rather than the
            // dateTextView id used by the register screen.
            FindViewById<TextView>(Resource.Id.eventDateTextView).Text = ViewModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id.animalTextView).Text = ViewModel.AnimalSummary;
            FindViewById<TextView>(Resource.Id.productionTextView).Text = ViewModel.ProductionSummary;
            FindViewById<TextView>(Resource.Id.locationTextView).Text = ViewModel.LocationSummary;
            FindViewById<TextView>(Resource.Id.birthDateTextView).Text = ViewModel.BirthDateSummary;
            // Destination and sale date appear only for feeder calf events.
            FindViewById<TextView>(Resource.Id.destinationTextView).Text = ViewModel.DestinationSummary;
            FindViewById<TextView>(Resource.Id.saleDateTextView).Text = ViewModel.SaleDateSummary;
            FindViewById<TextView>(Resource.Id.headerTextView).Text = ViewModel.RecentRegisterListTitle;
        }
    }
}
