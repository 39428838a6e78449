/*
 * Lets the user pick calf animals from a filtered list of unassigned EIDs. The list can be
 * filtered by EID or by a three-part birth ID (prefix, year, sequence), or animals can be picked
 * by wand scans. Typing goes from the text boxes into the view model through IdentifierChanged,
 * which reapplies the filter and refreshes the adapter. ResetUIToViewModel copies values the other
 * way and sets a guard flag so the boxes' TextChanged handlers do not write them back. Scans pass
 * through ViewModel.ScanToEid and RespondToScanResult, which either toggle the selection at once
 * or show a dialog. Interaction is disabled while each step runs and re-enabled by the step itself
 * or by a dialog callback.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Android.Adapters;
using Android.Text;

namespace DORVIREN.MINDAMobile.Android {
    /// <summary>
    /// Portrait only; because Orientation is listed in ConfigurationChanges, a rotation is handled
    /// by the running activity rather than recreating it.
    /// </summary>
    [Activity(Label = "Feeder calf animals", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NaitOnlyFeederCalfAnimalsActivity : WorkflowStepBaseActivity {
        // ReSharper disable once NotAccessedField.Local
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfAnimalsActivity)}";

        /// <summary>
        /// Reads its rows through a delegate to ViewModel.FilteredUnassignedEidList, so each
        /// ApplyFilter must be followed by SetData before the list shows the change.
        /// </summary>
        private NaitOnlyUnassignedEidListAdapter _adapter;

        /// <summary>
        /// Must be set before Initialise runs, because the first thing Initialise does is read it
        /// through ResetUIToViewModel.
        /// </summary>
        public NaitOnlyFeederCalfAnimalsViewModel ViewModel { get; set; }

        protected override string ScreenTitle { get { return "Animals"; } }

        /// <summary>
        /// Each of these view properties calls FindViewById on every access; none of them keeps the
        /// view.
        /// </summary>
        public EditText Eid => FindViewById<EditText>(Resource.Id.unassignedeid);
        public EditText BirthIdPrefix => FindViewById<EditText>(Resource.Id.idPrefix);
        public EditText BirthIdYear => FindViewById<EditText>(Resource.Id.idYear);
        public EditText BirthIdSequence => FindViewById<EditText>(Resource.Id.idSequence);
        public RadioButton ScopeEid => FindViewById<RadioButton>(Resource.Id.scopeEid);
        public RadioButton ScopeBirthId => FindViewById<RadioButton>(Resource.Id.scopeBirthId);
        public LinearLayout LayoutEid => FindViewById<LinearLayout>(Resource.Id.layoutEidEntry);
        public LinearLayout LayoutBirthId => FindViewById<LinearLayout>(Resource.Id.layoutBirthIdEntry);
        public TextView EidCounter => FindViewById<TextView>(Resource.Id.eidCount);
        public ListView UnassignedEidsList => FindViewById<ListView>(Resource.Id.unassignedeidsList);
        public TextView NoAvailableEidsText => FindViewById<TextView>(Resource.Id.no_available_eids_text);
        public TextView UnassignedEidsListHeader => FindViewById<TextView>(Resource.Id.unassignedeidsListHeader);
        public LinearLayout UnassignedEidsListLayout => FindViewById<LinearLayout>(Resource.Id.unassignedeidsListLayout);

        /// <summary>
        /// True while the discard or not-found dialog is open; EidScanned drops every scan while it
        /// is set, so those dialogs cannot be replaced by a scan result.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; private set; }

        public AlertDialog FindAnimalDialog { get; private set; }

        /// <summary>
        /// ToggleViews stores the scope as the last used one only while this is true.
        /// </summary>
        private bool _userChangedScopeBar = true;
        /// <summary>
        /// Set only inside ResetUIToViewModel, so text set from the view model is not copied
        /// straight back by IdentifierChanged.
        /// </summary>
        private bool preventTextChangedTrigger;

        /// <summary>
        /// IsResolvingEidScan is cleared in CloseDialog, which runs for every scan result except
        /// Ignore.
        /// </summary>
        protected override bool EidScanningBlocked => IsResolvingEidScan;
        protected override bool ShowWandStatusBanner => true;

        protected AlertDialog CurrentDialog;

        public string NextButtonLabel => IsEdit ? "Done" : "Next";

        /// <summary>
        /// The row found for the latest scan; ScrollToSelectedRow clears it only once that row is
        /// found in the filtered list.
        /// </summary>
        public NaitOnlyUnassignedEidViewModel ListScrollItem { get; private set; }

        public NaitOnlyFeederCalfAnimalsActivity() : base(Resource.Layout.activity_nait_only_feeder_calf_animals_screen) { }

        /// <summary>
        /// Order matters: _adapter is created in InitialiseList, so UpdateUIState, which calls
        /// _adapter.SetData, can only run after it. The second ResetUIToViewModel pushes the values
        /// again once all the text handlers are attached.
        /// </summary>
        protected override void Initialise() {
            ResetUIToViewModel();
            ViewModel.Initialise();

            base.Initialise();
            Title = ViewModel.Title;
            UnassignedEidsListHeader.Text = ViewModel.ListHeader;

            Next.Click += NextButton_Click;

            ViewModel.ChecksChanged += (s, e) => { UpdateAnimalsSelectedText(); };

            EidCounter.Visibility = ViewStates.Gone;

            SetupBirthIdInputAutofocus();
            
            FindViewById<Button>(Resource.Id.next).Text = NextButtonLabel;

            // Setting Text raises TextChanged again, but the text is then already upper case, so
            // this stops after one pass; SetSelection puts the caret back at the end. The
            // reassignment also fires IdentifierChanged, which is attached below.
            BirthIdPrefix
                .TextChanged += (sender, e) => {
                    if (BirthIdPrefix.Text != BirthIdPrefix.Text.ToUpper()) {
                        BirthIdPrefix.Text = BirthIdPrefix.Text.ToUpper();
                        BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                    }
                };
            // Writes to the box only when the value differs. Without that check, the write would
            // raise IdentifierChanged, which copies the box back into the view model and can loop.
            // This write is not guarded by preventTextChangedTrigger.
            ViewModel.BirthIdPrefixValueChanged += (s, e)=> {
                var toSet = ViewModel.BirthIdPrefix ?? string.Empty;
                if((BirthIdPrefix.Text ?? string.Empty) != toSet) {
                    BirthIdPrefix.Text = toSet;
                    BirthIdPrefix.SetSelection(toSet.Length);
                }
            };

            // All four boxes share one handler, which copies all four values into the view model,
            // not just the one that changed.
            BirthIdPrefix
                .TextChanged += IdentifierChanged;
            BirthIdYear
                .TextChanged += IdentifierChanged;
            BirthIdSequence
                .TextChanged += IdentifierChanged;
            Eid
                .TextChanged += IdentifierChanged;

            // Either button changing calls ToggleViews. ToggleViews reads both Checked states and
            // refreshes only when the scope really changes, so a pair of events from one tap
            // refreshes once.
            ScopeEid
                .CheckedChange += (s, e) => {
                    ToggleViews();
                };
            ScopeBirthId
                .CheckedChange += (s, e) => {
                    ToggleViews();
                };

            // The keyboard's Done or Next key in the EID box acts as the Next button, but only
            // when ViewModel.CanNext allows it.
            Eid
                .EditorAction += (sender, e) => {
                    if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done || e.ActionId == global::Android.Views.InputMethods.ImeAction.Next) {
                        if (ViewModel.CanNext) Next.PerformClick();
                    }
                };

            InitialiseList();
            UpdateAnimalsSelectedText();

            ResetUIToViewModel();
            UpdateScopeView();

            UpdateUIState();
        }

        /// <summary>
        /// The count turns grey while a holding-pen event is being edited and black otherwise.
        /// </summary>
        private void UpdateAnimalsSelectedText() {
            SafeRunOnUiThread(() => {
                if (IsEditingHoldingPenEvent) {
                    FindViewById<TextView>(Resource.Id.eidCounter).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.mab_select_grey));
                }
                else {
                    FindViewById<TextView>(Resource.Id.eidCounter).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.mab_black));
                }
                FindViewById<TextView>(Resource.Id.eidCounter_description).Text = ViewModel.SelectedAnimalLabel;
                FindViewById<TextView>(Resource.Id.eidCounter).Text = ViewModel.SelectedEidCount;
            });
        }

        private void InitialiseList() {
            _adapter = new NaitOnlyUnassignedEidListAdapter(this, () => ViewModel.FilteredUnassignedEidList, IsEditingHoldingPenEvent);
            UnassignedEidsList.Adapter = _adapter;
            // Starting a scroll moves focus off the text boxes and hides the keyboard.
            UnassignedEidsList.ScrollStateChanged += (s, e) => { ClearFocus(); };
            _adapter.CommandInvoked += (sender, e) =>
            {
                var item = e.Item;

                if (item == null) return;

                // Flips the row's Selected flag, then lets the view model apply the toggle.
                // LastEidScanned is cleared afterwards, so only the first toggle of a row matching
                // the last scanned EID is logged as a retoggle.
                if (e.Command == _adapter.CheckedChangedCommand) {
                    if (InteractionEnabled == false) return;

                    DisableInteraction();

                    item.Selected = !item.Selected;

                    if (ViewModel.LastEidScanned == item.EidText) {
                        ViewModel.LogScannedAnimalRetoggled();
                    }

                    ViewModel.LastEidScanned = null;

                    ViewModel.ToggleSelection(item, IsEditingUnsent);
                    _adapter.SetData();

                    EnableInteraction();
                }

                // Tapping a row acts only when editing a holding-pen event. It picks that animal
                // and closes the screen, so interaction is not re-enabled here.
                if (e.Command == _adapter.AnimalSelectedCommand) {
                    if (IsEditingHoldingPenEvent == false) return;
                    if (InteractionEnabled == false) return;
                    DisableInteraction();

                    SelectHoldingPenEditAnimal(item);
                }
            };
        }

        /// <summary>
        /// Hands the chosen row to the view model and finishes the activity; the screen closes
        /// after every call.
        /// </summary>
        private void SelectHoldingPenEditAnimal(NaitOnlyUnassignedEidViewModel item) {
            ViewModel.HoldingPenEditSelectAnimal(item);
            Finish();
        }

        /// <summary>
        /// Runs each time the screen comes back, for example on return from the sale date screen,
        /// so the boxes and list reflect the view model's state again.
        /// </summary>
        protected override void OnResume() {
            base.OnResume();

            ViewModel.Initialise();
            ResetUIToViewModel();
            UpdateUIState();
        }

        /// <summary>
        /// While the guard is set, only the buttons are refreshed; otherwise the view model is
        /// updated and the list refiltered.
        /// </summary>
        private void IdentifierChanged(object sender, EventArgs e) {
            if (!preventTextChangedTrigger) {
                UpdateViewModelFromUI();

                UpdateUIState();
            }

            UpdateNavigationButtons();
        }

        /// <summary>
        /// Refilters, rebinds the adapter, then swaps the list for the empty-state text when the
        /// filtered list has no rows.
        /// </summary>
        private void UpdateUIState() {
            UpdateNavigationButtons();

            ViewModel.ApplyFilter();
            _adapter.SetData();

            if (ViewModel.FilteredUnassignedEidList.Any()) {
                NoAvailableEidsText.Visibility = ViewStates.Gone;
                UnassignedEidsListLayout.Visibility = ViewStates.Visible;
            } else {
                NoAvailableEidsText.Text = ViewModel.NoAvailableEIDText;
                NoAvailableEidsText.Visibility = ViewStates.Visible;
                UnassignedEidsListLayout.Visibility = ViewStates.Gone;
            }
        }

        protected void UpdateViewModelFromUI() {
            ViewModel.BirthIdPrefix = BirthIdPrefix.Text;
            ViewModel.BirthIdSequence = BirthIdSequence.Text;
            ViewModel.BirthIdYear = BirthIdYear.Text;
            ViewModel.Eid = Eid.Text;
        }

        /// <summary>
        /// The guard stops only IdentifierChanged. The uppercase and autofocus handlers still run,
        /// so restoring a four-character prefix also moves focus to the year box.
        /// </summary>
        protected void ResetUIToViewModel() {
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
        /// Moves focus forward when a part is full and back on delete. Example: after four prefix
        /// characters, focus moves to the year box; after two year characters, focus moves to the
        /// sequence box. Pressing Del in an empty year box trims the prefix, so ABCD becomes ABC,
        /// and the caret moves to the prefix's end.
        /// </summary>
        private void SetupBirthIdInputAutofocus() {
            BirthIdPrefix.TextChanged += (object sender, TextChangedEventArgs e) => {
                // OnEditorAction with Done raises the EditorAction handler just below, which moves
                // the focus.
                if (BirthIdPrefix.Text.Length == 4) {
                    BirthIdPrefix.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };
            BirthIdPrefix.EditorAction += (object sender, TextView.EditorActionEventArgs e) => {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done) {
                    BirthIdYear.RequestFocus();
                }
            };
            BirthIdYear.TextChanged += (object sender, TextChangedEventArgs e) => {
                if (BirthIdYear.Text.Length == 2) {
                    BirthIdYear.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };
            BirthIdYear.EditorAction += (object sender, TextView.EditorActionEventArgs e) => {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done) {
                    BirthIdSequence.RequestFocus();
                }
            };
            // Handled stays false so the box still processes the key itself. Key-up events return
            // early, so each press acts only once.
            BirthIdYear.KeyPress += (object? sender, View.KeyEventArgs e) => {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;
                if (e.KeyCode == Keycode.Del) {
                    // Acts only when the box is empty and the caret is at the start; otherwise Del
                    // just edits this box as usual.
                    if (BirthIdYear.SelectionStart == 0 && string.IsNullOrEmpty(BirthIdYear.Text)) {
                        if (BirthIdPrefix.Text.Length > 0) {
                            BirthIdPrefix.Text = BirthIdPrefix.Text.Remove(BirthIdPrefix.Text.Length - 1);
                        }
                        BirthIdPrefix.RequestFocus();
                        BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                    }
                }
            };
            BirthIdSequence.KeyPress += (object? sender, View.KeyEventArgs e) => {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;
                if (e.KeyCode == Keycode.Del) {
                    if (BirthIdSequence.SelectionStart == 0 && string.IsNullOrEmpty(BirthIdSequence.Text)) {
                        // Same as the year box: trims the year's last character and moves the
                        // caret to its end.
                        if (BirthIdYear.Text.Length > 0) {
                            BirthIdYear.Text = BirthIdYear.Text.Remove(BirthIdYear.Text.Length - 1);
                        }
                        BirthIdYear.RequestFocus();
                        BirthIdYear.SetSelection(BirthIdYear.Text.Length);
                    }
                }
            };
        }

        /// <summary>
        /// If both buttons read as checked, BirthId wins. If neither is checked, the scope is left
        /// as it was.
        /// </summary>
        private void ToggleViews() {
            SafeRunOnUiThread(() => {
                var prevScope = ViewModel.Scope;
                if (ScopeBirthId.Checked) {
                    ViewModel.Scope = AssignEidScope.BirthId;
                }
                else if(ScopeEid.Checked) {
                    ViewModel.Scope = AssignEidScope.Eid;
                }
                if(_userChangedScopeBar)
                    ViewModel.SetLastUsedAssignEidScope();
                if(prevScope != ViewModel.Scope) {
                    UpdateScopeView();
                    ClearFocus();
                    UpdateUIState();
                }
            });
        }

        /// <summary>
        /// Setting Checked here raises CheckedChange and so ToggleViews. The scope already matches,
        /// so ToggleViews' prevScope check prevents a second refresh.
        /// </summary>
        protected void UpdateScopeView() {
            SafeRunOnUiThread(() => {
                if(ViewModel.Scope == AssignEidScope.BirthId) {
                    LayoutBirthId.Visibility = ViewStates.Visible;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.white));
                    ScopeBirthId.Checked = true;
                }
                else {
                    LayoutBirthId.Visibility = ViewStates.Gone;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.mab_select_grey));
                    ScopeBirthId.Checked = false;
                }
                if(ViewModel.Scope == AssignEidScope.Eid) {
                    LayoutEid.Visibility = ViewStates.Visible;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.white));
                    ScopeEid.Checked = true;
                    // The hint is built from HTML so it shows in a smaller font than the entered
                    // text.
                    var formattedtext = Html.FromHtml("<small><small> Find EID </small></small>");
                    Eid.HintFormatted = formattedtext;
                }
                else {
                    LayoutEid.Visibility = ViewStates.Gone;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.mab_select_grey));
                    ScopeEid.Checked = false;
                }
            });
            // Runs outside the UI-thread block, so it may run before the posted visibility
            // changes.
            UpdateNavigationButtons();
        }

        /// <summary>
        /// Focus moves to the EID radio button so no text box keeps it, then the keyboard is
        /// hidden.
        /// </summary>
        private void ClearFocus() {
            ScopeEid.RequestFocus();
            HideKeyboard(ScopeEid);
        }

        /// <summary>
        /// Invisible hides Next but keeps its space in the layout. Back reads Discard only when
        /// editing a non-holding-pen event that has discardable changes.
        /// </summary>
        private void UpdateNavigationButtons() {
            if (IsEditingHoldingPenEvent) {
                Next.Visibility = ViewStates.Invisible;
            }

            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
            Back.Text = IsEditingHoldingPenEvent == false && IsEdit && ViewModel.CanDiscardChanges() ? "Discard" : "Back";
        }

        /// <summary>
        /// Next.Enabled depends on InteractionEnabled, so it must be recomputed whenever
        /// interaction comes back.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateNavigationButtons();
        }

        /// <summary>
        /// The check is repeated because the keyboard path calls PerformClick. The event is saved
        /// before leaving, and interaction is not re-enabled here.
        /// </summary>
        private void NextButton_Click(object sender, EventArgs eventArgs) {
            if (!InteractionEnabled || !ViewModel.CanNext) {
                return;
            }

            DisableInteraction();
            ViewModel.UpdateEvent();

            if (IsEdit) {
                Finish();
            }
            else {
                var intent = new global::Android.Content.Intent(this, typeof(NaitOnlyFeederCalfSaleDateActivity));
                StartActivity(intent);
            }
        }

        /// <summary>
        /// When editing with discardable changes, a dialog asks first; confirming discards the
        /// changes and finishes. Its last callback re-enables interaction and clears the flag that
        /// blocks scans.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e) {
            if (!InteractionEnabled) {
                return;
            }

            DisableInteraction();

            if (IsEdit) {
                if (ViewModel.CanDiscardChanges()) {
                    DialogShownIsNotAutoDismissable = true;
                    CurrentDialog = DialogContentHelper.Build(
                        ViewModel.DiscardDialog,
                        this,
                        (s, args) => {
                            ViewModel.DiscardChanges();
                            Finish();
                        },
                        null,
                        () => {
                            EnableInteraction();
                            DialogShownIsNotAutoDismissable = false;
                        });
                    CurrentDialog.Show();
                }
                else {
                    // Changes are dropped here only outside holding-pen editing, and the screen
                    // then closes.
                    if (IsEditingHoldingPenEvent == false) {
                        ViewModel.DiscardChanges();
                    }
                    Finish();
                }
            }
            else {
                Finish();
            }
        }

        /// <summary>
        /// Scans are ignored while a blocking dialog is open. Otherwise interaction is disabled
        /// until the scan result has been handled.
        /// </summary>
        protected override void EidScanned(object sender, EidScannedEventArgs e) {
            SafeRunOnUiThread(() => {
                if(DialogShownIsNotAutoDismissable) {
                    return;
                }

                DisableInteraction();

                NaitOnlyScanResult result = ViewModel.ScanToEid(e.Eid);

                RespondToScanResult(result, e.Eid);
            });
        }

        protected void RespondToScanResult(NaitOnlyScanResult result, string eid) {

            // Every result except Ignore closes the previous scan dialog and clears
            // IsResolvingEidScan.
            if(result != NaitOnlyScanResult.Ignore) {
                CloseDialog();
            }

            switch(result) {
                // The scanned animal is already selected, so the user must confirm. In holding-pen
                // editing, confirming picks the animal and closes the screen. Otherwise,
                // confirming unselects it, logs a retoggle for a duplicate scan, refilters, and
                // scrolls to the row.
                case NaitOnlyScanResult.Checked:
                case NaitOnlyScanResult.DuplicateChecked:
                    ListScrollItem = ViewModel.SearchScannedEid(eid);
                    if (IsEditingHoldingPenEvent) {
                        FindAnimalDialog = DialogContentHelper.Build(
                            ViewModel.AlreadySelectedDialog,
                            this,
                            (s, evt)=>{
                                SelectHoldingPenEditAnimal(ListScrollItem);
                            },
                            null,
                            ()=>EnableInteraction()
                        );
                    }
                    else {
                        FindAnimalDialog = DialogContentHelper.Build(
                            ViewModel.EidUncheckDialog,
                            this,
                            (s, evt)=> {
                                ViewModel.ToggleEidSelection(ListScrollItem, IsEditingUnsent);
                                if(result == NaitOnlyScanResult.DuplicateChecked) {
                                    ViewModel.LogScannedAnimalRetoggled();
                                }
                                UpdateUIState();
                                ScrollToSelectedRow();
                            },
                            null,
                            ()=>EnableInteraction()
                        );
                    }
                    FindAnimalDialog.Show();
                    return;

                // The animal is not yet selected, so it is selected at once with no dialog.
                // Interaction is re-enabled first because no dialog will do it.
                case NaitOnlyScanResult.Unchecked:
                case NaitOnlyScanResult.DuplicateUnchecked:
                    EnableInteraction();
                    ListScrollItem = ViewModel.SearchScannedEid(eid);
                    if (IsEditingHoldingPenEvent) {
                        SelectHoldingPenEditAnimal(ListScrollItem);
                    }
                    else {
                        ViewModel.ToggleEidSelection(ListScrollItem, IsEditingUnsent);
                        if (result == NaitOnlyScanResult.DuplicateUnchecked) {
                            ViewModel.LogScannedAnimalRetoggled();
                        }

                        UpdateUIState();
                        ScrollToSelectedRow();
                    }
                    return;

                // Marked as blocking, so further scans are dropped until this dialog closes.
                case NaitOnlyScanResult.NotInTagBucket:
                    DialogShownIsNotAutoDismissable = true;
                    FindAnimalDialog = DialogContentHelper.Build(
                        ViewModel.EidAnimalNotFoundDialog(eid),
                        this,
                        null,
                        null,
                        ()=>{
                            DialogShownIsNotAutoDismissable = false;
                            EnableInteraction();
                        }
                    );
                    FindAnimalDialog.Show();
                    return;

                // Information-only dialogs; a later scan with any result except Ignore closes them
                // through CloseDialog.
                case NaitOnlyScanResult.AlreadyAssigned:
                    FindAnimalDialog = DialogContentHelper.Build(
                        ViewModel.EidExistsInHerdOtherAnimalDialog,
                        this,
                        null,
                        null,
                        ()=>EnableInteraction()
                    );
                    FindAnimalDialog.Show();
                    return;

                case NaitOnlyScanResult.AlreadyRegistered:

                    FindAnimalDialog = DialogContentHelper.Build(
                        ViewModel.EidExistsOnDeviceOtherAnimalDialog,
                        this,
                        null,
                        null,
                        ()=>EnableInteraction()
                    );
                    FindAnimalDialog.Show();
                    return;
            }
        }

        /// <summary>
        /// IsResolvingEidScan is cleared even when no dialog is open.
        /// </summary>
        private void CloseDialog() {
            if(FindAnimalDialog != null) {
                FindAnimalDialog.Dismiss();
                FindAnimalDialog = null;
            }

            IsResolvingEidScan = false;
        }

        /// <summary>
        /// Matches rows by EID text. Example: if the filtered rows are A, B, C and B was scanned,
        /// the position is 1. A result of -1 means the row is filtered out, and ListScrollItem is
        /// kept for a later call.
        /// </summary>
        protected void ScrollToSelectedRow() {
            if(ViewModel.HasLoadedEvents && ListScrollItem != null) {
                var position = ViewModel.FilteredUnassignedEidList.FindIndex(i => i.EidText == ListScrollItem.EidText);
                if(position != -1) {
                    SafeRunOnUiThread(() => {
                        UnassignedEidsList.SetSelection(position);
                    });
                    ListScrollItem = null;
                }
            }
        }
    }
}
