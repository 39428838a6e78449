/*
 * Shows a read-only details screen for a recent removal event. Initialise prepares the view model
 * first, then binds its event models to a list adapter and copies its summary strings into the
 * layout's text views. The next button is hidden, so the screen offers no way forward.
 */
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Runtime;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class ExpandRecentNaitOnlyRemovalEventActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Must be assigned before Initialise runs, because Initialise dereferences it straight
        /// away and nothing in this class assigns it.
        /// </summary>
        public RecentRemovalEventDetailsViewModel ViewModel { get; set; }
        protected override string ScreenTitle => "Details";
        protected override bool ShowAnimalHeader => false;

        /// <summary>
        /// The layout passed to the base constructor must contain every view id that Initialise
        /// looks up with FindViewById.
        /// </summary>
        public ExpandRecentNaitOnlyRemovalEventActivity() : base(Resource.Layout.activity_edit_recent_removal_event)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;
            // Runs before any display property is read below, so the adapter and text views get
            // the initialised values.
            ViewModel.Initialise();

            // Hide the next button as editing is not available
            Next.Visibility = ViewStates.Invisible;

            var expandedList = FindViewById<ListView>(Resource.Id.expandedEventList);

            // The adapter receives the EventModels collection as it stands at this point.
            expandedList.Adapter = new ExpandedNaitOnlyEventBatchListAdapter(this, ViewModel.EventModels);

            FindViewById<TextView>(Resource.Id.eventDateText).Text = ViewModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id.picklistDetails).Text = ViewModel.AnimalSummary;
            FindViewById<TextView>(Resource.Id.locationDetails).Text = ViewModel.LocationSummary;

            FindViewById<TextView>(Resource.Id.expandedListTitle).Text = ViewModel.RecentRegisterListTitle;
            FindViewById<TextView>(Resource.Id.diseaseSummary).Text = ViewModel.RemovalTypeSummary;
            FindViewById<TextView>(Resource.Id.herdSireDamPosition).Text = ViewModel.ThirdRowSummary;
        }
    }
}
