/*
 * Production-type step of the NAIT-only workflow: a list bound to the view model's options lets
 * the user pick one type, which is stored in the view model and then either closes the screen in
 * edit mode or opens the animals step matching the session's event type. The list adapter is
 * created once and refreshed when the list is initialised again.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android;

[Activity(Label = "Production", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
public class NaitOnlyProductionTypeActivity : WorkflowStepBaseActivity
{
    public NaitOnlyProductionTypeViewModel ViewModel { get; set; }

    private NaitOnlyProductionTypeAdapter _productionTypeAdapter;
    private ListView _productionTypesListView;

    protected override string ScreenTitle => ViewModel.Title;

    public NaitOnlyProductionTypeActivity() : base(Resource.Layout.ProductionTypeScreen)
    {
    }

    protected override void Initialise()
    {
        if (ViewModel.ShouldShowReturnHomeDiscard)
        {
            ForceShowDiscard = true;
        }

        // Invisible rather than Gone, so the button keeps its space in the layout while picking an
        // item drives navigation.
        FindViewById<Button>(Resource.Id.btnNext).Visibility = ViewStates.Invisible;
        // The left button is wired directly to the Back handler here.
        FindViewById<Button>(Resource.Id.txtLeftButton).Click += BackButton_Click;
        FindViewById<TextView>(Resource.Id.header_text).Text = ViewModel.Title;
        InitialiseList();
    }

    private void InitialiseList()
    {
        // The options are reloaded before the adapter is built or refreshed.
        ViewModel.Initialise();
        if (_productionTypeAdapter != null)
            SafeRunOnUiThread(() =>
            {
                _productionTypeAdapter.SetData();
            });
        else
            SafeRunOnUiThread(() =>
            {
                _productionTypesListView = FindViewById<ListView>(Resource.Id.lstIssues);

                // The adapter gets a function rather than a list, so it reads
                // ViewModel.OptionsList each time it calls it.
                _productionTypeAdapter = new NaitOnlyProductionTypeAdapter(this, () =>
                {
                    return ViewModel.OptionsList;
                });
                _productionTypesListView.Adapter = _productionTypeAdapter;

                _productionTypesListView.ItemClick += ListView_ItemClick;
            });
    }

    private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // The choice is stored before the adapter marks that row as selected.
        var productionType = _productionTypeAdapter[e.Position];
        SelectProductionType(productionType);
        _productionTypeAdapter.UpdateSelectedItem(e.Position, _productionTypesListView);
    }

    public void SelectProductionType(MindaEnum productionType)
    {
        // A null item is ignored without touching the interaction state.
        if (productionType != null)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            ViewModel.SelectProductionType(productionType);

            // Edits return to the screen that opened this one.
            if (IsEdit || IsEditingHoldingPenEvent)
            {
                Finish();
                return;
            }

            // Register goes to the register-animals step and FeederCalf to the feeder-calf animals
            // step; other types do not navigate.
            switch (Session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    StartActivity(new Intent(this, typeof(NaitOnlyRegisterAnimalsActivity)));
                    break;
                case NaitOnlyType.FeederCalf:
                    StartActivity(new Intent(this, typeof(NaitOnlyFeederCalfAnimalsActivity)));
                    break;
                default:
                    break;
            }
        }
    }
}
