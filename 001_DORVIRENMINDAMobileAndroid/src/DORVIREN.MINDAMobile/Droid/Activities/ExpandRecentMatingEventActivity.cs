/*
 * Shows the details of one recent mating event, read-only, identified by a GUID string passed in
 * the intent. Initialise loads the view model from that GUID, fills the date, cow, bull, type,
 * detail and product fields, and binds the event's cows to a list. Next is hidden and Back is
 * shown.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentMatingEventActivity : WorkflowStepBaseActivity
    {
        public RecentMatingEventBatchViewModel ViewModel { get; set; }

        protected override string ScreenTitle => "Details";

        public ExpandRecentMatingEventActivity() : base(Resource.Layout.activity_expand_mating_event)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;

            // A missing extra, or a string that is not a GUID, makes Guid.Parse throw, so whatever
            // starts this screen must supply "animaleventguid".
            var animalEventGuid = Guid.Parse(Intent.GetStringExtra("animaleventguid"));

            ViewModel.Initialise(animalEventGuid);

            // Invisible keeps Next's space in the layout, unlike Gone, which the product row uses.
            Next.Visibility = global::Android.Views.ViewStates.Invisible;
            FindViewById(Resource.Id.BackButton).Visibility = global::Android.Views.ViewStates.Visible;

            FindViewById<TextView>(Resource.Id.batch_date).Text = ViewModel.EventDateDisplay;
            FindViewById<TextView>(Resource.Id.batch_cow).Text = ViewModel.CowSummary;
            FindViewById<TextView>(Resource.Id.batch_bull).Text = ViewModel.BullDisplay;
            FindViewById<TextView>(Resource.Id.batch_type).Text = ViewModel.EventTypeDisplay;
            FindViewById<TextView>(Resource.Id.batch_detail).Text = ViewModel.Detail;
            // The product row is hidden when HasExtraDetail is false, but its text is still
            // assigned.
            FindViewById(Resource.Id.batch_ai_product).Visibility = ViewModel.HasExtraDetail ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.batch_ai_product).Text = ViewModel.ProductDisplay;

            InitialiseList();
        }

        void InitialiseList()
        {
            SafeRunOnUiThread(() =>
            {
                // Each call creates a new adapter over ViewModel.Cows on the UI thread.
                FindViewById<ListView>(Resource.Id.lvAnimalsExpand).Adapter = new ExpandedEventsListAdapter(this, ViewModel.Cows);
            });
        }
        protected override void SetInputState()
        {
            // This activity doesn't deal with adding a cow via scan or lookup
        }
    }
}
