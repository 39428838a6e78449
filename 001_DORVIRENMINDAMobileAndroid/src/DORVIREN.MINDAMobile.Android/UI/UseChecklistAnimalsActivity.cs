/*
 * Lets the user work through a checklist of animals by ticking rows or scanning EIDs, and then
 * complete, save, discard, edit or split it into groups. Row toggles and scan results go into the
 * view model, and after each change the action buttons and the list are refreshed from it. Button
 * handlers and scans return while interaction is disabled, then disable it for the duration of
 * their work. It is re-enabled when a dialog closes or a toggle finishes. The
 * _shouldClearHistoryOnResume flag is set by the lookup and edit paths and read by LoadAnimals to
 * decide whether the view model's history is cleared on reload.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "To do", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class UseChecklistAnimalsActivity : GenericViewChecklistAnimalsActivity
    {
        /// <summary>
        /// Passed to ViewModel.LoadAnimals as clearHistory. Looking up an animal sets it to false,
        /// so reloading after a lookup keeps the history. The edit and create-groups paths set it
        /// back to true.
        /// </summary>
        private bool _shouldClearHistoryOnResume = true;

        protected override string Area
        {
            get { return "UseChecklistAnimalsActivity"; }
        }

        public override string LookupTrackingLabel
        {
            get { return "Use checklist animals"; }
        }

        /// <summary>
        /// Each access calls FindViewById, so the button is looked up again every time rather than
        /// cached.
        /// </summary>
        protected Button CompleteButton
        {
            get { return FindViewById<Button>(Resource.Id.useChecklistAnimalsCompleteButton); }
        }

        protected Button EditButton
        {
            get { return FindViewById<Button>(Resource.Id.useChecklistAnimalsEditButton); }
        }

        protected Button CreateGroupsButton
        {
            get { return FindViewById<Button>(Resource.Id.useChecklistAnimalsCreateGroupsButton); }
        }

        public UseChecklistAnimalsActivity()
            : base(Resource.Layout.view_checklist_animals)
        {
            // The view model is resolved from the IoC container when the activity is constructed.
            ViewModel = IoC.Get<UseChecklistAnimalsViewModel>();
        }

        protected override void Initialise()
        {
            // Set before base.Initialise so it is already true when the base initialisation runs.
            IsSavedActivity = true;
            base.Initialise();

            FindViewById<TextView>(Resource.Id.checklistViewCheckedSwitchLabel).Visibility = ViewStates.Visible;
        }

        protected override void SetupExtraNavigationButtons()
        {
            CompleteButton.Click += Complete_Click;
            EditButton.Click += Edit_Click;
            CreateGroupsButton.Click += CreateGroups_Click;
        }

        protected override void SetupAnimalsAdapter()
        {
            // The adapter is handed a function, not a list, so it reads whatever
            // ViewModel.SwitchedAnimals holds each time it rebinds. The same instance is stored in
            // _animalsAdapter and set on the list view.
            ChecklistAnimals.Adapter = _animalsAdapter = new ChecklistCheckableAnimalsListAdapter(this, () => ViewModel.SwitchedAnimals);

            _animalsAdapter.CommandInvoked += (sender, e) =>
            {
                var item = e.Item;

                // Commands raised without an item are ignored.
                if (item == null) return;

                var adapter = _animalsAdapter as ChecklistCheckableAnimalsListAdapter;

                if (e.Command == adapter.LookupCommand)
                {
                    LookupAnimal(((ChecklistMembership)e.Item).AnimalKey);
                    return;
                }

                if (e.Command == adapter.CheckedChangedCommand)
                {
                    // Drops taps that arrive while another action or toggle is still in progress.
                    if (!InteractionEnabled)
                        return;

                    DisableInteraction();

                    ((ChecklistMembership)item).Checked = !((ChecklistMembership)item).Checked;

                    // If the tapped row is the animal most recently matched by an EID scan, the
                    // manual toggle is logged as a retoggle. The key is then cleared, so a second
                    // tap on that same animal is not logged again.
                    if (ViewModel.LastEidScanAnimalKey == ((ChecklistMembership)item).AnimalKey)
                    {
                        ViewModel.LogScannedAnimalRetoggled();
                    }

                    ViewModel.LastEidScanAnimalKey = null;

                    // The item's Checked flag is flipped before ToggleSelection runs. The buttons
                    // and adapter are refreshed afterwards so they show the new state.
                    ViewModel.ToggleSelection(item);
                    UpdateActionButtons();
                    _animalsAdapter.SetData();

                    EnableInteraction();
                }
            };
        }

        protected override void LookupAnimal(int animalKey)
        {
            base.LookupAnimal(animalKey);

            // Cleared after the base lookup so that reloading on return from the lookup screen
            // keeps the view model's history.
            _shouldClearHistoryOnResume = false;
        }

        protected override void UpdateActionButtons()
        {
            base.UpdateActionButtons();

            // The Back button reads "Discard" whenever the view model reports changes that can be
            // discarded.
            Back.Text = ViewModel.CanDiscardChanges() ? "Discard" : "Back";
            // Create groups is enabled only while the displayed animal total is above zero.
            CreateGroupsButton.Enabled = ViewModel.AnimalTotalDisplay > 0;
        }

        protected override int GetTopViewAdapterPosition()
        {
            // Adapter position of the first visible child of the list, resolved through the
            // checkable adapter.
            return (_animalsAdapter as ChecklistCheckableAnimalsListAdapter).GetPositionForView(ChecklistAnimals.GetChildAt(0));
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();

            // Edit and Complete are disabled here on top of the base behaviour; Create groups is
            // governed by UpdateActionButtons instead.
            EditButton.Enabled = false;
            CompleteButton.Enabled = false;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            EditButton.Enabled = true;
            CompleteButton.Enabled = true;
        }

        protected override void LoadAnimals()
        {
            // Loading runs on a thread-pool thread, and the flag is read there at load time. The
            // button refresh is posted back to the UI thread because it touches views.
            ThreadPool.QueueUserWorkItem(state =>
            {
                ViewModel.LoadAnimals(clearHistory: _shouldClearHistoryOnResume);

                SafeRunOnUiThread(() =>
                {
                    UpdateActionButtons();
                });
            });
        }

        private void Edit_Click(object sender, System.EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // With unsaved changes, the user must answer the save dialog before the editor opens.
            // Its dismiss callback re-enables interaction and clears the dialog flag.
            if (ViewModel.CanDiscardChanges())
            {
                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = ViewModel.SaveBeforeEditOrCreateDialog.Build(this, (s, evt) =>
                {
                    // Reloads the original checklist from the database for the current session
                    // checklist before the editor starts.
                    _session.OriginalChecklist = ViewModel.LoadOriginalChecklistFromDatabase(_session.CurrentChecklist);

                    _shouldClearHistoryOnResume = true;

                    // Log that editing the checklist was requested
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Checklist edited");

                    StartActivity(new Intent(this, typeof(EditChecklistAnimalsActivity)));

                }, null, () =>
                {
                    EnableInteraction();
                    DialogShownIsNotAutoDismissable = false;
                });

                // The dialog can't be closed with Back or by touching outside, so one of its
                // buttons must be chosen.
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                CurrentDialog.Show();
                return;
            }

            // With no unsaved changes, the editor opens directly without a dialog.
            _shouldClearHistoryOnResume = true;

            // Log that editing the checklist was requested
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Checklist edited");

            StartActivity(new Intent(this, typeof(EditChecklistAnimalsActivity)));
        }

        private void Complete_Click(object sender, System.EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // A dialog is shown only when some animals remain unchecked. An empty checklist
            // (HasAnimals false) is completed straight away.
            if (!ViewModel.AllAnimalsChecked && ViewModel.HasAnimals)
            {
                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = ViewModel.NotCompleteDialog.Build(this, (s, evt) =>
                {
                    ViewModel.MarkCompleted(true, false);
                    GoHome();
                },
                (s, evt) =>
                {
                    // The second choice saves the checklist without marking it complete.
                    ViewModel.SaveChecklist();
                    GoHome();
                },
                () =>
                {
                    EnableInteraction();
                    DialogShownIsNotAutoDismissable = false;
                });

                CurrentDialog.Show();
                return;
            }

            ViewModel.MarkCompleted(true, false);
            GoHome();
        }

        private void CreateGroups_Click(object sender, System.EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // Log that a create groups was requested
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Create groups");

            if (ViewModel.CanDiscardChanges())
            {
                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = ViewModel.SaveBeforeEditOrCreateDialog.Build(this, (s, evt) =>
                {
                    // Same reload of the original checklist as in the edit path, done before
                    // opening the create-groups screen.
                    _session.OriginalChecklist = ViewModel.LoadOriginalChecklistFromDatabase(_session.CurrentChecklist);

                    _shouldClearHistoryOnResume = true;

                    StartActivity(new Intent(this, typeof(ChecklistAnimalsCreateGroupsActivity)));
                }, null, () =>
                {
                    EnableInteraction();
                    DialogShownIsNotAutoDismissable = false;
                });

                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                CurrentDialog.Show();
                return;
            }

            StartActivity(new Intent(this, typeof(ChecklistAnimalsCreateGroupsActivity)));
        }

        protected override void BackButton_Click(object sender, System.EventArgs args)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // Before any animals have loaded there is nothing to discard, so plain back navigation
            // is used.
            if (!ViewModel.HasLoadedAnimals)
            {
                base.BackButton_Click(sender, args);
                return;
            }

            // With changes pending, the user confirms first. Confirming discards the changes,
            // clears the checklist from the session and finishes this activity.
            if (ViewModel.CanDiscardChanges())
            {
                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = ViewModel.DiscardDialog.Build(this, (s, e) =>
                {
                    ViewModel.DiscardChanges();
                    ViewModel.ClearChecklistFromSession();
                    Finish();
                },
                null,
                () =>
                {
                    EnableInteraction();
                    DialogShownIsNotAutoDismissable = false;
                });

                CurrentDialog.Show();
                return;
            }

            // With no changes pending, it still discards and clears the session before the base
            // back handling.
            ViewModel.DiscardChanges();
            ViewModel.ClearChecklistFromSession();

            base.BackButton_Click(sender, args);
        }

        protected override void Done_Click(object sender, System.EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // When every animal is checked, a dialog lets the user either mark the checklist
            // complete or only save it.
            if (ViewModel.AllAnimalsChecked)
            {
                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = ViewModel.SaveCompleteDialog.Build(this, (s, evt) =>
                {
                    ViewModel.MarkCompleted(true, false);
                    GoHome();
                },
                (s, evt) =>
                {
                    // ShouldSaveChecklist takes precedence over ResetStatusOnBack. If neither is
                    // set, it just goes home.
                    if (ViewModel.ShouldSaveChecklist)
                    {
                        ViewModel.SaveChecklist();
                    }
                    else if (ViewModel.ResetStatusOnBack)
                    {
                        ViewModel.ResetOriginalStatus();
                    }

                    GoHome();
                },
                () =>
                {
                    EnableInteraction();
                    DialogShownIsNotAutoDismissable = false;
                });

                CurrentDialog.Show();
                return;
            }

            if (ViewModel.ShouldSaveChecklist)
            {
                ViewModel.SaveChecklist();
            }
            else if (ViewModel.ResetStatusOnBack)
            {
                ViewModel.ResetOriginalStatus();
            }

            GoHome();
        }

        protected override void RespondToScanResult(ScanResult result, string eid)
        {
            // Every result except Ignore closes any open dialog before responding.
            if (result != ScanResult.Ignore)
            {
                CloseDialog();
            }

            switch(result)
            {
                // The scan would uncheck an animal that is already checked, so it asks first. The
                // dialog's dismiss callback re-enables interaction.
                case ScanResult.Checked:
                case ScanResult.DuplicateChecked:

                    CurrentDialog = ViewModel.EidUncheckDialog.Build(this, (s, evt) =>
                    {
                        var animal = ViewModel.SearchScannedEid(eid);
                        ViewModel.ToggleEidSelection(animal);
                        // Sets the toggled animal as the list scroll target before the list is
                        // rebound.
                        ListScrollItem = animal;

                        if (result == ScanResult.DuplicateChecked)
                        {
                            ViewModel.LogScannedAnimalRetoggled();
                        }

                        UpdateActionButtons();

                        BindAnimals();
                    },
                    null,
                    EnableInteraction);

                    CurrentDialog.Show();
                    return;

                // Checking an animal by scan happens at once without a dialog, and interaction is
                // re-enabled first.
                case ScanResult.Unchecked:
                case ScanResult.DuplicateUnchecked:

                    EnableInteraction();

                    var scannedAnimal = ViewModel.SearchScannedEid(eid);
                    ViewModel.ToggleEidSelection(scannedAnimal);

                    // The scan target is used as the scroll item only while the checked switch is
                    // on. Otherwise GetListScrollPosition is called instead.
                    if (ViewModel.IsShowCheckedSwitchOn)
                    {
                        ListScrollItem = scannedAnimal;
                    }
                    else
                    {
                        GetListScrollPosition();
                    }

                    if (result == ScanResult.DuplicateUnchecked)
                    {
                        ViewModel.LogScannedAnimalRetoggled();
                    }

                    UpdateActionButtons();

                    BindAnimals();
                    return;

                default:
                    // Other scan results are left to the base class.
                    base.RespondToScanResult(result, eid);
                    return;
            }
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            // The scan event is marshalled onto the UI thread. Scans are dropped while a dialog
            // that must not be auto-dismissed is open. Otherwise interaction is disabled before
            // ScanToEid produces the result.
            SafeRunOnUiThread(() =>
            {
                if (DialogShownIsNotAutoDismissable)
                    return;

                DisableInteraction();

                var result = ViewModel.ScanToEid(e.Eid);

                RespondToScanResult(result, e.Eid);
            });
        }
    }
}
