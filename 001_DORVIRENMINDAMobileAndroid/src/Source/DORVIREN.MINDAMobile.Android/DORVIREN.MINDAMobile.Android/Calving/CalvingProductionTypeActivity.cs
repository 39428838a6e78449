/*
 * Calving step that lists production type options from the view model and records the one the user
 * taps. The list adapter is created and wired on the first initialisation and only refreshed after
 * that. A selection is passed to the view model and then navigation moves to the next screen.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Production", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    [NavigationScreen(EventScreen.CalvingProductionType)]
    public class CalvingProductionTypeActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Log tag made from the shared app tag followed by this class name.
        /// </summary>
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, nameof(CalvingProductionTypeActivity));

        private Adapters.CalvingProductionTypeAdapter _productionTypeAdapter;
        private ListView _productionTypesListView;
        public CalvingProductionTypeViewModel ViewModel { get; set; }

        protected override string ScreenTitle
        {
            get { return ViewModel.Title; }
        }

        public CalvingProductionTypeActivity() : base(Resource.Layout.calvingProductionType)
        {
        }

        protected override void Initialise()
        {

            ForceShowDiscard = true;

            // Runs before the title and list are set up, because both read from the view model.
            ViewModel.Initialise();

            FindViewById<Button>(Resource.Id.done).Visibility = ViewStates.Invisible;

            FindViewById<TextView>(Resource.Id.screen_title).Text = ViewModel.Title;

            InitialiseList();
        }

        private void InitialiseList()
        {
            // The first call creates the adapter and attaches the click handler once; later calls
            // only reload its data. The adapter takes a function, so it reads
            // ViewModel.OptionsList each time it is asked.
            if (_productionTypeAdapter == null)
            {
                SafeRunOnUiThread(() =>
                {
                    _productionTypesListView = FindViewById<ListView>(Resource.Id.calving_production_type_list);
                    _productionTypesListView.Adapter = _productionTypeAdapter = new Adapters.CalvingProductionTypeAdapter(this, () => ViewModel.OptionsList);
                    _productionTypesListView.ItemClick += ListView_ItemClick;
                });
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    _productionTypeAdapter.SetData();
                });
            }
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Selection runs first; the highlight is updated afterwards even if
            // SelectProductionType returned early.
            var productionType = _productionTypeAdapter[e.Position];
            SelectProductionType(productionType);
            _productionTypeAdapter.UpdateSelectedItem(e.Position, _productionTypesListView);
        }

        public void SelectProductionType(MindaEnum productionType)
        {
            // A null item is ignored, and taps made while interaction is off are dropped. After
            // that, further taps stay blocked while navigation takes place.
            if (productionType == null)
                return;

            if (!InteractionEnabled) return;
            DisableInteraction();

            ViewModel.SelectProductionType(productionType);

            NavigateToScreen(GetNextScreen(true));
        }
    }
}
