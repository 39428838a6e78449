/*
 * Lists the animals of a recent health event. The view model is initialised without arguments. The
 * list adapter is then given a delegate that returns ViewModel.Cows, so it reads the collection
 * each time it asks for it rather than keeping the value from this moment.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event animals", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HealthViewAnimalListActivity : WorkflowStepBaseActivity
    {
        public RecentHealthEventDetailViewModel ViewModel { get; set; }

        protected override string ScreenTitle => "Animals";

        public HealthViewAnimalListActivity() : base(Resource.Layout.ListOnly)
        {

        }

        protected override void Initialise()
        {
            base.Initialise();

            ForceHideDiscard = true;

            ViewModel.Initialise();

            // Invisible hides the scanner button but keeps its space in the layout.
            FindViewById<Button>(Resource.Id._add_from_scanner_button).Visibility = ViewStates.Invisible;

            InitialiseList();
        }

        private void InitialiseList()
        {
            SafeRunOnUiThread(() =>
            {
                FindViewById<ListView>(Resource.Id.main_list).Adapter = new Adapters.ExpandedHealthEventsListAdapter(this, () => ViewModel.Cows);

            });
        }
    }
}
