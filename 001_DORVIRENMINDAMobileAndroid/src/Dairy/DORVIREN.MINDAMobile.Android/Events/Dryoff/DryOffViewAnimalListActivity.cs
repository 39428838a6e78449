/*
 * Shows the animals of a recent dry-off event as a read-only list. Initialise hides the discard
 * option and the record-more button, prepares the view model and then binds the list, so the view
 * model must be set before Initialise runs.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event animals", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]            
    public class DryOffViewAnimalListActivity : WorkflowStepBaseActivity
    {
        public RecentDryOffEventDetailViewModel ViewModel { get; set; }

        protected override string ScreenTitle { get { return "Animals"; } }


        public DryOffViewAnimalListActivity() : base(Resource.Layout.RecentEventDetailAnimalList)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;
            base.Initialise();

            ViewModel.Initialise();

            var recordMoreButton = FindViewById<Button>(Resource.Id.RecordMoreButton);
            // Invisible rather than Gone, so the button still takes up its space in the layout.
            recordMoreButton.Visibility = ViewStates.Invisible;

            InitialiseList();
        }

        private void InitialiseList()
        {
            // Binding the adapter changes views, so it is posted to the UI thread.
            SafeRunOnUiThread(() =>
            {
                var listView = FindViewById<ListView>(Resource.Id.EventsListView);
                // The adapter is given a delegate, not the list, so it reads ViewModel.Cows when
                // it needs rows.
                listView.Adapter = new ExpandedDryOffEventsListAdapter(this, () => ViewModel.Cows);
            });
        }
    }
}
