/*
 * Lists high SCC animals from the view model. The user can select some of them and start
 * treatment, or open one animal's details. The adapter reads ViewModel.HighSccAnimals through a
 * delegate, so each SetData call picks up the latest list. CommandInvoked routes lookups and
 * selection changes. Bind loads animals on a thread pool thread, telling the view model whether
 * HomeActivity's last flow finished. It then sets which of the list, holding view and error text
 * are visible. Bind is attached to download refreshes from view creation until OnDestroy, not only
 * while resumed.
 */
namespace DORVIREN.MINDAMobile.Android.Fragments;

using System.Linq;
using System.Threading;
using global::Android.Content;
using global::Android.OS;
using global::Android.Views;
using global::Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;

[ScreenDescription("High SCC")]
public class HighSccFragment : BaseSectionFragment
{
    private View view;
    private HomeActivity _activity;
    private ListView _highSccListView;
    private HighSccAdapter _highSccAdapter;
    private Button _treatButton;

    public override MindaSection SectionType => MindaSection.HighScc;
    /// <summary>
    /// Animal lookups from this screen always open the Summary tab.
    /// </summary>
    private Tab _lookupTab => Tab.Summary;

    public HighSccViewModel ViewModel { get; set; }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        this.view = inflater.Inflate(Resource.Layout.HighSCC_Layout, container, false);
        this._activity = this.Activity as HomeActivity;
        Initialise();

        // This is removed in OnDestroy rather than OnPause, so a refresh also rebinds while the
        // fragment is paused.
        MindaApplication.DownloadService.RefreshSuccess += Bind;
        return this.view;
    }

    void Initialise()
    {
        _highSccListView = view.FindViewById<ListView>(Resource.Id.highSccEventsListView);
        // The adapter gets a delegate rather than a list, so calling SetData with no arguments
        // re-reads the current animals.
        _highSccListView.Adapter = _highSccAdapter = new(_activity, () => ViewModel.HighSccAnimals);
        _highSccAdapter.CommandInvoked += (sender, e) =>
                                               {
                                                   // Commands are told apart by comparing them with the
                                                   // adapter's own command instances.
                                                   if (e.Command == _highSccAdapter.LookupCommand)
                                                       LookupAnimal(e.Item.AnimalKey);
                                                   else if (e.Command == _highSccAdapter.AnimalSelectedCommand)
                                                       UpdateTreatButton();
                                               };

        _treatButton = view.FindViewById<Button>(Resource.Id.TreatHighScc);
        _treatButton.Click += (sender, e) =>
                                 {
                                     if (Transitioning)
                                         return;

                                     Transitioning = true;
                                     TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HighScc, "Treat High SCC animals",
                                                                                           $"{ViewModel.AnimalsSelected} of {ViewModel.HighSccAnimals.Count} animals");
                                     ViewModel.StartTreatment();
                                     var nextIntent = new Intent(_activity, typeof(HealthChooseAnimalActivity));
                                     _activity.StartActivity(nextIntent);
                                 };

    }

    #region Model binding

    public override void OnResume()
    {
        base.OnResume();

        Bind();
    }

    public override void OnDestroy()
    {
        MindaApplication.DownloadService.RefreshSuccess -= Bind;

        base.OnDestroy();
    }

    public override void Bind()
    {
        if (!ViewModel.HasLoadedAnimals)
        {
            _activity.SafeRunOnUiThread(() =>
                                            {
                                                view.FindViewById(Resource.Id.DownloadingContent).Visibility = ViewStates.Visible;
                                                view.FindViewById(Resource.Id.highSccContainer).Visibility = ViewStates.Gone;
                                                view.FindViewById(Resource.Id.holdingview).Visibility = ViewStates.Gone;
                                            });
        }

        ThreadPool.QueueUserWorkItem(w =>
                                         {
                                             // True only when the last flow ended as Completed or
                                             // Deleted; any other resolution passes false.
                                             var lastFlowCompleted = _activity.LastFlowResolution == HomeActivity.ResolutionType.Completed ||
                                                                       _activity.LastFlowResolution == HomeActivity.ResolutionType.Deleted;
                                             ViewModel.LoadAnimals(lastFlowCompleted);
                                             _activity.SafeRunOnUiThread(() =>
                                                                             {
                                                                                 _highSccAdapter.SetData();
                                                                                 view.FindViewById(Resource.Id.DownloadingContent).Visibility =
                                                                                     ViewStates.Gone;
                                                                                 // The list container is shown only when at least one
                                                                                 // animal loaded.
                                                                                 view.FindViewById(Resource.Id.highSccContainer).Visibility =
                                                                                     ViewModel.HasAnyAnimals
                                                                                         ? ViewStates.Visible
                                                                                         : ViewStates.Gone;
                                                                                 // The holding view shows only when there are no
                                                                                 // animals and no sync is required. So with no
                                                                                 // animals and a required sync, the error text is the
                                                                                 // only visible content.
                                                                                 view.FindViewById(Resource.Id.holdingview).Visibility =
                                                                                     ViewModel.HasAnyAnimals || ViewModel.SyncRequired
                                                                                         ? ViewStates.Gone
                                                                                         : ViewStates.Visible;
                                                                                 view.FindViewById(Resource.Id.highSccErrorTextView).Visibility =
                                                                                     ViewModel.SyncRequired ? ViewStates.Visible : ViewStates.Gone;
                                                                                 // Header, test date, count and range are filled only
                                                                                 // when there are animals; otherwise they keep their
                                                                                 // earlier values.
                                                                                 if (ViewModel.HasAnyAnimals)
                                                                                 {
                                                                                     view.FindViewById<TextView>(Resource.Id.headerTextView).Text =
                                                                                         ViewModel.Header;
                                                                                     view.FindViewById<TextView>(Resource.Id.herdTestDateTextView).Text =
                                                                                         ViewModel.HerdTestDateDisplay;
                                                                                     view.FindViewById<TextView>(Resource.Id.animalcount).Text =
                                                                                         ViewModel.HighSccAnimals.Count.ToString();
                                                                                     view.FindViewById<TextView>(Resource.Id.sccrange).Text =
                                                                                         ViewModel.SccRangeDisplay;
                                                                                 }
                                                                                 // The button is refreshed after every load, because
                                                                                 // loading can change the animal list and the
                                                                                 // selection.
                                                                                 UpdateTreatButton();
                                                                             });
                                         });
    }

    #endregion

    #region Methods

    void LookupAnimal(int animalKey)
    {
        if (Transitioning)
            return;

        Transitioning = true;
        Intent viewAnimal = new Intent(_activity, typeof(ViewAnimalActivity));
        // The animal key is passed as a string extra, while the tab is passed as an int.
        viewAnimal.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
        viewAnimal.PutExtra(MobileAppConstants.TAB_INDEX, (int)_lookupTab);
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HighScc, "Lookup High SCC animal");
        StartActivity(viewAnimal);
    }

    void UpdateTreatButton()
    {
        // The button is enabled only when at least one animal is selected: a count of 0 disables
        // it, and 1 or more enables it.
        _treatButton.Enabled = ViewModel.AnimalsSelected > 0;
        _treatButton.Text = ViewModel.TreatButtonText;
    }

    #endregion
}
