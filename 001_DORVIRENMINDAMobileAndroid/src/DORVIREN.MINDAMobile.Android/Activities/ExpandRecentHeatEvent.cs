/*
 * Shows the details of one past heat event. The event's guid arrives as the "animaleventguid"
 * intent extra, the view model is initialised with it, and then the date, the animal summary and a
 * list of the event's animals are bound from the view model. The view model must be initialised
 * before any of its properties are read, which is why Initialise calls it first.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentHeatEventActivity : WorkflowStepBaseActivity
    {
        public ExpandRecentHeatEventViewModel ViewModel { get; set; }

        protected override string ScreenTitle => "Details";

        public ExpandRecentHeatEventActivity() : base(Resource.Layout.ExpandRecentHeatEvent)
        {

        }

        protected override void Initialise()
        {
            base.Initialise();
            ForceHideDiscard = true;

            // Guid.Parse throws if the extra is missing or is not a guid, so whatever starts this
            // screen must supply it.
            var eventGuid = Guid.Parse(Intent.GetStringExtra("animaleventguid"));
            ViewModel.Initialise(eventGuid);
            // Invisible, unlike Gone, keeps the button's space in the layout.
            FindViewById<Button>(Resource.Id._add_from_scanner_button).Visibility = ViewStates.Invisible;

            FindViewById(Resource.Id._past_event_heat_decription).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id._past_event_heat_date_text).Text = ViewModel.EventModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id._past_event_heat_animal_text).Text = ViewModel.EventModel.AnimalSummary;
            InitialiseList();
        }

        private void InitialiseList()
        {
            SafeRunOnUiThread(() =>
            {
                // The adapter receives ViewModel.Animals as it stands at this moment, not a
                // delegate.
                FindViewById<ListView>(Resource.Id.main_list).Adapter = new ExpandedEventsListAdapter(this, ViewModel.Animals);

            });
        }
    }
}
