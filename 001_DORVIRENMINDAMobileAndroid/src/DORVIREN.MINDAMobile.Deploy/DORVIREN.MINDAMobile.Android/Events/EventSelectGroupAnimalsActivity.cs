/*
 * Lets the user pick animals from one group for the current event or checklist. OnCreate picks a
 * view model from the session's checklist or event type. Initialise wires the view-model events,
 * the list adapter, the search box and the Next button. OnResume loads animals on a thread-pool
 * thread and, for checklists, subscribes to download notifications that OnPause removes. Adapter
 * commands toggle selection, open a lookup or confirm a removal, while Next hands the selection to
 * the view model and returns an Ok result to the caller. The InteractionEnabled flag guards
 * against repeated taps, and CurrentDialog holds the dialog most recently shown.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using System.Threading;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Select animals", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden)]
    public class EventSelectGroupAnimalsActivity : WorkflowStepBaseActivity
    {
        #region "Members"
        protected EditText SearchBox => FindViewById<EditText>(Resource.Id.SearchBox);
        protected ListView GroupAnimals => FindViewById<ListView>(Resource.Id.GroupAnimals);
        /// <summary>
        /// Holds the dialog most recently shown; CloseDialog dismisses and clears it before a
        /// download-driven dialog replaces it.
        /// </summary>
        protected AlertDialog CurrentDialog;
        GroupedGroupAnimalsListAdapter _animalsAdapter;
        /// <summary>
        /// Set by EidScanned just before it writes the search text, then read and reset by the next
        /// TextChanged, so Filter is told whether that change came from a scan or from typing.
        /// </summary>
        bool _nextChangeIsScan;
        /// <summary>
        /// Vertical list scroll captured before opening an animal lookup; BindAnimals restores it
        /// after the reload that follows.
        /// </summary>
        int _listScrollPosition;
        protected override string ScreenTitle => "Select animals";
        protected readonly ApplicationSession _session = IoC.Get<ApplicationSession>();
        protected override bool ShowAnimalHeader => false;
        protected override bool ShowWandStatusBanner => true;
        public EventSelectGroupAnimalsViewModel ViewModel { get; private set; }

        /// <summary>
        /// Analytics label: the checklist type's description when a checklist is active, otherwise
        /// the current event type's description.
        /// </summary>
        private string _analyticsPrefix => _session.CurrentChecklist == null ? EnumUtil.Description(_session.CurrentEventType) : EnumUtil.Description(_session.CurrentChecklist.Type);
        private bool _isChecklist => _session.CurrentChecklist != null;
        private string _checklistOrEventText => _isChecklist ? "checklist" : "event";
        #endregion
        public EventSelectGroupAnimalsActivity() : base(Resource.Layout.EventSelectGroupAnimalsView)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // An active checklist takes priority over the event type.
            if (_session.CurrentChecklist != null)
                ViewModel = IoC.Get<ChecklistSelectGroupAnimalsViewModel>();
            else
                switch (_session.CurrentEventType)
                {
                    case EventType.HealthRecord:
                        ViewModel = IoC.Get<HealthEventSelectGroupAnimalsViewModel>();
                        break;

                    case EventType.DIYMating:
                    case EventType.NaturalMating:
                        ViewModel = IoC.Get<MatingSelectGroupAnimalsViewModel>();
                        break;

                    case EventType.Removal:
                        ViewModel = IoC.Get<RemovalSelectGroupAnimalsViewModel>();
                        break;

                    case EventType.NaitMovement:
                        ViewModel = IoC.Get<NaitMovementSelectGroupAnimalsViewModel>();
                        break;
                    case EventType.DryOff:
                        ViewModel = IoC.Get<DryOffEventSelectGroupAnimalsViewModel>();
                        break;

                    default:
                        // ViewModel stays null and Finish only requests the close, so
                        // base.OnCreate below still runs; Initialise returns early on the null
                        // view model.
                        LogHelper.Error("EventSelectGroupAnimalsActivity", "Unexpected event type in OnCreate");
                        Finish();
                        break;
                }
            // Runs after the view model is chosen, so ViewModel is already set while base creation
            // runs.
            base.OnCreate(savedInstanceState);
        }

        protected override void Initialise()
        {
            // Null only when OnCreate met an unexpected event type.
            if (ViewModel == null)
                return;

            // Finish does not return from this method, so the wiring below still runs even without
            // a group id.
            if (ViewModel.GroupId == Guid.Empty)
            {
                LogHelper.Error("EventSelectGroupAnimalsActivity", "No group id set");
                Finish();
            }

            base.Initialise();

            // BindAnimals does its UI work through SafeRunOnUiThread, so this handler does not
            // have to run on the UI thread.
            ViewModel.AnimalsChanged += (s, e) =>
            {
                BindAnimals();
            };

            ViewModel.GroupLoaded += ViewModel_GroupLoaded;

            // The adapter receives a delegate rather than a list, so it can read
            // ViewModel.FilteredAnimalSections afresh each time it calls it, after filtering or
            // toggling.
            GroupAnimals.Adapter = _animalsAdapter = new GroupedGroupAnimalsListAdapter(this, () =>
            {
                return ViewModel.FilteredAnimalSections;
            });

            _animalsAdapter.CommandInvoked += AnimalsAdapter_CommandInvoked;

            // Done is hidden, which leaves Next as the only way forward from this screen.
            Done.Visibility = ViewStates.Gone;

            Next.Click += Next_Click;

            SearchBox.TextChanged += Search_TextChanged;
            SearchBox.HintFormatted = Html.FromHtml("<small><small> Search animals </small></small>");

            // Any scroll of the list hides the soft keyboard.
            GroupAnimals.ScrollStateChanged += (s, e) => { HideKeyboard(CurrentFocus, HideSoftInputFlags.None); };

            HideKeyboard(CurrentFocus, HideSoftInputFlags.None);

            BindAnimals();
        }

        private void ViewModel_GroupLoaded(object sender, EventArgs e)
        {
            // The group name and icon are set on the UI thread because GroupLoaded can be raised
            // from any thread.
            SafeRunOnUiThread(() =>
            {
                FindViewById<TextView>(Resource.Id.GroupNameLabel).Text = ViewModel.GroupName;
                FindViewById<ImageView>(Resource.Id.GroupImage).SetImageResource(IconHelper.GetImageResource(ViewModel.GroupType));
            });
        }

        private void AnimalsAdapter_CommandInvoked(object sender, CommandEventArgs<object> e)
        {
            // A select-all row carries a SelectAllSectionModel, while every other command carries
            // a SelectGroupAnimalModel; an item of any other type is ignored.
            if (e.Command == _animalsAdapter.SelectAllCommand)
            {
                // Interaction is disabled around the toggle and rebind so a second tap cannot
                // start another toggle part-way through.
                if (!InteractionEnabled)
                    return;
                DisableInteraction();

                var command = e.Item as SelectAllSectionModel;
                ViewModel.ToggleFilteredAnimalsSelected(command);

                UpdateActionButtons();

                _animalsAdapter.SetData();

                EnableInteraction();
            }
            else
            {
                var command = e.Item as SelectGroupAnimalModel;

                if (command == null)
                    return;

                // Lookup has no guard here because LookupAnimal checks and disables interaction
                // itself.
                if (e.Command == _animalsAdapter.LookupCommand)
                {
                    LookupAnimal(command.AnimalKey);
                }
                else if (e.Command == _animalsAdapter.SelectCommand)
                {
                    if (!InteractionEnabled)
                        return;
                    DisableInteraction();

                    ViewModel.ToggleSelection(command);

                    UpdateActionButtons();

                    _animalsAdapter.SetData();

                    EnableInteraction();
                }
                else if (e.Command == _animalsAdapter.RemoveCommand)
                {
                    if (!InteractionEnabled)
                        return;
                    DisableInteraction();
                    // While this is set, EidScanned ignores scans, so a scan cannot change the
                    // search text behind the open removal dialog.
                    DialogShownIsNotAutoDismissable = true;

                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.SelectGroup, $"{_analyticsPrefix}: Remove animal from {_checklistOrEventText}");

                    // The first callback removes the animal and logs "removed", the second logs
                    // "cancelled", and the last re-enables interaction and clears the
                    // scan-blocking flag whichever way the dialog ends.
                    CurrentDialog = DialogContentHelper.Build(ViewModel.RemoveAnimalDialog(command.PrimaryIdentifier), this, (s, evt) =>
                    {
                        ViewModel.RemoveAnimalFromEvent(command);
                        _animalsAdapter.SetData();
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.SelectGroup, $"{_analyticsPrefix}: Remove animal from {_checklistOrEventText}: removed");
                    }, (s, evt) =>
                    {
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.SelectGroup, $"{_analyticsPrefix}: Remove animal from {_checklistOrEventText}: cancelled");
                    }, () =>
                    {
                        EnableInteraction();
                        DialogShownIsNotAutoDismissable = false;
                    });

                    CurrentDialog.Show();
                }
            }
        }
        /// <summary>
        /// True while a dialog that scans must not disturb is open; EidScanned returns early while
        /// it is set.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; set; }

        protected override void OnResume()
        {
            // The loader is shown only until both animals and group have loaded, yet LoadAnimals
            // still runs on every resume, for example after returning from a lookup.
            if (!ViewModel.HasLoadedAnimals || !ViewModel.HasLoadedGroup)
                FindViewById(Resource.Id.Loader).Visibility = ViewStates.Visible;

            // The load runs off the UI thread, and the count label and Next state are then
            // refreshed back on the UI thread.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadAnimals();
                SafeRunOnUiThread(() =>
                {
                    UpdateActionButtons();
                });
            });

            // Are we in a checklist edit?
            if (_session.CurrentChecklist != null)
            {
                // Get notification related to downloads
                MindaApplication.DownloadService.EditedChecklistDownloaded += UpdateChecklistFromDownload;
                MindaApplication.DownloadService.EditedChecklistDeletedFromDownload += EditedChecklistDeletedFromDownload;
                MindaApplication.DownloadService.EditedChecklistCompletedFromDownload += EditedChecklistCompletedFromDownload;
            }

            base.OnResume();
        }

        protected override void OnPause()
        {
            HideKeyboard(CurrentFocus, HideSoftInputFlags.None);

            // Remove listeners
            MindaApplication.DownloadService.EditedChecklistDownloaded -= UpdateChecklistFromDownload;
            // Removal also runs when no checklist subscribed; removing a handler that is not
            // attached leaves a standard C# event unchanged, and pairing with OnResume keeps one
            // subscription per resume.
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload -= EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload -= EditedChecklistCompletedFromDownload;

            base.OnPause();
        }

        /// <summary>
        /// The three download handlers below take their dialogs and their delete, undelete and
        /// complete actions from this view model.
        /// </summary>
        public ChecklistSyncResponseViewModel SyncResponseViewModel { get; set; }

        /// <summary>
        /// Replaces any open dialog with a notice that the edited checklist was updated by a
        /// download. The reload is queued outside the UI lambda, so it runs alongside the dialog
        /// rather than after it.
        /// </summary>
        private void UpdateChecklistFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();

                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistUpdatedDialog, this, null, null, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                });

                // The notice cannot be closed by the back button or an outside touch.
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                CurrentDialog.Show();
            });

            ThreadPool.QueueUserWorkItem(state =>
            {
                ViewModel.LoadAnimals();
            });
        }

        /// <summary>
        /// On confirm the local checklist is deleted and the app clears to home; the other choice
        /// undeletes it and stays here.
        /// </summary>
        private void EditedChecklistDeletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();

                HideKeyboard();

                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistDeletedDialog, this, (s, e) =>
                {
                    SyncResponseViewModel.DeleteChecklist(Session.CurrentChecklist.Id);
                    ClearToHome();
                }, (s, e) =>
                {
                    SyncResponseViewModel.UndeleteChecklist();
                }, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                });

                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                CurrentDialog.Show();
            });
        }

        /// <summary>
        /// On confirm the checklist is marked completed (true) and the app clears to home; the
        /// other choice passes false and stays here.
        /// </summary>
        private void EditedChecklistCompletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();

                HideKeyboard();

                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistCompletedDialog, this, (s, e) =>
                {
                    SyncResponseViewModel.MarkCompletedChecklistFromSync(true);
                    ClearToHome();
                }, (s, e) =>
                {
                    SyncResponseViewModel.MarkCompletedChecklistFromSync(false);
                }, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                });

                CurrentDialog.Show();
            });
        }

        /// <summary>
        /// Puts the scanned EID into the search box, which refilters the list; the flag is set
        /// first because setting EditText.Text raises TextChanged at once, and the cursor is then
        /// moved to the end of the text.
        /// </summary>
        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                if (DialogShownIsNotAutoDismissable)
                    return;

                _nextChangeIsScan = true;
                SearchBox.Text = e.Eid;
                SearchBox.SetSelection(SearchBox.Length());
            });
        }

        /// <summary>
        /// Every text change, typed or scanned, copies the text to the view model and refilters;
        /// the scan flag is reset so only the change made by EidScanned counts as a scan.
        /// </summary>
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.FilterText = SearchBox.Text;
            ViewModel.Filter(false, _nextChangeIsScan);
            _nextChangeIsScan = false;
        }

        /// <summary>
        /// Checklists save through their own path and skip the reset of ErrorDialogSeen done for
        /// events.
        /// </summary>
        private void Next_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            // Using a checklist?
            if (_session.CurrentChecklist != null)
            {
                ChecklistSaveAnimals();
                return;
            }

            // Clearing this lets the male-animals error dialog be shown again on the next bind.
            ViewModel.ErrorDialogSeen = false;

            switch (_session.CurrentEventType)
            {
                case EventType.HealthRecord:
                    HealthSaveAnimals();
                    break;
                case EventType.DryOff:
                    DryOffSaveAnimals();
                    break;
                case EventType.DIYMating:
                case EventType.NaturalMating:
                case EventType.Removal:
                case EventType.NaitMovement:
                // Liveweight shares the multi-select save with mating, removal and NAIT movement.
                case EventType.Liveweight:
                    MultiSaveAnimals();
                    break;
                default:
                    LogHelper.Error("EventSelectGroupAnimalsActivity", "Unexpected event type in Next");
                    break;
            }
        }
        private void DryOffSaveAnimals()
        {
            // The as-cast yields the dry-off view model chosen in OnCreate; the setting decides
            // whether selected animals are added with all quarters or none.
            var dryOffViewModel = ViewModel as DryOffEventSelectGroupAnimalsViewModel;

            if (Settings.DryOffAutomaticallySelectAllQuarters)
            {
                dryOffViewModel.AddSelectedAnimalsWithAllQuarters();
            }
            else
            {
                dryOffViewModel.AddSelectedAnimalsWithNoQuarters();
            }
            GoNext();
        }

        private void MultiSaveAnimals()
        {
            // The as-cast yields null unless the view model chosen in OnCreate derives from
            // MultipleSelectGroupAnimalsViewModel.
            var viewModel = ViewModel as MultipleSelectGroupAnimalsViewModel;
            viewModel.AddSelectedAnimals();

            GoNext();
        }

        protected void ChecklistSaveAnimals()
        {
            ChecklistSelectGroupAnimalsViewModel viewModel = ViewModel as ChecklistSelectGroupAnimalsViewModel;
            viewModel.AddSelectedAnimals();

            GoNext();
        }

        protected void HealthSaveAnimals()
        {
            HealthEventSelectGroupAnimalsViewModel healthViewModel = ViewModel as HealthEventSelectGroupAnimalsViewModel;

            // With the setting off, animals are added with no quarters and the screen moves on
            // without asking.
            if (!Settings.HealthShowQuartersDialogOnAdd)
            {
                healthViewModel.AddSelectedAnimalsWithNoQuarters();
                GoNext();
            }
            else
            {
                var dialog = new AlertDialog.Builder(this);
                dialog.SetTitle(healthViewModel.QuartersDialogTitle);
                var nativeArray = new[] { healthViewModel.AllQuartersButtonText, healthViewModel.NoQuartersButtonText, healthViewModel.CancelButtonText };
                dialog.SetItems(nativeArray, (s, e) =>
                {
                    // e.Which is the index into nativeArray: 0 is all quarters, 1 is no quarters,
                    // 2 is cancel.
                    switch (e.Which)
                    {
                        case 0:
                            healthViewModel.AddSelectedAnimalsWithAllQuarters();
                            GoNext();
                            break;
                            
                        case 1:
                            healthViewModel.AddSelectedAnimalsWithNoQuarters();
                            GoNext();
                            break;
                            
                        case 2:
                            EnableInteraction();
                            break;

                        default:
                            LogHelper.Error("EventSelectGroupAnimalsActivity", $"Quarters dialog unexpected option index {e.Which}");
                            EnableInteraction();
                            break;
                    }
                });
                CurrentDialog = dialog.Create();
                // Any dismissal, including the back button, re-enables interaction; after options
                // 0 and 1 this also runs, after GoNext has finished the activity.
                CurrentDialog.DismissEvent += (sender, e) =>
                {
                    EnableInteraction();
                };
                CurrentDialog.Show();
            }
        }

        /// <summary>
        /// Called from BindAnimals when error animals exist and the dialog is not yet seen; marking
        /// it seen keeps later rebinds from showing it again, and EnableInteraction runs when it is
        /// dismissed.
        /// </summary>
        private void ErrorAnimalDialog()
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            ViewModel.ErrorDialogSeen = true;

            CurrentDialog = DialogContentHelper.Build(ViewModel.GroupHasMaleAnimalsDialog(ViewModel.ErrorAnimalsCount), this, null, null, EnableInteraction);
            CurrentDialog.Show();
        }

        private void GoNext()
        {
            // Counts groups added during the session; the running total goes into the analytics
            // record as its value.
            _session.EventGroupsAdded++;
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.SelectGroup, $"{_analyticsPrefix}: Total groups added", _session.EventGroupsAdded.ToString());
            
            ViewModel.AnalyticsRemovedFromEvent();
            ViewModel.AnalyticsSelectedForEvent();
            ViewModel.AnalyticsNotSelectedForEvent();

            // The intent is only the result data for the caller, which gets Result.Ok with
            // SelectAnimalsSuccess set to true.
            var intent = new Intent(this, typeof(EventSelectGroupActivity));
            intent.PutExtra("SelectAnimalsSuccess", true);
            SetResult(Result.Ok, intent);
            Finish();
        }

        private void LookupAnimal(int animalKey)
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            // Restored in BindAnimals after the reload that OnResume starts on return from the
            // lookup.
            _listScrollPosition = GroupAnimals.ScrollY;
            var intent = new Intent(this, typeof(ViewAnimalActivity));
            intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            // The view model picks which tab the lookup opens on for the current event type.
            intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)ViewModel.SelectTab(_session.CurrentEventType));

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.SelectGroup, $"{_analyticsPrefix}: Lookup animal row");

            StartActivity(intent);
        }

        /// <summary>
        /// Every re-enable also refreshes the selected count and Next's enabled state.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            UpdateActionButtons();
        }

        private void UpdateActionButtons()
        {
            FindViewById<TextView>(Resource.Id.SelectedGroupAnimalsLabel).Text = ViewModel.AnimalCountDisplay;
            // Next is usable only while at least one animal is selected.
            Next.Enabled = ViewModel.AnySelected;
        }

        private void BindAnimals()
        {
            SafeRunOnUiThread(() =>
            {
                // Both loads must finish; until then the loader is shown and the table hidden.
                if (ViewModel.HasLoadedAnimals && ViewModel.HasLoadedGroup)
                {
                    _animalsAdapter.SetData();
                    FindViewById(Resource.Id.Loader).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.TableLayout).Visibility = ViewStates.Visible;

                    UpdateActionButtons();
                    FindViewById<TextView>(Resource.Id.NoAnimalsLabel).Text = ViewModel.NoAnimalsMessage;
                    // The no-animals label shows when no filtered section remains, for example
                    // when the search text matches no animal.
                    FindViewById(Resource.Id.NoAnimalsLabel).Visibility = ViewModel.FilteredAnimalSections.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

                    if (ViewModel.ErrorAnimalsCount > 0)
                    {
                        if (!ViewModel.ErrorDialogSeen)
                            ErrorAnimalDialog();
                    }

                    // A position of zero means the list is at the top, so no restore is needed.
                    if (_listScrollPosition > 0)
                    {
                        GroupAnimals.ScrollTo(GroupAnimals.ScrollX, _listScrollPosition);
                    }
                }
                else
                {
                    FindViewById(Resource.Id.Loader).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.TableLayout).Visibility = ViewStates.Gone;
                }
                // These labels are refreshed in both branches, so the count and messages stay
                // current while still loading.
                FindViewById<TextView>(Resource.Id.SelectedGroupAnimalsLabel).Text = ViewModel.AnimalCountDisplay;
                FindViewById<TextView>(Resource.Id.AnimalsAlreadyAddedLabel).Text = ViewModel.AnimalsAlreadyAddedDisplay;
                FindViewById<TextView>(Resource.Id.NoAnimalsLabel).Text = ViewModel.NoAnimalsMessage; 
            });
        }

        /// <summary>
        /// Does nothing when no dialog is held; clearing the field afterwards stops a second call
        /// from dismissing the same dialog again.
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
