/*
 * Lets the user pick animals from a list of unassigned EIDs, narrowing it by a typed EID or a
 * three-part birth ID, or by scanning with a wand. The user then either goes on to the location
 * step or closes the screen when editing. Text edits flow through IdentifierChanged into the view
 * model. ApplyFilter rebuilds the filtered list, and the adapter reads that list through a
 * delegate whenever SetData runs. InteractionEnabled gates taps, next, back and scans: each action
 * disables it and re-enables it when done or when its dialog is dismissed. In holding-pen edit
 * mode, picking an animal hands it to the view model and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

using KeyEventArgs = Android.Views.View.KeyEventArgs;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animals", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class NaitOnlyRegisterAnimalsActivity : WorkflowStepBaseActivity
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRegisterAnimalsActivity)}";
        /// <summary>
        /// While true, each scope change made through the radio buttons is also saved by
        /// SetLastUsedAssignEidScope. Nothing in this class sets it to false.
        /// </summary>
        private bool _userChangedScopeBar = true;
        public NaitOnlyRegisterAnimalsViewModel ViewModel { get; set; }
        protected override string ScreenTitle => "Animals";
        /// <summary>
        /// These view properties call FindViewById on every access instead of caching the view.
        /// </summary>
        public EditText Eid => FindViewById<EditText>(Resource.Id.RegisterAnimalsEid);
        public EditText BirthIdPrefix => FindViewById<EditText>(Resource.Id.RegisterAnimalsBirthIdPrefix);
        public EditText BirthIdYear => FindViewById<EditText>(Resource.Id.RegisterAnimalsBirthIdYear);
        public EditText BirthIdSequence => FindViewById<EditText>(Resource.Id.RegisterAnimalsBirthIdSequence);
        public RadioButton ScopeEid => FindViewById<RadioButton>(Resource.Id.RegisterAnimalsEidTypeButton);
        public RadioButton ScopeBirthId => FindViewById<RadioButton>(Resource.Id.RegisterAnimalsBirthIdTypeButton);
        public LinearLayout LayoutEid => FindViewById<LinearLayout>(Resource.Id.RegisterAnimalsEidLayout);
        public LinearLayout LayoutBirthId => FindViewById<LinearLayout>(Resource.Id.RegisterAnimalsBirthIdLayout);
        public TextView EidCounter => FindViewById<TextView>(Resource.Id.RegisterAnimalsEidCounter);
        public ListView UnassignedEidsList => FindViewById<ListView>(Resource.Id.RegisterAnimalsListView);
        public TextView NoAvailableEidsText => FindViewById<TextView>(Resource.Id.RegisterAnimalsNoAvailableEidsText);
        public TextView UnassignedEidsListHeader => FindViewById<TextView>(Resource.Id.RegisterAnimalsListHeader);
        public LinearLayout UnassignedEidsListLayout => FindViewById<LinearLayout>(Resource.Id.RegisterAnimalsListLayout);
        /// <summary>
        /// While true, EidScanned drops incoming scans, so a dialog that needs an explicit answer
        /// is not replaced by a new scan result. It is set for the discard dialog and the
        /// not-in-tag-bucket dialog, and cleared in their dismiss callbacks.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; private set; }
        /// <summary>
        /// Holds the dialog shown for the latest scan result, so that CloseDialog can dismiss it
        /// when the next non-ignored result arrives.
        /// </summary>
        public AlertDialog FindAnimalDialog { get; private set; }

        /// <summary>
        /// Scanning stays blocked while IsResolvingEidScan is set. CloseDialog clears it once a
        /// scan result other than Ignore arrives.
        /// </summary>
        protected override bool EidScanningBlocked => IsResolvingEidScan;
        protected override bool ShowWandStatusBanner => true;
        public string NextButtonLabel => IsEdit ? "Done" : "Next";

        private NaitOnlyUnassignedEidListAdapter _adapter;

        /// <summary>
        /// The row found for the most recent scanned EID. The dialog callbacks act on it, and
        /// ScrollToSelectedRow clears it once the list has scrolled to it.
        /// </summary>
        public NaitOnlyUnassignedEidViewModel ListScrollItem { get; private set; }

        /// <summary>
        /// Set while ResetUIToViewModel writes view-model values into the text boxes. This stops
        /// IdentifierChanged from copying them straight back and refiltering.
        /// </summary>
        private bool preventTextChangedTrigger;
        protected AlertDialog? CurrentDialog;

        public NaitOnlyRegisterAnimalsActivity() : base(Resource.Layout.activity_register_animals)
        {
        }

        protected override void Initialise()
        {
            // The first sync happens before ViewModel.Initialise. The second sync, further down,
            // pushes the initialised values into the fields.
            ResetUIToViewModel();

            ViewModel.Initialise();
            base.Initialise();
            Title = ViewModel.Title;

            UnassignedEidsListHeader.Text = ViewModel.ListHeader;
            Next.Click += NextButton_Click;

            // Keeps the selected-count badge in step with any selection change the view model
            // reports.
            ViewModel.ChecksChanged += (s, e) =>
            {
                UpdateAnimalsSelectedText();
            };

            EidCounter.Visibility = ViewStates.Gone;

            // Wired before the uppercase and IdentifierChanged handlers below, so on each prefix
            // edit its length check runs first.
            SetupBirthIdInputAutofocus();

            FindViewById<Button>(Resource.Id.buttonRightLabel).Text = NextButtonLabel;

            // Setting Text raises TextChanged again. The second pass finds the text already
            // uppercase and stops, so for example "ab" becomes "AB" in one extra pass with the
            // cursor at the end.
            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                // Convert text to uppercase only if it's not already uppercase
                if (BirthIdPrefix.Text != BirthIdPrefix.Text.ToUpper())
                {
                    BirthIdPrefix.Text = BirthIdPrefix.Text.ToUpper();
                    BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length); // Reset cursor to end
                }
            };

            // Writes only when the text differs. IdentifierChanged copies the text box back into
            // ViewModel.BirthIdPrefix, so writing unconditionally could keep the two updating each
            // other. A null prefix is treated as empty.
            ViewModel.BirthIdPrefixValueChanged += (s, e) =>
            {
                var prefix = ViewModel.BirthIdPrefix ?? string.Empty;
                if ((BirthIdPrefix.Text ?? string.Empty) != prefix)
                {
                    BirthIdPrefix.Text = prefix;
                    BirthIdPrefix.SetSelection(prefix.Length);
                }
            };

            // All four inputs share one handler, so any keystroke updates the view model and
            // refilters the list.
            BirthIdPrefix.TextChanged += IdentifierChanged;
            BirthIdYear.TextChanged += IdentifierChanged;
            BirthIdSequence.TextChanged += IdentifierChanged;
            Eid.TextChanged += IdentifierChanged;

            // Setting Checked on either button, including from UpdateScopeView, raises these
            // events again. ToggleViews only refreshes the screen when the scope actually changes.
            ScopeEid.CheckedChange += (s, e) =>
            {
                ToggleViews();
            };

            ScopeBirthId.CheckedChange += (s, e) =>
            {
                ToggleViews();
            };

            Eid.EditorAction += (sender, e) =>
            {
                // This is triggered when the done or next button on the keyboard is pressed
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    if (ViewModel.CanNext)
                    {
                        Next.PerformClick();
                    }
                }
            };

            // Creates _adapter, which UpdateUIState uses, so this call must come before
            // UpdateUIState below.
            InitialiseList();
            UpdateAnimalsSelectedText();
            // Runs again after ViewModel.Initialise, so the fields show the initialised values
            // without triggering IdentifierChanged.
            ResetUIToViewModel();

            UpdateScopeView();
            UpdateUIState();
        }

        private void UpdateAnimalsSelectedText()
        {
            // The badge is updated through SafeRunOnUiThread because this method is also called
            // from the view model's ChecksChanged event.
            SafeRunOnUiThread(() =>
            {
                var selectedBadge = FindViewById<TextView>(Resource.Id.RegisterAnimalsSelectedBadge);

                // Override the badge text color if the holding pen is being edited
                if (IsEditingHoldingPenEvent)
                {
                    selectedBadge.SetTextColor(this.ApplicationContext.Resources.GetColor(Resource.Color.dark_grey));
                }
                else
                {
                    selectedBadge.SetTextColor(this.ApplicationContext.Resources.GetColor(Resource.Color.pink));
                }

                var badgeLabel = FindViewById<TextView>(Resource.Id.RegisterAnimalsSelectedBadgeLabel);
                badgeLabel.Text = ViewModel.SelectedAnimalLabel;
                selectedBadge.Text = ViewModel.SelectedEidCount;
            });
        }

        private void InitialiseList()
        {
            // The adapter receives a delegate rather than a list, so each SetData call reads
            // whatever FilteredUnassignedEidList holds after the latest ApplyFilter.
            _adapter = new NaitOnlyUnassignedEidListAdapter(this, () => ViewModel.FilteredUnassignedEidList, IsEditingHoldingPenEvent);
            UnassignedEidsList.Adapter = _adapter;

            // Scrolling the list moves focus away from the text boxes and hides the keyboard.
            UnassignedEidsList.ScrollStateChanged += (s, e) =>
            {
                ClearFocus();
            };

            _adapter.CommandInvoked += (sender, e) =>
            {
                var vm = e.Item;
                if (vm == null)
                {
                    return;
                }

                var adapter = this._adapter;
                if (e.Command == adapter.CheckedChangedCommand)
                {
                    // Ignores taps while another action is in progress. Interaction is re-enabled
                    // at the end of this branch.
                    if (!InteractionEnabled)
                    {
                        return;
                    }
                    DisableInteraction();

                    vm.Selected = !vm.Selected;

                    // If the tapped row is the last scanned EID, the retoggle is logged. Clearing
                    // LastEidScanned afterwards means later taps on that row are not logged again.
                    if (ViewModel.LastEidScanned == vm.EidText)
                    {
                        ViewModel.LogScannedAnimalRetoggled();
                    }

                    // clear the LastEidScanned so it is not accidently triggered again
                    ViewModel.LastEidScanned = null;

                    // SetData then redraws the rows with the updated selection.
                    ViewModel.ToggleSelection(vm, IsEditingUnsent);
                    _adapter.SetData();
                    EnableInteraction();
                }

                // This command is only acted on while editing a holding-pen event. Interaction is
                // left disabled because SelectHoldingPenEditAnimal closes the screen.
                if (e.Command == adapter.AnimalSelectedCommand)
                {
                    if (!IsEditingHoldingPenEvent)
                    {
                        return;
                    }
                    if(!InteractionEnabled)
                    {
                        return;
                    }

                    DisableInteraction();

                    SelectHoldingPenEditAnimal(vm);
                }
            };
        }

        /// <summary>
        /// Passes the chosen animal to the view model and closes this screen.
        /// </summary>
        private void SelectHoldingPenEditAnimal(NaitOnlyUnassignedEidViewModel item)
        {
            ViewModel.HoldingPenEditSelectAnimal(item);
            Finish();
        }

        /// <summary>
        /// Re-initialises the view model each time the screen resumes, then syncs the fields,
        /// buttons and list to it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            ViewModel.Initialise();

            ResetUIToViewModel();
            UpdateUIState();
        }

        /// <summary>
        /// While ResetUIToViewModel is writing the fields, only the navigation buttons are
        /// refreshed.
        /// </summary>
        private void IdentifierChanged(object? sender, EventArgs e)
        {
            if (!preventTextChangedTrigger)
            {
                UpdateViewModelFromUI();
                UpdateUIState();
            }

            UpdateNavigationButtons();
        }

        /// <summary>
        /// ApplyFilter must run before SetData so the adapter redraws the filtered list. If the
        /// list is empty, the view model's message replaces the list.
        /// </summary>
        private void UpdateUIState()
        {
            UpdateNavigationButtons();

            ViewModel.ApplyFilter();
            _adapter.SetData();

            if (ViewModel.FilteredUnassignedEidList.Any())
            {
                NoAvailableEidsText.Visibility = ViewStates.Gone;
                UnassignedEidsListLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                NoAvailableEidsText.Text = ViewModel.NoAvailableEIDText;
                NoAvailableEidsText.Visibility = ViewStates.Visible;
                UnassignedEidsListLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// All four fields are copied on every change, including those in the hidden scope's
        /// layout.
        /// </summary>
        protected void UpdateViewModelFromUI()
        {
            ViewModel.BirthIdPrefix = BirthIdPrefix.Text;
            ViewModel.BirthIdSequence = BirthIdSequence.Text;
            ViewModel.BirthIdYear = BirthIdYear.Text;
            ViewModel.Eid = Eid.Text;
        }

        /// <summary>
        /// The guard flag is cleared right after the writes, so edits the user makes later reach
        /// the view model again.
        /// </summary>
        protected void ResetUIToViewModel()
        {
            preventTextChangedTrigger = true;
            BirthIdPrefix.Text = ViewModel.BirthIdPrefix;
            BirthIdYear.Text = ViewModel.BirthIdYear;
            BirthIdSequence.Text = ViewModel.BirthIdSequence;
            Eid.Text = ViewModel.Eid;
            preventTextChangedTrigger = false;

            UpdateNavigationButtons();
            UpdateAnimalsSelectedText();
        }

        /// <summary>
        /// Typing a 4-character prefix such as "ABCD" fires Done and moves focus to the year. A
        /// 2-character year such as "24" then moves focus to the sequence.
        /// </summary>
        private void SetupBirthIdInputAutofocus()
        {
            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                if (BirthIdPrefix.Text.Length == 4)
                {
                    BirthIdPrefix.OnEditorAction(ImeAction.Done);
                }
            };

            BirthIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    BirthIdYear.RequestFocus();
                }
            };

            BirthIdYear.TextChanged += (sender, e) =>
            {
                if (BirthIdYear.Text.Length == 2)
                {
                    BirthIdYear.OnEditorAction(ImeAction.Done);
                }
            };

            BirthIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    BirthIdSequence.RequestFocus();
                }
            };

            BirthIdYear.KeyPress += (sender, e) =>
            {
                // Leaving Handled false lets the EditText still process the key. Key-up events are
                // skipped so that each press acts once.
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up)
                {
                    return;
                }

                // Backspace in an empty year field removes the prefix's last character and moves
                // back to it. For example "ABCD" becomes "ABC", which is under 4 characters, so
                // focus does not jump forward again.
                if (e.KeyCode == Keycode.Del
                    && BirthIdYear.SelectionStart == 0
                    && string.IsNullOrEmpty(BirthIdYear.Text))
                {

                    if (BirthIdPrefix.Text.Length > 0)
                    {
                        BirthIdPrefix.Text = BirthIdPrefix.Text.Remove(BirthIdPrefix.Text.Length - 1);
                    }

                    BirthIdPrefix.RequestFocus();
                    BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                }
            };

            BirthIdSequence.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up)
                {
                    return;
                }

                // Works the same way one field back: "24" becomes "2", which is under 2
                // characters, so the year does not auto-advance.
                if (e.KeyCode == Keycode.Del
                    && BirthIdSequence.SelectionStart == 0
                    && string.IsNullOrEmpty(BirthIdSequence.Text))
                {

                    if (BirthIdYear.Text.Length > 0)
                    {
                        BirthIdYear.Text = BirthIdYear.Text.Remove(BirthIdYear.Text.Length - 1);
                    }

                    BirthIdYear.RequestFocus();
                    BirthIdYear.SetSelection(BirthIdYear.Text.Length);
                }
            };
        }

        private void ToggleViews()
        {
            SafeRunOnUiThread(() =>
            {
                // The scope is read before it is reassigned so the change check below can compare
                // the two. If neither button is checked, the scope stays as it was.
                var currentScope = ViewModel.Scope;

                if (ScopeBirthId.Checked)
                {
                    ViewModel.Scope = AssignEidScope.BirthId;
                }
                else if (ScopeEid.Checked)
                {
                    ViewModel.Scope = AssignEidScope.Eid;
                }

                if (_userChangedScopeBar)
                {
                    ViewModel.SetLastUsedAssignEidScope();
                }

                // The layout, focus and list are refreshed only on a real scope change. The
                // repeated CheckedChange events from UpdateScopeView fall through here.
                if (currentScope != ViewModel.Scope)
                {
                    UpdateScopeView();
                    ClearFocus();
                    UpdateUIState();
                }
            });
        }

        /// <summary>
        /// Shows only the layout for the current scope, highlights its button and sets both
        /// buttons' Checked state to match the view model.
        /// </summary>
        protected void UpdateScopeView()
        {
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.Scope == AssignEidScope.BirthId)
                {
                    LayoutBirthId.Visibility = ViewStates.Visible;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.s_checkbox_white_pink_text_color));
                    ScopeBirthId.Checked = true;
                }
                else
                {
                    LayoutBirthId.Visibility = ViewStates.Gone;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.dark_grey));
                    ScopeBirthId.Checked = false;
                }

                if (ViewModel.Scope == AssignEidScope.Eid)
                {
                    LayoutEid.Visibility = ViewStates.Visible;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.s_checkbox_white_pink_text_color));
                    ScopeEid.Checked = true;

                    // The hint is built from HTML so it renders in a smaller font.
                    Eid.HintFormatted = global::Android.Text.Html.FromHtml("<small><small> Find EID </small></small>");
                }
                else
                {
                    LayoutEid.Visibility = ViewStates.Gone;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.dark_grey));
                    ScopeEid.Checked = false;
                }
            });
            // Runs after the UI work has been queued, outside SafeRunOnUiThread.
            UpdateNavigationButtons();
        }

        /// <summary>
        /// Moving focus to a radio button takes it away from the text fields before the keyboard is
        /// hidden.
        /// </summary>
        private void ClearFocus()
        {
            ScopeEid.RequestFocus();
            HideKeyboard(ScopeEid);
        }

        private void UpdateNavigationButtons()
        {
            // This page is displayed from the Holding Pen so we don't need any navigation buttons.
            if (IsEditingHoldingPenEvent)
            {
                Next.Visibility = ViewStates.Invisible;
            }

            // Back reads "Discard" only when editing an event outside the holding pen and the view
            // model reports changes it can discard.
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
            Back.Text = (!IsEditingHoldingPenEvent && IsEdit && ViewModel.CanDiscardChanges())
                ? "Discard" : "Back";
        }

        /// <summary>
        /// Next.Enabled depends on InteractionEnabled, so the buttons are refreshed whenever
        /// interaction comes back.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateNavigationButtons();
        }

        private void NextButton_Click(object? sender, EventArgs eventArgs)
        {
            // Checked again here because the keyboard path calls PerformClick regardless of the
            // button's state.
            if (!InteractionEnabled || !ViewModel.CanNext)
            {
                return;
            }

            DisableInteraction();

            // The event is updated before both exits. Interaction is not re-enabled, because the
            // screen either closes or starts NaitOnlyCurrentLocationActivity.
            ViewModel.UpdateEvent();

            if (IsEdit)
            {
                Finish();
                return;
            }

            var intent = new Intent(this, typeof(NaitOnlyCurrentLocationActivity));
            StartActivity(intent);
        }

        protected override void BackButton_Click(object? sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // When editing with nothing to discard, a non-holding-pen edit still calls
            // DiscardChanges before closing. Otherwise a confirmation dialog is shown, and its
            // dismiss callback re-enables interaction.
            if (IsEdit)
            {
                if (!ViewModel.CanDiscardChanges())
                {
                    // Discard the register animals changes if we are not edting the holding pen
                    if (!IsEditingHoldingPenEvent)
                    {
                        ViewModel.DiscardChanges();
                    }
                    Finish();
                    return;
                }

                // Set before the dialog opens, so scans are ignored while it is showing.
                DialogShownIsNotAutoDismissable = true;
                CurrentDialog = DialogContentHelper.Build(
                    ViewModel.DiscardDialog,
                    this,
                    (s, args) =>
                    {
                        ViewModel.DiscardChanges();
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

            Finish();
        }

        protected override void EidScanned(object? sender, EidScannedEventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                // Scans are dropped entirely while a dialog that needs an answer is open.
                if (DialogShownIsNotAutoDismissable)
                {
                    return;
                }

                DisableInteraction();

                // The view model classifies the scanned EID, and the result chooses the response
                // below.
                var result = ViewModel.ScanToEid(e.Eid);
                RespondToScanResult(result, e.Eid);
            });
        }

        protected void RespondToScanResult(NaitOnlyScanResult result, string eid)
        {
            // Any result other than Ignore dismisses the previous scan dialog and clears
            // IsResolvingEidScan.
            if (result != NaitOnlyScanResult.Ignore)
            {
                // CloseDialog will change the view to allow user input
                CloseDialog();
            }

            switch (result)
            {
                // The EID is already selected, so the user is asked to confirm. In holding-pen
                // edit, confirming opens that animal; otherwise, confirming deselects it.
                // Dismissing the dialog re-enables interaction.
                case NaitOnlyScanResult.Checked:
                case NaitOnlyScanResult.DuplicateChecked:

                    // Show the dialog to check if the user wants to de-select the eid
                    ListScrollItem = ViewModel.SearchScannedEid(eid);

                    if (IsEditingHoldingPenEvent)
                    {
                        FindAnimalDialog = DialogContentHelper.Build(
                            ViewModel.AlreadySelectedDialog,
                            this,
                            (s, evt) =>
                            {
                                // Select specific animal from the holding pen to perform operations
                                SelectHoldingPenEditAnimal(ListScrollItem);
                            },
                            null,
                            () =>
                            {
                                EnableInteraction();
                            });
                    }
                    else
                    {
                        FindAnimalDialog = DialogContentHelper.Build(
                            ViewModel.EidUncheckDialog,
                            this,
                            (s, evt) =>
                            {
                                // A duplicate result also logs the retoggle, then the list is
                                // refiltered and scrolled to the row.
                                ViewModel.ToggleEidSelection(ListScrollItem, IsEditingUnsent);
                                if (result == NaitOnlyScanResult.DuplicateChecked)
                                {
                                    ViewModel.LogScannedAnimalRetoggled();
                                }
                                UpdateUIState();
                                ScrollToSelectedRow();
                            },
                            null,
                            () =>
                            {
                                EnableInteraction();
                            });
                    }

                    FindAnimalDialog.Show();
                    break;

                // The EID is not yet selected, so it is toggled at once with no dialog, and
                // interaction is re-enabled first.
                case NaitOnlyScanResult.Unchecked:
                case NaitOnlyScanResult.DuplicateUnchecked:

                    EnableInteraction();

                    // Search for the eid in the list
                    ListScrollItem = ViewModel.SearchScannedEid(eid);

                    if (IsEditingHoldingPenEvent)
                    {
                        SelectHoldingPenEditAnimal(ListScrollItem);
                    }
                    else
                    {
                        // Select the animal
                        ViewModel.ToggleEidSelection(ListScrollItem, IsEditingUnsent);
                        if (result == NaitOnlyScanResult.DuplicateUnchecked)
                        {
                            ViewModel.LogScannedAnimalRetoggled();
                        }

                        UpdateUIState();
                        ScrollToSelectedRow();
                    }

                    break;

                case NaitOnlyScanResult.NotInTagBucket:
                    // Only this dialog blocks further scans until it is dismissed.
                    DialogShownIsNotAutoDismissable = true;

                    FindAnimalDialog = DialogContentHelper.Build(
                        ViewModel.EidAnimalNotFoundDialog(eid),
                        this,
                        null,
                        null,
                        () =>
                        {
                            DialogShownIsNotAutoDismissable = false;
                            EnableInteraction();
                        });
                    FindAnimalDialog.Show();
                    break;

                case NaitOnlyScanResult.AlreadyAssigned:
                    // This dialog and the AlreadyRegistered one do not block scans, so the next
                    // scan's CloseDialog can replace them.
                    FindAnimalDialog = DialogContentHelper.Build(
                        ViewModel.EidExistsInHerdOtherAnimalDialog,
                        this,
                        null,
                        null,
                        () =>
                        {
                            EnableInteraction();
                        });
                    FindAnimalDialog.Show();
                    break;

                case NaitOnlyScanResult.AlreadyRegistered:
                    FindAnimalDialog = DialogContentHelper.Build(
                        ViewModel.EidExistsOnDeviceOtherAnimalDialog,
                        this,
                        null,
                        null,
                        () =>
                        {
                            EnableInteraction();
                        });
                    FindAnimalDialog.Show();
                    break;
            }
        }

        /// <summary>
        /// Dismisses any open scan dialog and unblocks scanning by clearing IsResolvingEidScan.
        /// </summary>
        private void CloseDialog()
        {
            if (FindAnimalDialog != null)
            {
                FindAnimalDialog.Dismiss();
                FindAnimalDialog = null;
            }
            IsResolvingEidScan = false;
        }

        // This is used to scroll down the list and set the item selected as the selected index of the list
        protected void ScrollToSelectedRow()
        {
            if (ViewModel.HasLoadedEvents && ListScrollItem != null)
            {
                // The row is found by EidText in the filtered list. If the filter hides it, the
                // position is -1, and ListScrollItem is kept rather than cleared.
                int position = ViewModel.FilteredUnassignedEidList.FindIndex(i => i.EidText == ListScrollItem.EidText);

                if (position != -1)
                {
                    SafeRunOnUiThread(() =>
                    {
                        UnassignedEidsList.SetSelection(position);
                    });
                    ListScrollItem = null;
                }
            }
        }
    }
}
