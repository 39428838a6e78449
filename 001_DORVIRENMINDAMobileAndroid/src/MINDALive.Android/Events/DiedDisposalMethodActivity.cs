/*
 * Lets the user pick a disposal method from a list for a died removal event. The list adapter is
 * created once, on the first Initialise, and reads ViewModel.OptionsList through a delegate. Later
 * resumes clear the highlighted row and reload the data. Tapping a row hands the method to the
 * view model, then either finishes (when editing) or opens the removal event summary. A
 * "BackDisabled" intent extra hides the Back button.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Disposal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class DiedDisposalMethodActivity : WorkflowStepBaseActivity
	{
        private readonly string TAG = $"{MobileAppConstants.TAG} DiedDisposalMethodActivity";

        private DisposalMethodListAdapter _disposalMethodsAdapter;
        private ListView _methodsListView;

        public DiedDisposalMethodViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// Read once from the intent in OnCreate and applied on every resume.
        /// </summary>
        private bool _backDisabled;

        public DiedDisposalMethodActivity() : base(Resource.Layout.remove_disposal)
        { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _backDisabled = Intent.GetBooleanExtra("BackDisabled", false);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Back.Visibility = _backDisabled ? ViewStates.Gone : ViewStates.Visible;

            // refresh disposal methods list, will be null if the page wasn't initialised properly
            if (_disposalMethodsAdapter != null)
            {
                RefreshList();
            }
        }

        protected override void Initialise()
        {
            ViewModel.Initialise();
            // Made invisible rather than gone, which keeps its space in the layout. Choosing a row
            // is what moves the flow on.
            FindViewById<Button>(Resource.Id.NextButton).Visibility = ViewStates.Invisible;
            FindViewById<TextView>(Resource.Id.heading).Text = ViewModel.Title;

            InitialiseList();
        }

        private void InitialiseList()
        {
            // only the first time the page view loads
            if (_disposalMethodsAdapter == null)
            {
                // The adapter field is assigned inside this posted action, so it stays null until
                // the action runs; OnResume and RefreshList depend on that null check.
                SafeRunOnUiThread(() =>
                {
                    _methodsListView = FindViewById<ListView>(Resource.Id.MethodsListView);
                    // Passing a delegate rather than the list lets SetData pick up whatever
                    // OptionsList holds at refresh time.
                    _methodsListView.Adapter = _disposalMethodsAdapter = new DisposalMethodListAdapter(this, () => ViewModel.OptionsList);
                    _methodsListView.ItemClick += ListView_ItemClick;
                });
            }
            // just repopulating the list
            else
            {
                RefreshList();
            }
        }

        private void RefreshList()
        {
            SafeRunOnUiThread(() =>
            {
                // Clears the previously highlighted row before repopulating, so a returning user
                // sees no stale selection.
                _disposalMethodsAdapter.SelectedIndex = null;
                _disposalMethodsAdapter.SetData();
            });
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var adaptor = _disposalMethodsAdapter;

            var method = adaptor[e.Position];
            SelectMethod(method);

            // Runs after SelectMethod, which may already have finished this activity or started
            // the summary.
            _disposalMethodsAdapter.UpdateSelectedItem(e.Position, _methodsListView);
        }

        public void SelectMethod(MindaEnum method)
        {
            // Null entries are ignored. The interaction guard then stops a second tap from
            // selecting again while the first is being handled.
            if (method != null)
            {
                if (!InteractionEnabled) { return; }
                DisableInteraction();
                ViewModel.SelectDisposalMethod(method);

                if (IsEdit)
                {
                    Finish();
                }
                else
                {
                    StartActivity(new Intent(this, typeof(RemovalEventSummaryActivity)));
                }
            }
		}
	}
}
