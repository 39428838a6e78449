/*
 * Shows the read-only details of one recorded NAIT movement. The event is looked up by a Guid that
 * arrives as the string extra "animaleventguid". Guid.Parse throws when that extra is missing or
 * not a Guid. The moved animals are listed through ExpandedEventsListAdapter.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>A recorded NAIT movement: its date, animals and destination.</summary>
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentNaitMovementEventActivity : WorkflowStepBaseActivity
    {
        public ExpandRecentNaitMovementEventViewModel ViewModel { get; set; }

        protected override string ScreenTitle => "Details";

        public ExpandRecentNaitMovementEventActivity() : base(Resource.Layout.ExpandRecentNaitMovementEvent)
        {
        }

        protected override void Initialise()
        {
            // Set before base.Initialise runs, so the screen is set up without a Discard option.
            ForceHideDiscard = true;

            base.Initialise();

            ViewModel.Initialise(Guid.Parse(Intent.GetStringExtra("animaleventguid")));

            // Invisible rather than Gone, so Next keeps its space in the layout but cannot be seen
            // or tapped.
            Next.Visibility = ViewStates.Invisible;
            FindViewById<TextView>(Resource.Id.event_date).Text = ViewModel.EventModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id.herd_animals).Text = ViewModel.EventModel.AnimalSummary;
            FindViewById<TextView>(Resource.Id.nait_destination).Text = ViewModel.EventModel.DestinationDisplay;
            FindViewById<ListView>(Resource.Id.animals).Adapter = new ExpandedEventsListAdapter(this, ViewModel.Animals);
        }
    }
}
