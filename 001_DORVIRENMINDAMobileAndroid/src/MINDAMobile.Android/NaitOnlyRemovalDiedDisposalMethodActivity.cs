/*
 * Lets the user pick a disposal method for a died removal from the list the view model supplies. A
 * tap records the choice on the view model, then either closes this screen when it was opened as
 * an edit or moves on to animal selection. The "BackDisabled" extra is read in OnCreate and
 * applied to the Back button on each resume. The list adapter is built once, and each later resume
 * reloads its data and clears the highlighted row.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
  [Activity(Label = "Disposal", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard, WindowSoftInputMode = SoftInput.AdjustPan)]
  public class NaitOnlyRemovalDiedDisposalMethodActivity : WorkflowStepBaseActivity
  {
    public NaitOnlyDiedDisposalMethodViewModel ViewModel { get; set; }
    protected override string ScreenTitle { get { return ViewModel.Title; } }

    private readonly string TAG = $"{MobileAppConstants.TAG} DiedDisposalMethodActivity";
    DisposalMethodListAdapter _disposalMethodsAdapter;
    private ListView _methodsListView;

    bool _backDisabled;

    public NaitOnlyRemovalDiedDisposalMethodActivity() : base(Resource.Layout.screen_disposal_method) { }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      var disable = Intent.GetBooleanExtra("BackDisabled", false);
      _backDisabled = disable;
    }
    protected override void OnResume()
    {
      base.OnResume();
      // The summary's died-type dialog starts this screen with BackDisabled set, so the user has
      // no Back button here.
      Back.Visibility =  _backDisabled ? ViewStates.Gone : ViewStates.Visible;
      // The adapter is null until InitialiseList has built it, so this refresh runs only on
      // resumes after the list exists.
      if (_disposalMethodsAdapter != null)
      {
        RefreshList();
      }
    }

    protected override void Initialise()
    {
      ViewModel.Initialise();
      FindViewById<Button>(Resource.Id.chooserDate).Visibility = ViewStates.Invisible;
      FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.Title;
      InitialiseList();
    }

    void InitialiseList()
    {
      if (_disposalMethodsAdapter == null)
      {
        SafeRunOnUiThread(() =>
        {
          _methodsListView = FindViewById<ListView>(Resource.Id.disposalMethodListView);
          // The adapter is given a lambda rather than the list itself, so each SetData reads
          // ViewModel.OptionsList again.
          _methodsListView.Adapter = _disposalMethodsAdapter = new DisposalMethodListAdapter(this, () => ViewModel.OptionsList);
          _methodsListView.ItemClick += ListView_ItemClick;
        });
      }
      else
      {
        RefreshList();
      }
    }

    void RefreshList()
    {
      SafeRunOnUiThread(() =>
      {
        // The selection is cleared before reloading, so a screen the user returns to shows no
        // option highlighted.
        _disposalMethodsAdapter.SelectedIndex = null;
        _disposalMethodsAdapter.SetData();
      });
    }

    void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
      var method = _disposalMethodsAdapter[e.Position];
      SelectMethod(method);
      _disposalMethodsAdapter.UpdateSelectedItem(e.Position, _methodsListView);
    }

    public void SelectMethod(MindaEnum method)
    {
      if (method is null)
      {
        return;
      }

      // Only the first tap gets past this gate, because DisableInteraction shuts it; a quick
      // second tap cannot record twice or start a second activity.
      if (!InteractionEnabled)
      {
        return;
      }
      DisableInteraction();

      ViewModel.SelectDisposalMethod(method);

      // The summary's edit paths set the "IsEdit" extra, so finishing here returns to the summary
      // instead of carrying on through the workflow.
      if (IsEdit)
      {
        Finish();
        return;
      }

      StartActivity(new Intent(this, typeof(NaitOnlyRemovalAnimalsActivity)));
    }
  }
}
