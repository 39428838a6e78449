/*
 * Shows a searchable list of groups for the current event or checklist workflow, and passes a
 * chosen group on to an animal-selection screen. OnCreate picks a view model from the session
 * before base setup runs. Initialise wires the search box and the view model's ItemsChanged event
 * to the list. OnResume clears the search and loads groups on a thread-pool thread, so updates are
 * marshalled back through SafeRunOnUiThread. While a checklist is open, download-service events
 * raise blocking dialogs between OnResume and OnPause, and a successful result from the animals
 * screen finishes this one too.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(
        Label = "Select group",
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.Orientation
    )]
    public class EventSelectGroupActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Request code given to StartActivityForResult when opening the animals screen;
        /// OnActivityResult matches it to decide whether to close.
        /// </summary>
        public const int EventSelectGroupAnimalsRequestCode = 1;
        /// <summary>
        /// Key of the boolean extra read from the animals screen's result; only a true value closes
        /// this screen.
        /// </summary>
        public const string EventSelectGroupAnimalsSuccessExtra =  "SelectAnimalsSuccess";

        /// <summary>
        /// Resolved from the container by the field initialiser, so it is available before OnCreate
        /// runs.
        /// </summary>
        protected readonly ApplicationSession _session = IoC.Get<ApplicationSession>();
        /// <summary>
        /// Created on the first list update, then reused and given new data on later updates.
        /// </summary>
        private GroupsListAdapter _groupsAdapter = null;
        /// <summary>
        /// The single dialog this screen tracks; CloseDialog dismisses it before a download dialog
        /// replaces it.
        /// </summary>
        protected AlertDialog CurrentDialog;

        protected override string ScreenTitle => "Select group";
        protected override bool ShowAnimalHeader => false;

        /// <summary>
        /// Looked up with FindViewById on every access rather than cached.
        /// </summary>
        protected RecyclerView GroupsList => FindViewById<RecyclerView>(Resource.Id.GroupsList);
        protected TextView SearchBox => FindViewById<TextView>(Resource.Id.SearchBox);

        protected SelectGroupViewModel ViewModel { get; set; }
        /// <summary>
        /// Not assigned in this class, yet the download handlers read it, so it must be set before
        /// those handlers can fire.
        /// </summary>
        public ChecklistSyncResponseViewModel SyncResponseViewModel { get; set; }

        public EventSelectGroupActivity() : base(Resource.Layout.EventSelectGroupActivity) { }

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            LoadViewModel();
            // Call to base must be after we set up ViewModel
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// An open checklist takes priority, so the checklist view model is used whatever
        /// CurrentEventType holds. For an event type not listed, an error is logged and no view
        /// model is assigned.
        /// </summary>
        protected virtual void LoadViewModel()
        {
            if (_session.CurrentChecklist.IsNotNull())
            {
                ViewModel = IoC.Get<ChecklistSelectGroupViewModel>();
                return;
            }

            switch (_session.CurrentEventType)
            {
                case EventType.HealthRecord:
                    ViewModel = IoC.Get<HealthSelectGroupViewModel>();
                    break;
                case EventType.DryOff:
                    ViewModel = IoC.Get<DryOffSelectGroupViewModel>();
                    break;
                // Mating, removal, calving and movement events all share the multiple-selection
                // view model.
                case EventType.DIYMating:
                case EventType.NaturalMating:
                case EventType.Removal:
                case EventType.Calving:
                case EventType.NaitMovement:
                    ViewModel = IoC.Get<MultipleSelectGroupViewModel>();
                    break;
                default:
                    LogHelper.Error(nameof(EventSelectGroupActivity), $"Unexpected event type in {nameof(OnCreate)}");
                    break;
            }
        }

        protected override void Initialise()
        {
            // Tapping a group is what advances this screen, so the workflow's Done and Next
            // buttons are hidden.
            Done.Visibility = ViewStates.Gone;
            Next.Visibility = ViewStates.Gone;
            SearchBox.TextChanged += Search_TextChanged;
            // Nesting two small tags shrinks the hint text twice.
            SearchBox.HintFormatted = Html.FromHtml($"<small><small> Search groups </small></small>");
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
            
            GroupsList.SetLayoutManager(new LinearLayoutManager(this));
            // The listener hides the soft keyboard when the list is scrolled.
            GroupsList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(this));
        }

        /// <summary>
        /// Each change stores the whole text as the search term and refilters; the view model then
        /// raises ItemsChanged, which leads to UpdateList.
        /// </summary>
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.Search = e.Text.ToString();
            ViewModel.Filter();
        }

        private void ViewModel_ItemsChanged()
        {
            UpdateList();
        }

        /// <summary>
        /// Only the animals screen's result is acted on. A cancelled result, missing data, or a
        /// false extra leaves this screen open so that another group can be picked.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                case EventSelectGroupAnimalsRequestCode:
                    if (resultCode == Result.Ok && data is not null)
                    {
                        var animalsFound = data.GetBooleanExtra(EventSelectGroupAnimalsSuccessExtra, false);
                        if (animalsFound)
                        {
                            Finish();
                        }
                    }
                    break;
                default:
                    LogHelper.Error(nameof(EventSelectGroupActivity), $"Unknown request code: {requestCode}");
                    break;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Setting Text raises TextChanged, so the filter is reset to an empty search each time
            // the screen returns.
            SearchBox.Text = string.Empty;
            // Download handlers are attached only while a checklist is open, and OnPause removes
            // them again so that no dialogs are raised while the screen is paused.
            if (_session.CurrentChecklist.IsNotNull())
            {
                MindaApplication.DownloadService.EditedChecklistDownloaded += UpdateChecklistFromDownload;
                MindaApplication.DownloadService.EditedChecklistDeletedFromDownload += EditedChecklistDeletedFromDownload;
                MindaApplication.DownloadService.EditedChecklistCompletedFromDownload += EditedChecklistCompletedFromDownload;
            }
            // Groups load off the UI thread; the results reach the list through ItemsChanged and
            // UpdateList.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadGroups();
            });
        }

        protected override void OnPause()
        {
            // HideKeyboard is given the focused view, so it is skipped when nothing has focus.
            if (CurrentFocus != null)
                HideKeyboard(CurrentFocus);

            // Removed unconditionally; removing a delegate that was never added has no effect in
            // C#, which covers resumes without a checklist.
            MindaApplication.DownloadService.EditedChecklistDownloaded -= UpdateChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload -= EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload -= EditedChecklistCompletedFromDownload;

            base.OnPause();
        }

        #endregion

        // for updating after download
        private void UpdateChecklistFromDownload()
        {
            // Download events are handled on the UI thread, and any tracked dialog is closed first
            // so that only one dialog stays referenced.
            SafeRunOnUiThread(() => {
                CloseDialog();
                CurrentDialog = DialogContentHelper.Build(
                    SyncResponseViewModel.ChecklistUpdatedDialog, 
                    this);
                CurrentDialog.Show();
            });
        }

        // for updating after download
        private void EditedChecklistDeletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard();
                // The dialog cannot be cancelled, so the user must choose: confirming deletes the
                // current checklist and clears back to home, while declining undeletes it and
                // stays here.
                CurrentDialog = DialogContentHelper.Build(
                    SyncResponseViewModel.ChecklistDeletedDialog,
                    this,
                    (s, e) =>
                    {
                        SyncResponseViewModel.DeleteChecklist(Session.CurrentChecklist.Id);
                        ClearToHome();
                    },
                    (s, e) => SyncResponseViewModel.UndeleteChecklist(),
                    null);
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });
        }

        private void EditedChecklistCompletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard();
                // Confirming marks the checklist completed from sync with true and returns home;
                // declining passes false and stays on this screen.
                CurrentDialog = DialogContentHelper.Build(
                    SyncResponseViewModel.ChecklistCompletedDialog,
                    this,
                    (s, e) =>
                    {
                        SyncResponseViewModel.MarkCompletedChecklistFromSync(true);
                        ClearToHome();
                    },
                    (s, e) => SyncResponseViewModel.MarkCompletedChecklistFromSync(false),
                    null);
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });
        }

        /// <summary>
        /// The InteractionEnabled guard stops repeated taps from opening several dialogs or
        /// screens. Checks run in order and the first match wins, and each dialog re-enables
        /// interaction through its last callback. Both male checks apply only when
        /// ShouldExcludeMaleAnimals is set. Example: a group with animals, all of them already
        /// added, shows the all-added dialog and never reaches SelectGroup.
        /// </summary>
        protected virtual void Groups_ItemClicked(GroupModel selectedGroup)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            if (!ViewModel.GroupHasAnimals(selectedGroup))
            {
                CurrentDialog = DialogContentHelper.Build(
                    ViewModel.GroupHasNoAnimalsDialog(selectedGroup),
                    this,
                    null,
                    null,
                    () => EnableInteraction());
                CurrentDialog.Show();
            }
            else if (ViewModel.ShouldExcludeMaleAnimals && ViewModel.GroupHasOnlyMaleAnimals(selectedGroup))
            {
                CurrentDialog = DialogContentHelper.Build(
                    ViewModel.GroupAnimalsOnlyAddingMalesToFemaleOnlyEventDialog(selectedGroup),
                    this,
                    null,
                    null,
                    () => EnableInteraction());
                CurrentDialog.Show();
            }
            else if (ViewModel.GroupAnimalsAllAlreadyAdded(selectedGroup))
            {
                CurrentDialog = DialogContentHelper.Build(
                    ViewModel.GroupAnimalsAllAlreadyAddedDialog(selectedGroup),
                    this,
                    null,
                    null,
                    () => EnableInteraction());
                CurrentDialog.Show();
            }
            else if (ViewModel.ShouldExcludeMaleAnimals && ViewModel.GroupAnimalsAllFemalesAlreadyAdded(selectedGroup))
            {
                CurrentDialog = DialogContentHelper.Build(
                    ViewModel.GroupAnimalsAllFemalesAlreadyAddedDialog(selectedGroup),
                    this,
                    null,
                    null,
                    () => EnableInteraction());
                CurrentDialog.Show();
            }
            else
            {
                // The group is stored on the view model before the animals screen starts, and that
                // screen's result then comes back under EventSelectGroupAnimalsRequestCode.
                ViewModel.SelectGroup(selectedGroup);
                StartActivityForResult(
                    typeof(EventSelectGroupAnimalsActivity),
                    EventSelectGroupAnimalsRequestCode);
            }
        }

        /// <summary>
        /// Posted to the UI thread because ItemsChanged can fire from the thread-pool load started
        /// in OnResume.
        /// </summary>
        private void UpdateList()
        {
            SafeRunOnUiThread(() =>
            {
                var sections = ViewModel.FilteredGroupsModels;

                if (_groupsAdapter == null)
                {
                    _groupsAdapter = new GroupsListAdapter(
                        this,
                        sections,
                        onItemClicked: Groups_ItemClicked,
                        getEmptySectionMessage: () => ViewModel.EmptySectionMessage);

                    GroupsList.SetAdapter(_groupsAdapter);
                }
                else
                    _groupsAdapter.SetData(sections);

                // Whenever data arrives, the empty-list text is hidden and the content is shown,
                // even if the sections are empty; the adapter takes empty-section text from
                // ViewModel.EmptySectionMessage.
                FindViewById(Resource.Id.EmptyListText).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.GroupsContentsLayout).Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Does nothing when no dialog is tracked; clearing the field means a later call will not
        /// dismiss the same dialog twice.
        /// </summary>
        protected void CloseDialog()
        {
            if (CurrentDialog != null)
            {
                CurrentDialog.Dismiss();
                CurrentDialog = null;
            }
        }
    }
}
