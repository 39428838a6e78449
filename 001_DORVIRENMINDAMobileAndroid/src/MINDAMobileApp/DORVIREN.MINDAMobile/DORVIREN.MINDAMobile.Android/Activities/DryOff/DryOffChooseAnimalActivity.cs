/*
 * Lets the user find animals by tag, birth ID, EID or AHB ID and add each one as a dry-off event
 * to a batch held in the session, with the added animals listed below. A lookup goes through
 * FindAnimal, which takes the view model's result and picks the first matching entry from
 * PrioritisedErrorResults. Some warnings let the user confirm and save anyway, while other errors
 * only show a dialog. A save runs SaveAnimalToEvent and then ProceedToAdd, which appends the event
 * to the batch, clears the entry fields and rebinds the list. Rows in the list raise remove and
 * quarters commands through the adapter. Next either closes the screen in edit mode or opens the
 * reason screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class DryOffChooseAnimalActivity : ChooseAnimalActivity<BatchFindAnAnimalViewModel>
    {
        /// <summary>
        /// Shows BatchViewModel.RecentEvents. It is created in InitialiseAdapter, and SetData
        /// refreshes it after each change to the batch on this screen.
        /// </summary>
        private DryOffFindAnimalListAdapter _findAnimalAdapter;
        /// <summary>
        /// True while the quarters dialog is open. It feeds EidScanningBlocked, which also stops
        /// MakeQuartersDialog from opening a second dialog.
        /// </summary>
        private bool _quartersDialogShown;
        /// <summary>
        /// Kept so that OnPause can dismiss an open quarters dialog. Its onDismiss handler sets it
        /// back to null.
        /// </summary>
        private AlertDialog _quartersDialog;

        public DiscardEventViewModel DiscardViewModel { get; set; }
        /// <summary>
        /// When this is true, Back asks to confirm deleting the batch. BindAddedAnimals uses the
        /// same test to label the button "Delete".
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        protected override bool IsBatch => true;
        public override string LookupTrackingLabel => "Dry off animal";

        protected override string TAG => $"{MobileAppConstants.TAG} {nameof(DryOffChooseAnimalActivity)}";
        protected override Tab ApsTab => Tab.Health;

        /// <summary>
        /// The quarters dialog blocks scanning on top of whatever the base class already blocks.
        /// </summary>
        protected override bool EidScanningBlocked => base.EidScanningBlocked || _quartersDialogShown;

        public DryOffChooseAnimalActivity() : this(Resource.Layout.DryOffChooseAnimalActivity)
        {
        }

        public DryOffChooseAnimalActivity(int layout = Resource.Layout.DryOffChooseAnimalActivity) : base(layout)
        {
        }

        /// <summary>
        /// Gives false both when there is no current batch and when the batch has no events.
        /// </summary>
        protected bool HasEventsInBatch
        {
            get
            {
                var batch = Session.CurrentEventBatch;
                return batch != null && batch.Events.Any();
            }
        }

        protected override bool HaveAnimalsOnEvent => HasEventsInBatch;
        public override bool ShowAddFromGroupButton => true;
        /// <summary>
        /// Next is allowed when the batch already holds events, even with empty fields, or when
        /// fields are filled for a single lookup.
        /// </summary>
        protected override bool CanNext => HasEventsInBatch || !ViewModel.EmptyFields;


        public Button RemoveAll => FindViewById<Button>(Resource.Id.dryoff_choose_animal_remove_all_button);
        public Button AddAnotherCow => FindViewById<Button>(Resource.Id.dryoff_choose_animal_add_animal_button);
        public Button QuartersSwitchButton => FindViewById<Button>(Resource.Id.dryoff_quarters_switch_button);
        public Switch QuartersSwitch => FindViewById<Switch>(Resource.Id.dryoff_quarters_switch);
        public ListView AddedAnimals => FindViewById<ListView>(Resource.Id.dryoff_choose_animal_added_animals_list_view);

        public DryOffBatchViewModel BatchViewModel { get; set; }

        /// <summary>
        /// The adapter is built before base.Initialise. LoadEventAnimal runs only when userEdited
        /// is false, so values the user has typed are not replaced.
        /// </summary>
        protected override void Initialise()
        {
            InitialiseAdapter();

            if (!userEdited)
            {
                ViewModel.LoadEventAnimal();
            }

            base.Initialise();

            // Pressing the editor action on any ID field runs a lookup that stays on this screen.
            Tag.EditorAction += OnEditorAction;
            BirthIdSequence.EditorAction += OnEditorAction;
            Eid.EditorAction += OnEditorAction;
            AhbIdSequence.EditorAction += OnEditorAction;

            // Remove all asks for confirmation first. Interaction stays disabled until the dialog
            // is dismissed, whether the user confirms or cancels.
            RemoveAll.Click += (s, e) =>
            {
                DisableInteraction();
                DialogContentHelper.Build(BatchViewModel.RemoveAnimalsDialog, this, (sender, args) =>
                {
                    BatchViewModel.RemoveAll();
                    EnableOrDisableLookupAndNext();

                    BindAddedAnimals();
                }, onDismiss: EnableInteraction).Show();
            };

            // Adds the entered animal to the batch without moving on. FindAnimal, or a dialog's
            // dismissal, turns interaction back on.
            AddAnotherCow.Click += (s, e) =>
            {
                DisableInteraction();
                FindAnimal(shouldNext: false);
            };

            // The button toggles the switch, so both controls update the setting through the one
            // CheckedChange handler.
            QuartersSwitchButton.Click += (s, e) => QuartersSwitch.Toggle();
            QuartersSwitch.CheckedChange += (s, e) =>
            {
                // Saved as a setting, which SetDefaults copies back into the switch on each
                // resume.
                Settings.DryOffAutomaticallySelectAllQuarters = e.IsChecked;
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.DryOff, "All Quarters Toggled", e.IsChecked ? "On" : "Off");
                EnableOrDisableLookupAndNext();
            };

            // Tapping a row or scrolling the list hides the keyboard.
            AddedAnimals.ItemClick += (sender, e) => HideKeyboard(CurrentFocus);
            AddedAnimals.ScrollStateChanged += (object o, AbsListView.ScrollStateChangedEventArgs e) => HideKeyboard(CurrentFocus);
        }

        /// <summary>
        /// Runs on the UI thread because dialog callbacks also call it. It refreshes the list and
        /// relabels Back to match ShowDiscardDialog.
        /// </summary>
        private void BindAddedAnimals()
        {
            SafeRunOnUiThread(() =>
            {
                _findAnimalAdapter.SetData();
                Back.Text = ShowDiscardDialog ? "Delete" : "Back";
            });
        }

        /// <summary>
        /// Does nothing while another action is running or when no ID has been entered, so repeated
        /// key presses cannot start overlapping lookups.
        /// </summary>
        protected virtual void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (!InteractionEnabled || ViewModel.EmptyFields)
            {
                return;
            }
            DisableInteraction();
            FindAnimal(shouldNext: false);
        }

        /// <summary>
        /// Defaults are applied before the list is rebound and LoadAnimal runs. Base OnResume is
        /// called last.
        /// </summary>
        protected override void OnResume()
        {
            SetDefaults();
            BindAddedAnimals();
            LoadAnimal();

            base.OnResume();
        }

        protected override void OnPause()
        {
            // Dismissed and dropped so that a resumed screen does not find a stale quarters
            // dialog.
            _quartersDialog?.Dismiss();
            _quartersDialog = null;

            base.OnPause();
        }

        protected virtual void SetDefaults()
        {
            // Retrieve and store the last used scope before comparing the has come from lookup flag
            // This value cannot be used when the user hasn't selected any scope and has arrived via lookup flag
            if (!ViewModel.HasComeFromLookup)
            {
                // LastUsedScope is restored only when the user did not come from lookup, so a
                // scope picked during lookup is kept.
                ViewModel.Scope = ViewModel.LastUsedScope;
            }
            
            QuartersSwitch.Checked = Settings.DryOffAutomaticallySelectAllQuarters;
            // This flag call must be desides the ViewModel scope is update
            ViewModel.HasComeFromLookup = false;
            ViewModel.SetDefaults(true, userEdited);
        }

        protected override void NextButton_Click(object sender, System.EventArgs e)
        {
            DisableInteraction();
            // Clearing userEdited means a later Initialise calls LoadEventAnimal again.
            userEdited = false;

            // Example: with two cows in the batch and no ID typed, the screen moves straight on.
            // If an ID is typed, the base class runs the lookup first.
            if (ViewModel.EmptyFields && HasEventsInBatch)
            {
                // Batch
                GoToNextScreen();
            }
            else
            {
                // Single
                base.NextButton_Click(sender, e);
            }
        }

        protected override void BackButton_Click(object sender, System.EventArgs eventArgs)
        {
            DisableInteraction();
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    // Confirming logs the delete, removes the saved batch and closes the screen.
                    // Cancelling only turns interaction back on.
                    DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
                    {
                        DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                        BatchViewModel.RemoveSavedEventBatch();
                        Finish();
                    }, onDismiss: EnableInteraction).Show();
                });
            }
            else
            {
                base.BackButton_Click(sender, eventArgs);
            }
        }

        protected override void SaveAnimalToEvent()
        {
            base.SaveAnimalToEvent();
            // The base save fills in the current event, then ProceedToAdd moves it into the batch.
            ProceedToAdd();
        }

        /// <summary>
        /// Writes the fields into the event and appends it to the batch. It then restores the last
        /// scope, clears the entry fields and pushes them to the UI. Finally it refreshes button
        /// states, the scope view and the list, and turns interaction back on.
        /// </summary>
        private void ProceedToAdd()
        {
            ViewModel.UpdateEvent();
            BatchViewModel.AddEventToBatch();
            ViewModel.Scope = ViewModel.LastUsedScope;
            ViewModel.SetDefaults(false, false);
            ResetUIToViewModel();
            EnableOrDisableLookupAndNext();
            UpdateScopeView(true);
            BindAddedAnimals();
            EnableInteraction();
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            // Only a scan that DidPerformScan accepts starts a lookup. EidWasScanned is set before
            // FindAnimal reads the view model.
            if (DidPerformScan(e.Eid))
            {
                SafeRunOnUiThread(() =>
                {
                    ViewModel.EidWasScanned = true;
                    FindAnimal(shouldNext: false);
                });
            }
        }

        protected override void FindAnimal(bool shouldNext = true)
        {
            var result = ViewModel.GetFindAnimalResult();
            var errorResult = GetPrimaryErrorResult(result);
            if (errorResult.HasValue)
            {
                // IsDialogDismissable returns true on this screen, so this flag is set to false
                // here.
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(errorResult.Value);

                switch (errorResult.Value)
                {
                    // These three results are warnings the user can override. The positive button
                    // saves the animal and moves on only if shouldNext is true.
                    case FindCowResult.AnimalTreatedInBatchWithQuarters:
                    case FindCowResult.AnimalTreatedInBatchWithVaccination:
                    case FindCowResult.CowHasBeenDiscarded:
                        // The onDismiss lambda captures thisDialog and compares it with
                        // FindAnimalDialog. If an older dialog closes after a newer one has been
                        // shown, it leaves the newer dialog's flag alone.
                        AlertDialog thisDialog = null;
                        FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(errorResult.Value), this, (s, e) =>
                        {
                            SaveAnimalToEvent();
                            if (shouldNext)
                            {
                                GoToNextScreen();
                            }
                        }, onDismiss: () =>
                        {
                            EnableInteraction();
                            if (thisDialog == FindAnimalDialog)
                            {
                                DialogShownIsNotAutoDismissable = false;
                            }
                        });
                        thisDialog = FindAnimalDialog;
                        break;

                    // Any other error shows a dialog with no save action, and dismissing it only
                    // turns interaction back on.
                    default:
                        thisDialog = null;
                        FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(errorResult.Value), this, onDismiss: () =>
                        {
                            EnableInteraction();
                            if (thisDialog == FindAnimalDialog)
                            {
                                DialogShownIsNotAutoDismissable = false;
                            }
                        });
                        thisDialog = FindAnimalDialog;
                        break;
                }
                FindAnimalDialog.Show();
            }
            else
            {
                // With no error the animal is saved at once. Interaction is turned back on only
                // when the screen stays.
                SaveAnimalToEvent();
                if (shouldNext)
                {
                    GoToNextScreen();
                }
                else
                {
                    EnableInteraction();
                }
            }
        }

        /// <summary>
        /// Every lookup error dialog on this screen can be dismissed.
        /// </summary>
        protected override bool IsDialogDismissable(FindCowResult result)
        {
            return true;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            EnableOrDisableLookupAndNext();
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            // The two batch buttons are turned off along with the base controls.
            AddAnotherCow.Enabled = false;
            RemoveAll.Enabled = false;
        }

        protected override void EnableOrDisableLookupAndNext()
        {
            base.EnableOrDisableLookupAndNext();
            // Add another needs entered fields. Remove all needs a batch that holds events.
            AddAnotherCow.Enabled = InteractionEnabled && !ViewModel.EmptyFields;
            RemoveAll.Enabled = InteractionEnabled && HasEventsInBatch;
            // In edit mode, Back is enabled only while the batch still holds events.
            if (IsEdit)
            {
                // In edit the discard event only needs action when we delete the event
                Back.Enabled = InteractionEnabled && HasEventsInBatch;
            }
        }

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                // These dry-off results are appended after the base list, in this order, so they
                // rank below the base results.
                var customList = new List<FindCowResult> {
                    FindCowResult.AlreadyInBatch,
                    FindCowResult.AnimalTreatedInBatchWithoutAntibiotic,
                    FindCowResult.AnimalTreatedInBatchWithQuarters,
                    FindCowResult.AnimalTreatedInBatchWithVaccination,
                    FindCowResult.CowHasBeenDiscarded };
                return base.PrioritisedErrorResults.Concat(customList).ToList();
            }
        }

        protected override void GoToNextScreen()
        {
            // Records the switch state, then runs base navigation. Edit mode closes this screen,
            // while a new batch opens reason entry.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.DryOff, "Animals Finished - Quarters", $"All Quarters {(QuartersSwitch.Checked ? "On" : "Off")}");
            base.GoToNextScreen();
            if (IsEdit)
            {
                Finish();
            }
            else
            {
                var intent = new Intent(this, typeof(DryOffEnterReasonActivity));
                StartActivity(intent);
            }
        }

        protected void InitialiseAdapter()
        {
            // The adapter reads RecentEvents through a delegate, so each SetData sees the batch as
            // it is at that moment.
            AddedAnimals.Adapter = _findAnimalAdapter = new DryOffFindAnimalListAdapter(this, () => BatchViewModel.RecentEvents);
            _findAnimalAdapter.CommandInvoked += (sender, a) =>
            {
                // Commands are ignored while another action or dialog is running.
                if (!InteractionEnabled)
                {
                    return;
                }
                DisableInteraction();

                if (a.Command == _findAnimalAdapter.RemoveCommand)
                {
                    // A row that is not editable just turns interaction back on.
                    if (!a.Item.StatusWithTreatment.IsEditable())
                    {
                        EnableInteraction();
                        return;
                    }

                    // Stays true until the delete dialog is dismissed, whether the user confirms
                    // or cancels.
                    DialogShownIsNotAutoDismissable = true;
                    DialogContentHelper.Build(ViewModel.DeleteBatchItem, this, (s, be) =>
                    {
                        BatchViewModel.RemoveDryOffEvent(a.Item.EventId);
                        BindAddedAnimals();
                        EnableOrDisableLookupAndNext();
                    }, onDismiss: () =>
                    {
                        EnableInteraction();
                        DialogShownIsNotAutoDismissable = false;
                    }).Show();
                }
                else if (a.Command == _findAnimalAdapter.QuartersCommand)
                {
                    if (a.Item.StatusWithTreatment.IsEditable())
                    {
                        MakeQuartersDialog(a.Item);
                    }
                    else
                    {
                        EnableInteraction();
                    }
                }
                else
                {
                    EnableInteraction();
                }
            };
        }

        private void MakeQuartersDialog(DryOffEventViewModel initalState)
        {
            // Refuses to open while scanning is blocked, which includes a quarters dialog already
            // being open.
            if (EidScanningBlocked)
            {
                EnableInteraction();
                return;
            }

            _quartersDialogShown = true;
            // The positive button reads the four toggles, saves them against the row's event and
            // refreshes the list.
            _quartersDialog = DialogContentHelper.BuildWithView(BatchViewModel.QuartersDialogContent, Resource.Layout.ChooseQuarterDialog, this, (s, e) =>
            {
                var lf = ((Dialog)s).FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_lf_toggle_button).Checked;
                var rf = ((Dialog)s).FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_rf_toggle_button).Checked;
                var lr = ((Dialog)s).FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_lr_toggle_button).Checked;
                var rr = ((Dialog)s).FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_rr_toggle_button).Checked;

                BatchViewModel.UpdateQuarters(initalState.EventId, lf, rf, lr, rr);

                _findAnimalAdapter.SetData();
            }, onDismiss: () =>
            {
                EnableInteraction();
                _quartersDialogShown = false;
                _quartersDialog = null;
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.DryOff, "Quarters Manual", BatchViewModel.GetQuartersAnalyticsLabel(initalState.EventId));
            });

            _quartersDialog.Show();

            // The toggles are found after Show, once the dialog's content view exists, and are
            // then preset from the row's current quarters.
            var nf = _quartersDialog.FindViewById<Button>(Resource.Id.dryoff_choose_quarter_not_sure_button);
            var lf = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_lf_toggle_button);
            var rf = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_rf_toggle_button);
            var lr = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_lr_toggle_button);
            var rr = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.dryoff_choose_quarter_rr_toggle_button);

            lf.Checked = initalState.IsLFAffected;
            rf.Checked = initalState.IsRFAffected;
            lr.Checked = initalState.IsLRAffected;
            rr.Checked = initalState.IsRRAffected;

            // Not sure marks all four quarters as affected, saves them, refreshes the list and
            // closes the dialog.
            nf.Click += (s, e) =>
            {
                BatchViewModel.UpdateQuarters(initalState.EventId, true, true, true, true);
                _findAnimalAdapter.SetData();
                _quartersDialog.Dismiss();
            };
        }
    }
}
