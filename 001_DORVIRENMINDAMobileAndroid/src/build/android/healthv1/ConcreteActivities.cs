/*
 * Three Android screens in the health event flow. HealthChooseAnimalActivity builds a batch of
 * health events. Each lookup, whether from typed IDs, a keyboard action or an EID scan, goes
 * through FindAnimal, which either shows an error dialog or saves the animal to the event, adds it
 * to the batch through BatchViewModel, resets the entry fields and may open a quarters dialog.
 * Interaction is disabled when an action starts and re-enabled when it completes or its dialog is
 * dismissed. HealthEventDateActivity records the date and then opens animal selection, and
 * HealthEventGivenByActivity gets its view model from the IoC container and names the summary
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using Button = Android.Widget.Button;
using DORVIREN.MINDAMobile.Android.Activities.Health;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Screen where animals are added to, or removed from, the current health event batch, with
    /// optional per-animal quarter selection.
    /// </summary>
    [Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class HealthChooseAnimalActivity : ChooseAnimalActivity<BatchFindAnAnimalViewModel>
    {
        /// <summary>
        /// Lists BatchViewModel.RecentEvents and raises remove and quarters commands for each row.
        /// </summary>
        private DORVIREN.MINDAMobile.Android.Adapters.HealthFindAnimalListAdapter _findAnimalAdapter;
        /// <summary>
        /// True from the moment a quarters dialog is built until it is dismissed;
        /// EidScanningBlocked reads it, so scans cannot add animals behind an open dialog.
        /// </summary>
        private bool _quartersDialogShown;
        /// <summary>
        /// Kept so that OnPause and the dialog's Clear button can dismiss it; the dismiss callback
        /// sets it back to null.
        /// </summary>
        private AlertDialog _quartersDialog;

        public override string LookupTrackingLabel => "Health animal";

        public DiscardEventViewModel DiscardViewModel { get; set; }
        protected override string TAG => $"{MobileAppConstants.TAG} HealthChooseAnimalActivity";
        /// <summary>
        /// When true, Back is labelled "Delete" and pressing it asks whether to discard the batch;
        /// this never happens while editing.
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        protected override bool IsBatch => true;
        protected override Tab ApsTab => Tab.Health;
        protected override bool EidScanningBlocked => base.EidScanningBlocked || _quartersDialogShown;

        /// <summary>
        /// Android creates activities through a parameterless constructor, which the
        /// optional-parameter overload alone does not provide.
        /// </summary>
        public HealthChooseAnimalActivity() : this(Resource.Layout.health_choose_animal_activity)
        {
        }

        public HealthChooseAnimalActivity(int layout = Resource.Layout.health_choose_animal_activity) : base(layout)
        {
        }

        public Button RemoveAll => FindViewById<Button>(Resource.Id.removeAllCowsButton);
        public Button AddAnotherCow => FindViewById<Button>(Resource.Id.addAnotherCowButton);
        public Button QuartersSwitchButton => FindViewById<Button>(Resource.Id.QuartersSwitchButton);
        public Switch QuartersSwitch => FindViewById<Switch>(Resource.Id.QuartersSwitch);
        public ListView AddedAnimals => FindViewById<ListView>(Resource.Id.addedanimals_listview);

        public HealthBatchViewModel BatchViewModel { get; set; }

        /// <summary>
        /// False when there is no current batch, because null compared with true is false.
        /// </summary>
        protected bool HasEventsInBatch => Session.CurrentEventBatch?.Events.Any() == true;

        protected override bool HaveAnimalsOnEvent => HasEventsInBatch;
        public override bool ShowAddFromGroupButton { get { return true; } }
        
        /// <summary>
        /// &amp;&amp; binds tighter than ||: with empty fields, Next is allowed only if the batch
        /// has events; with filled fields, only if the quarters dialog setting is off. For example,
        /// with filled fields and quarters on, Next is false and the animal must be added with Add
        /// another cow.
        /// </summary>
        protected override bool CanNext => HasEventsInBatch && ViewModel.EmptyFields || !ViewModel.EmptyFields && !Settings.HealthShowQuartersDialogOnAdd;

        protected override void Initialise()
        {
            InitialiseAdapter();
            // A pending user edit is kept rather than overwritten by the event's stored animal.
            if (!userEdited)
            {
                ViewModel.LoadEventAnimal();
            }
            base.Initialise();

            Tag.EditorAction += OnEditorAction;
            BirthIdSequence.EditorAction += OnEditorAction;
            Eid.EditorAction += OnEditorAction;
            AhbIdSequence.EditorAction += OnEditorAction;

            // Asks for confirmation before clearing the batch; the last callback re-enables
            // interaction whichever way the dialog closes.
            RemoveAll.Click += (s, e) =>
            {
                DisableInteraction();
                DialogContentHelper.Build(
                        BatchViewModel.RemoveAnimalsDialog,
                        this,
                        (sender, args) =>
                        {
                            BatchViewModel.RemoveAll();
                            EnableOrDisableLookupAndNext();
                            BindAddedAnimals();
                        },
                        null,
                        EnableInteraction)
                    .Show();
            };
            AddAnotherCow.Click += (s, e) =>
            {
                DisableInteraction();
                // false keeps the user on this screen after the animal is added.
                FindAnimal(false);
            };
            // Toggling the switch raises CheckedChange below, so both controls share one handler.
            QuartersSwitchButton.Click += (s, e) => { QuartersSwitch.Toggle(); };
            QuartersSwitch.CheckedChange += (s, e) =>
            {
                // The setting decides whether a quarters dialog opens after each add and feeds
                // into CanNext, hence the re-evaluation below.
                Settings.HealthShowQuartersDialogOnAdd = e.IsChecked;
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health,
                    "Quarters Toggled",
                    e.IsChecked ? "On" : "Off");
                EnableOrDisableLookupAndNext();
            };

            AddedAnimals.ItemClick += (sender, e) => { HideKeyboard(CurrentFocus); };
            AddedAnimals.ScrollStateChanged += (o, e) =>
            {
                HideKeyboard(CurrentFocus);
            };

            BatchViewModel.SetOriginalTreatment();

            // An animal chosen on a lookup screen is added to the batch as soon as this screen
            // opens, and its quarters dialog is shown at once if the setting is on.
            if (ViewModel.IsEventFromLookup && ViewModel.Event is HealthEvent shouldShowQuartersDialog && !IsEdit)
            {
                BatchViewModel.AddEventToBatch();

                if (Settings.HealthShowQuartersDialogOnAdd)
                {
                    MakeQuartersDialog(HealthBatchViewModel.MakeViewModelForEvent(shouldShowQuartersDialog), true);
                }
            }
        }

        /// <summary>
        /// The adapter re-reads RecentEvents on the UI thread, and Back's label follows
        /// ShowDiscardDialog, which depends on the event count.
        /// </summary>
        void BindAddedAnimals()
        {
            SafeRunOnUiThread(() =>
            {
                _findAnimalAdapter.SetData();
                Back.Text = ShowDiscardDialog ? "Delete" : "Back";
            });
        }

        /// <summary>
        /// A keyboard action in any ID field starts a lookup. It is ignored while another action is
        /// running or when every field is empty.
        /// </summary>
        protected virtual void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (!InteractionEnabled || ViewModel.EmptyFields)
                return;

            DisableInteraction();
            FindAnimal(false);
        }

        protected override void OnResume()
        {
            // Defaults must be applied before the list and labels are rebound.
            SetDefaults();
            BindAddedAnimals();
            base.OnResume();
        }

        protected override void OnPause()
        {
            // A dialog left open would outlive the paused window; clearing the reference keeps
            // later code from using it.
            _quartersDialog?.Dismiss();
            _quartersDialog = null;
            base.OnPause();
        }

        protected virtual void SetDefaults()
        {
            // Scope is restored from the last used value unless a lookup just set it. The flag is
            // then cleared, so the next resume restores it.
            if (!ViewModel.HasComeFromLookup)
            {
                ViewModel.Scope = ViewModel.LastUsedScope;
            }

            QuartersSwitch.Checked = Settings.HealthShowQuartersDialogOnAdd;

            ViewModel.HasComeFromLookup = false;

            ViewModel.SetDefaults(true, userEdited, string.Empty);
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();
            // Clearing the flag lets Initialise reload the event animal next time.
            userEdited = false;
            // With nothing typed and animals already batched, the lookup is skipped and the flow
            // moves on.
            if (ViewModel.EmptyFields && HasEventsInBatch)
            {
                GoToNextScreen();
                return;
            }
            base.NextButton_Click(sender, e);
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();

            // Confirming deletes the saved batch and closes the screen; dismissing re-enables
            // interaction.
            if (ShowDiscardDialog)
            {
                //Ok, we asked to finish.
                //Show the opportunity to ditch the data
                SafeRunOnUiThread(() =>
                {
                    DialogContentHelper.Build(
                            DiscardViewModel.BackDiscardConfirmationDialog,
                            this,
                            (s, e) =>
                            {
                                DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                                BatchViewModel.RemoveSavedEventBatch();
                                Finish();
                            },
                            null,
                            EnableInteraction)
                        .Show();
                });
            }
            else
            {
                base.BackButton_Click(sender, eventArgs);
            }
        }

        protected override void SaveAnimalToEvent()
        {
            // The base class stores the found animal on the event before it is added to the batch.
            base.SaveAnimalToEvent();

            ProceedToAdd();
        }

        private void ProceedToAdd()
        {
            // Reads the event after it is updated, but before the batch add and the reset of
            // defaults, so the quarters dialog refers to the animal just added.
            ViewModel.UpdateEvent();

            var shouldShowQuartersDialog = ViewModel.Event as HealthEvent;
            BatchViewModel.AddEventToBatch();

            ViewModel.Scope = ViewModel.LastUsedScope;

            // Clears the entry fields ready for the next animal, and the UI is then re-synced to
            // them.
            ViewModel.SetDefaults(false, false, string.Empty);
            ResetUIToViewModel();

            EnableOrDisableLookupAndNext();
            UpdateScopeView(true);
            BindAddedAnimals();

            // While the quarters dialog is open, interaction stays disabled; its dismiss callback
            // re-enables it.
            if (Settings.HealthShowQuartersDialogOnAdd && shouldShowQuartersDialog != null)
            {
                MakeQuartersDialog(HealthBatchViewModel.MakeViewModelForEvent(shouldShowQuartersDialog), true);
            }
            else
            {
                EnableInteraction();
            }
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            // DidPerformScan decides whether this scan is acted on at all.
            if (!DidPerformScan(e.Eid))
                return;

            // The lookup touches views, so it is marshalled to the UI thread.
            SafeRunOnUiThread(() =>
            {
                ViewModel.EidWasScanned = true;
                FindAnimal(false);
            });
        }


        protected override void FindAnimal(bool shouldNext = true)
        {
            // GetPrimaryErrorResult picks one error from the result using PrioritisedErrorResults;
            // null means the animal can be added.
            var findAnimalResult = ViewModel.GetFindAnimalResult();
            var errorCode = GetPrimaryErrorResult(findAnimalResult);

            if (errorCode != null)
            {
                // IsDialogDismissable always returns true here, so this sets the flag to false.
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(errorCode.Value);
                
                if (errorCode == FindCowResult.DuplicateEvent)
                {
                    //This is a "non result" for this screen
                    var exception = new Exception("Got a DuplicateEvent result but that's not possible!");
                    LogHelper.Error("HealthChooseAnimalActivity", exception);
                }
                else
                {
                    // Captured so the dismiss callback clears the flag only if this dialog is
                    // still the current FindAnimalDialog, and not when a newer one has replaced
                    // it.
                    AlertDialog thisDialog = null;
                    
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(errorCode.Value), this, null, null, () =>
                    {
                        EnableInteraction();
                        if (thisDialog == FindAnimalDialog)
                        {
                            DialogShownIsNotAutoDismissable = false;
                        }    
                    });
                
                    thisDialog = FindAnimalDialog;
                }

                FindAnimalDialog.Show();

                return;
            }

            
            // After saving, ProceedToAdd resets the fields, so by default the user stays here
            // unless shouldNext is true.
            SaveAnimalToEvent();
            if (shouldNext)
                GoToNextScreen();
        }

        /// <summary>
        /// Every find result dialog on this screen may be dismissed automatically.
        /// </summary>
        protected override bool IsDialogDismissable(FindCowResult result)
        {
            return true;
        }

        /// <summary>
        /// Mirrors DisableInteraction; RemoveAll and AddAnotherCow are set again from batch and
        /// field state instead of just being enabled.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            AddFromGroupButton.Enabled = true;
            EnableOrDisableLookupAndNext();
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            AddFromGroupButton.Enabled = false;
            RemoveAll.Enabled = false;
            AddAnotherCow.Enabled = false;
        }

        protected override void EnableOrDisableLookupAndNext()
        {
            base.EnableOrDisableLookupAndNext();

            // RemoveAll needs at least one batched event, and AddAnotherCow needs something typed
            // in the fields.
            RemoveAll.Enabled = InteractionEnabled && HasEventsInBatch;
            AddAnotherCow.Enabled = InteractionEnabled && !ViewModel.EmptyFields;

            // When editing, Back is disabled while the batch is empty.
            if (IsEdit)
            {
                Back.Enabled = InteractionEnabled && HasEventsInBatch;
            }
        }

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                var results = new List<FindCowResult>
                {
                    FindCowResult.AlreadyInBatch,
                };
                // AlreadyInBatch is appended after the base list, so it ranks below every base
                // error.
                return base.PrioritisedErrorResults.Concat(results).ToList();
            }
        }

        protected override void GoToNextScreen()
        {
            // Logs whether the quarters switch was on when the animal list was finished.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Animals Finished - Quarters", $"Quarters {(QuartersSwitch.Checked ? "On" : "Off")}");
            
            base.GoToNextScreen();
            
            // When editing, the screen closes and returns to the caller; otherwise the diagnosis
            // screen opens next.
            if (IsEdit)
            {
                Finish();
                return;
            }

            var intent = new Intent(this, typeof(EnterDiagnosisActivity));
            StartActivity(intent);
        }

        protected void InitialiseAdapter()
        {
            // The adapter is given a function, not a list, so each SetData call reads the batch's
            // current events.
            AddedAnimals.Adapter = _findAnimalAdapter = new HealthFindAnimalListAdapter(this, () => BatchViewModel.RecentEvents);
            _findAnimalAdapter.CommandInvoked += (sender, e) => 
            {
                // Commands arriving while another action is running are ignored.
                if (!InteractionEnabled)
                    return;

                DisableInteraction();
                switch (e.Command)
                {
                    // Rows whose status is not editable cannot be removed; interaction is
                    // re-enabled and nothing else happens.
                    case var commandRemove when commandRemove == _findAnimalAdapter.RemoveCommand:
                        //Can only remove editable events
                        if (!e.Item.Status.IsEditable())
                        {
                            EnableInteraction();
                            return;
                        }

                        // The confirmation dialog must not be closed automatically; its dismiss
                        // callback clears this flag again.
                        DialogShownIsNotAutoDismissable = true;
                        DialogContentHelper.Build(ViewModel.DeleteBatchItem, this, (s, be) =>
                        {
                            BatchViewModel.RemoveHealthEvent(e.Item.EventId);

                            if (IsEdit)
                            {
                                // If we're editing a diagnosis, we need to ensure that any
                                // animals without a set treatment get the remaining treatments. 
                                BatchViewModel.ReapplyMissingTreatments();

                                // PHMP-1814
                                // If we have just removed the last animal (Event.Animal === null)
                                // and not saved or changed any other info, then opening the page
                                // up again will incorrectly show a Not Valid dialog.
                                // So, only update Event.Animal to be null if there is an Event.Animal
                                // so the save down the line will trigger.
                                if (ViewModel.Animal != null)
                                {
                                    ViewModel.UpdateEvent();
                                }
                                
                            }

                            BindAddedAnimals();
                            EnableOrDisableLookupAndNext();
                        }, null, () => { EnableInteraction(); DialogShownIsNotAutoDismissable = false; }).Show(); 
                        break;
                    case var commandQuarters when commandQuarters == _findAnimalAdapter.QuartersCommand:
                        if (e.Item.Status.IsEditable())
                        {
                            // false marks the dialog as opened by hand, which is reflected in the
                            // analytics label.
                            MakeQuartersDialog(e.Item, false);
                        }
                        else
                        {
                            EnableInteraction();
                        }
                        break;
                    default:
                        EnableInteraction();
                        break;
                }
            };
        }

        /// <summary>
        /// Opens the four-quarter selector for one event. If scanning is blocked, including when a
        /// quarters dialog is already open, interaction is restored and nothing is shown.
        /// </summary>
        private void MakeQuartersDialog(HealthEventViewModel initalState, bool startedAutomatically)
        {
            if (EidScanningBlocked)
            {
                EnableInteraction();
                return;
            }
            _quartersDialogShown = true;
            
            _quartersDialog = DialogContentHelper.BuildWithView(BatchViewModel.QuartersDialogContent, Resource.Layout.DialogQuartersContent, this,
                (s, e) =>
                {
                    // On confirm, the four toggle states are read from the dialog and written to
                    // the event identified by initalState.EventId.
                    var dialog = (AlertDialog) s;
                    var lf = dialog.FindViewById<ToggleButton>(Resource.Id.LFToggleButton).Checked;
                    var rf = dialog.FindViewById<ToggleButton>(Resource.Id.RFToggleButton).Checked;
                    var lr = dialog.FindViewById<ToggleButton>(Resource.Id.LRToggleButton).Checked;
                    var rr = dialog.FindViewById<ToggleButton>(Resource.Id.RRToggleButton).Checked;
                    BatchViewModel.UpdateQuarters(initalState.EventId, lf, rf, lr, rr, false);
                    _findAnimalAdapter.SetData();
                },
                null,
                () =>
                {
                    // Runs on every dismissal, including after Clear and OnPause. It releases the
                    // scan block, drops the reference and logs whether the dialog opened
                    // automatically.
                    EnableInteraction();
                    _quartersDialogShown = false;
                    _quartersDialog = null;
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health,
                        "Quarters " + (startedAutomatically ? "Auto" : "Manual"),
                        BatchViewModel.GetQuartersAnalyticsLabel(initalState.EventId));
                });

            // The toggles are set only after Show, because an AlertDialog's custom view is not
            // inflated until it is shown.
            _quartersDialog.Show();
            _quartersDialog.FindViewById<ToggleButton>(Resource.Id.LFToggleButton).Checked = initalState.IsLFAffected;
            _quartersDialog.FindViewById<ToggleButton>(Resource.Id.RFToggleButton).Checked = initalState.IsRFAffected;
            _quartersDialog.FindViewById<ToggleButton>(Resource.Id.LRToggleButton).Checked = initalState.IsLRAffected;
            _quartersDialog.FindViewById<ToggleButton>(Resource.Id.RRToggleButton).Checked = initalState.IsRRAffected;
            // Clear passes true for all four quarters and then closes the dialog without the
            // confirm callback.
            _quartersDialog.FindViewById<Button>(Resource.Id.ClearButton).Click += (s, e) =>
            {
                BatchViewModel.UpdateQuarters(initalState.EventId, true, true, true, true, false);
                _findAnimalAdapter.SetData();
                _quartersDialog.Dismiss();
            };
        }
    }

    [Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HealthEventDateActivity : PickDateActivity
    {
        public HealthDateViewModel HealthViewModel { get; set; }

        /// <summary>
        /// Interaction stays disabled during the move to the next screen.
        /// </summary>
        protected override void GoToNextScreen()
        {
            DisableInteraction();
            // Notifies the view model of the date before leaving the screen.
            ViewModel.EventDateChanged();

            // When editing, the base class decides where to go; in a new event the animal
            // selection screen follows.
            if (IsEdit)
            {
                base.GoToNextScreen();
                return;
            }

            StartActivity(new Intent(ApplicationContext, typeof(HealthChooseAnimalActivity)));
        }

        private void MoveFirstDoseDateAndContinue(object s, DialogClickEventArgs de)
        {
            ViewModel.UpdateEvent();
            
            HealthViewModel.MoveFirstDoseDateToEventDate(ViewModel.Date);
            
            GoToNextScreen();
        }
    }

    /// <summary>
    ///     Health event given by screen.
    ///     Redfined with a type to work around xamarin issues.
    /// </summary>
    [Activity(
        Label = "Given by",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public sealed class HealthEventGivenByActivity : AbstractEventGivenByActivity<HealthEvent>
    {
        /// <summary>
        /// Each instance resolves its own view model from the IoC container.
        /// </summary>
        public HealthEventGivenByActivity()
            : base(IoC.Get<HealthEventGivenByViewModel>())
        {
        }

        /// <summary>
        /// The summary screen that opens next from the base flow.
        /// </summary>
        public override Type SummaryNextScreenType()
        {
            return typeof(HealthSummaryActivity);
        }
    }
}
