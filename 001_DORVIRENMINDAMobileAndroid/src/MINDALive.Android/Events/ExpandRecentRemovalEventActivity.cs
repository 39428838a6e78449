/*
 * Shows a read-only detail view of one recent removal event, identified by a GUID string in the
 * "animaleventguid" intent extra. Initialise parses the id, loads the view model, fills the date,
 * animal summary, removal type and reason labels, and binds the animal list.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Object = Java.Lang.Object;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentRemovalEventActivity : WorkflowStepBaseActivity
    {
        public ExpandRecentRemovalEventViewModel ViewModel { get; set; }

        protected override string ScreenTitle => "Details";

        public ExpandRecentRemovalEventActivity() : base(Resource.Layout.remove_expand)
        { }

        protected override void Initialise()
        {
            ForceHideDiscard = true; 

            base.Initialise();

            // Guid.Parse throws if the extra is missing or is not a valid GUID string.
            var guid = Guid.Parse(Intent.GetStringExtra("animaleventguid"));


            ViewModel.Initialise(guid);

            // The screen only displays data, so there is no Next action.
            FindViewById<Button>(Resource.Id.NextButton).Visibility = ViewStates.Invisible;

            FindViewById(Resource.Id.animal_header).Visibility = ViewStates.Visible;

            FindViewById<TextView>(Resource.Id.event_date).Text = ViewModel.EventModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id.herd_animals).Text = ViewModel.EventModel.AnimalSummary;
            FindViewById<TextView>(Resource.Id.removal_type).Text = ViewModel.EventModel.RemovalType;
            FindViewById<TextView>(Resource.Id.reason).Text = ViewModel.EventModel.Reason;

            InitialiseList();
        }

        private void InitialiseList()
        {
            SafeRunOnUiThread(() =>
            {
                var listView = FindViewById<ListView>(Resource.Id.animals);
                // The adapter is bound once with the view model's animals and is not refreshed on
                // resume.
                listView.Adapter = new ExpandedEventsListAdapter(this, ViewModel.Animals);
            });
        }
    }
}
