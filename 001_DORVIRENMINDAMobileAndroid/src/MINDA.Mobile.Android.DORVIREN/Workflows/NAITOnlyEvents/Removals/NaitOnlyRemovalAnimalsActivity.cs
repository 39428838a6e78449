/*
 * Drives the animal-selection step of a NAIT-only removal, where the user checks animals in a list
 * of registered EIDs. They narrow the list by typing an EID or visual id, or by scanning with a
 * wand. Typed text goes into the view model, which filters the list. The adapter reads
 * FilteredUnassignedEidList through a delegate, so calling ApplyFilter and then SetData redraws
 * the rows. Each action calls DisableInteraction first, and the completion paths call
 * EnableInteraction. In a holding-pen edit, picking or scanning an animal hands it to the view
 * model as the single replacement and closes the screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// ConfigChanges.ScreenSize tells Android the activity handles screen-size changes itself, so
    /// that change does not recreate it.
    /// </summary>
    [Activity(Label = "Animals", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize)]
    public class NaitOnlyRemovalAnimalsActivity : WorkflowStepBaseActivity
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRemovalAnimalsActivity)}";
        private NaitOnlyRegisteredEidListAdapter _adapter;
        public NaitOnlyRemovalAnimalViewModel ViewModel { get; set; }
        /// <summary>
        /// Raised while ResetUIToViewModel writes view-model values into the text fields, so the
        /// TextChanged handlers do not copy them straight back and re-filter.
        /// </summary>
        private bool preventTextChangedTrigger;
        /// <summary>
        /// When true, each scope change made in ToggleViews is also stored as the last used scope.
        /// </summary>
        private bool _userChangedScopeBar = true;
        protected override string ScreenTitle => "Animals";
        /// <summary>
        /// Each of these view properties calls FindViewById on every access rather than caching the
        /// view.
        /// </summary>
        public EditText Eid => FindViewById<EditText>(Resource.Id.anr_eid_text);
        public EditText VisualId => FindViewById<EditText>(Resource.Id.anr_visual_id_text);
        public EditText BirthIdYear => FindViewById<EditText>(Resource.Id.anr_birth_id_sequence_total_edit);
        public EditText BirthIdSequence => FindViewById<EditText>(Resource.Id.anr_birth_id_sequence_edit);
        public TextView PrefixSeparator => FindViewById<TextView>(Resource.Id.anr_birth_id_prefix_separator);
        public TextView YearSeparator => FindViewById<TextView>(Resource.Id.anr_birth_id_year_separator);
        public RadioButton ScopeEid => FindViewById<RadioButton>(Resource.Id.anr_scope_radio_eid);
        public RadioButton ScopeBirthId => FindViewById<RadioButton>(Resource.Id.anr_scope_radio_birthid);
        public LinearLayout LayoutEid => FindViewById<LinearLayout>(Resource.Id.anr_eid_layout);
        public LinearLayout LayoutBirthId => FindViewById<LinearLayout>(Resource.Id.anr_birth_id_layout);
        public TextView EidCounter => FindViewById<TextView>(Resource.Id.anr_search_count_text);
        public ListView RemoveAnimalsList => FindViewById<ListView>(Resource.Id.anr_list_animals_list_view);
        public TextView NoNaitAnimalsText => FindViewById<TextView>(Resource.Id.anr_no_nait_animals_text_view);
        public LinearLayout RemoveAnimalsListLayout => FindViewById<LinearLayout>(Resource.Id.anr_list_animals_layout);

        /// <summary>
        /// Holds the discard-confirmation dialog built in BackButton_Click.
        /// </summary>
        protected AlertDialog CurrentDialog;
        /// <summary>
        /// While true, EidScanned drops incoming scans so that a dialog the user must answer is not
        /// replaced by a new scan result; the dialog's own callback clears it.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; private set; }
        public AlertDialog FindAnimalDialog { get;  private set; }

        /// <summary>
        /// Scanning is blocked while IsResolvingEidScan is set; CloseDialog clears that flag when a
        /// new scan result arrives.
        /// </summary>
        protected override bool EidScanningBlocked => IsResolvingEidScan;
        protected override bool ShowWandStatusBanner => true;

        public string NextButtonLabel
        {
            // In edit mode Next finishes back to the caller instead of moving forward, hence
            // "Done".
            get { return IsEdit ? "Done" : "Next"; }
        }

        public NaitOnlyRemovalAnimalsActivity() : base(Resource.Layout.activity_nait_only_removal_animals)
        {
        }

        

        /// <summary>
        /// The view model is initialised before base.Initialise and before any label, title or list
        /// is read from it.
        /// </summary>
        protected override void Initialise()
        {
            ViewModel.Initialise();
            base.Initialise();
            Title = ViewModel.Title;
            Next.Click += NextButton_Click;
            // Any change to which animals are checked refreshes the selected count and heading.
            ViewModel.ChecksChanged += (_, _) => UpdateAnimalsSelectedText();

            EidCounter.Visibility = ViewStates.Gone;
            FindViewById<RadioButton>(Resource.Id.anr_scope_radio_birthid).Text = ViewModel.VisualIdLabel;
            FindViewById<Button>(Resource.Id.anr_next_button).Text = NextButtonLabel;


            // The birth-id sequence, year and separators stay hidden, so the visual id is searched
            // as one free-text field.
            BirthIdSequence.Visibility = ViewStates.Gone;
            BirthIdYear.Visibility = ViewStates.Gone;
            PrefixSeparator.Visibility= ViewStates.Gone;
            YearSeparator.Visibility= ViewStates.Gone;
            VisualId.Gravity = GravityFlags.Left;


            // Both search fields share one handler, so editing either pushes both values to the
            // view model and re-filters.
            Eid.TextChanged += IdentifierChanged;
            VisualId.TextChanged += IdentifierChanged;

            ScopeEid.CheckedChange += (_, _) => ToggleViews();
            ScopeBirthId.CheckedChange += (_, _) => ToggleViews();

            Eid.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next || e.ActionId == ImeAction.Done)
                {
                    // tapping the soft keyboard 'Next' is the same as tapping the app's 'Next' button
                    if (ViewModel.CanNext)
                        Next.PerformClick();
                }
            };
            // The adapter must exist before ResetUIToViewModel and UpdateUIState run, because
            // UpdateUIState calls _adapter.SetData.
            InitialiseList();
            UpdateAnimalsSelectedText();
            ShowKeyboard(Eid);
            ResetUIToViewModel();
            UpdateScopeView();
            UpdateUIState();
        }

        /// <summary>
        /// The heading turns dark blue during a holding-pen edit and uses the normal heading colour
        /// otherwise; the label and count text come from the view model.
        /// </summary>
        private void UpdateAnimalsSelectedText()
        {
            SafeRunOnUiThread(() =>
            {
                if (IsEditingHoldingPenEvent)
                {
                    FindViewById<TextView>(Resource.Id.animalsCountTitle).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.primary_dark_blue));
                }

                else
                {
                    FindViewById<TextView>(Resource.Id.animalsCountTitle).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.heading_text_color));
                }
                FindViewById<TextView>(Resource.Id.selected_Animals_text).Text = ViewModel.SelectedAnimalLabel;
                FindViewById<TextView>(Resource.Id.animalsCountTitle).Text = ViewModel.SelectedEidCount;
            });
        }

        private void InitialiseList()
        {
            // The adapter gets a delegate rather than a list, so each SetData reads whatever
            // FilteredUnassignedEidList holds at that moment.
            _adapter = new NaitOnlyRegisteredEidListAdapter(this, () => ViewModel.FilteredUnassignedEidList, IsEditingHoldingPenEvent);
            RemoveAnimalsList.Adapter = _adapter;
            // Scrolling takes focus off the search fields and hides the keyboard.
            RemoveAnimalsList.ScrollStateChanged += (s, e) => ClearFocus();
            _adapter.CommandInvoked += (sender, e) =>
            {
                NaitOnlyRegisteredEidViewModel item = e.Item;
                if (item == null)
                    return;
                var adapter = _adapter;
                // A checkbox tap flips the row locally and then tells the view model through
                // ToggleSelection. If the row is the animal just scanned, a retoggle is logged.
                // LastEidScanned is cleared in both cases, so only the first manual toggle after a
                // scan is logged.
                if (e.Command == adapter.CheckedChangedCommand)
                {
                    if (!InteractionEnabled)
                        return;

                    DisableInteraction();

                    item.Selected = !item.Selected;
                    if (ViewModel.LastEidScanned == item.EidText)
                    {
                        ViewModel.LogScannedAnimalRetoggled();
                    }

                    ViewModel.LastEidScanned = null;

                    ViewModel.ToggleSelection(item, IsEditingUnsent);
                    _adapter.SetData();
                    EnableInteraction();
                }

                // Interaction is not re-enabled on this path because SelectHoldingPenEditAnimal
                // closes the screen.
                if (e.Command == adapter.AnimalSelectedCommand)
                {
                    // Option only available with holding pen edit. Overridden to 'Replace' behaviour;
                    if (!IsEditingHoldingPenEvent)
                        return;

                    if (!InteractionEnabled)
                        return;

                    DisableInteraction();
                    SelectHoldingPenEditAnimal(item);
                }
            };
        }

        /// <summary>
        /// Passes the chosen animal to the view model as the holding-pen replacement and closes the
        /// screen.
        /// </summary>
        private void SelectHoldingPenEditAnimal(NaitOnlyRegisteredEidViewModel item)
        {
            ViewModel.HoldingPenEditSelectAnimal(item);
            Finish();
        }

        /// <summary>
        /// On return from another screen, the view model is re-initialised and the fields, buttons
        /// and list are redrawn from it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Initialise();
            ResetUIToViewModel();
            UpdateUIState();
        }

        /// <summary>
        /// When the change comes from ResetUIToViewModel, the view model already holds these
        /// values, so only the navigation buttons are refreshed.
        /// </summary>
        private void IdentifierChanged(object sender, EventArgs e)
        {
            if (!preventTextChangedTrigger)
            {
                UpdateViewModelFromUI();
                UpdateUIState();
            }
            UpdateNavigationButtons();
        }

        /// <summary>
        /// Applies the filter before SetData so the adapter reads the new results. For example, if
        /// typed text matches no animal, the list is empty: the layout shows EmptyListMessage and
        /// hides the list.
        /// </summary>
        private void UpdateUIState()
        {
            UpdateNavigationButtons();
            ViewModel.ApplyFilter();
            _adapter.SetData();
            if (ViewModel.FilteredUnassignedEidList.Any())
            {
                NoNaitAnimalsText.Visibility = ViewStates.Gone;
                RemoveAnimalsListLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                NoNaitAnimalsText.Text = ViewModel.EmptyListMessage;
                NoNaitAnimalsText.Visibility = ViewStates.Visible;
                RemoveAnimalsListLayout.Visibility = ViewStates.Gone;
            }
        }

        protected void UpdateViewModelFromUI()
        {
            ViewModel.VisualId = VisualId.Text;
            ViewModel.Eid = Eid.Text;
        }

        /// <summary>
        /// The text fields are set with the trigger suppressed, so writing them does not feed back
        /// into the view model or re-filter.
        /// </summary>
        protected void ResetUIToViewModel()
        {
            preventTextChangedTrigger = true;
            VisualId.Text = ViewModel.VisualId;
            Eid.Text = ViewModel.Eid;
            preventTextChangedTrigger = false;
            UpdateNavigationButtons();
            UpdateAnimalsSelectedText();
        }

        /// <summary>
        /// Checking one radio button also unchecks the other, and UpdateScopeView sets Checked
        /// itself, so this runs more than once per switch. Comparing with existingScope makes the
        /// repeat calls find no change and skip the layout update.
        /// </summary>
        private void ToggleViews()
        {
            SafeRunOnUiThread(() =>
            {
                AssignEidScope existingScope = ViewModel.Scope;
                if (ScopeBirthId.Checked)
                {
                    ViewModel.Scope = AssignEidScope.BirthId;
                }
                else if (ScopeEid.Checked)
                {
                    ViewModel.Scope = AssignEidScope.Eid;
                }

                if(_userChangedScopeBar)
                    ViewModel.SetLastUsedAssignEidScope();

                // For example, tapping the visual-id option sets Scope to BirthId, which differs
                // from Eid, so the layouts switch. The CheckedChange that follows on the EID
                // button then sees BirthId on both sides and does nothing.
                if (existingScope != ViewModel.Scope)
                {
                    UpdateScopeView();
                    ClearFocus();
                    UpdateUIState();
                }
            });
        }

        /// <summary>
        /// Shows only the layout for the current scope, colours the active option white and sets
        /// both radio buttons to match. Setting Checked re-enters ToggleViews, which stops because
        /// the scope is unchanged.
        /// </summary>
        protected void UpdateScopeView()
        {
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.Scope == AssignEidScope.BirthId)
                {
                    LayoutBirthId.Visibility = ViewStates.Visible;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.white));
                    ScopeBirthId.Checked = true;
                    // The small tags shrink the hint text inside the field.
                    VisualId.HintFormatted = Html.FromHtml("<small><small>" + " Find Visual Id " + "</small></small>");
                }
                else
                {
                    LayoutBirthId.Visibility = ViewStates.Gone;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.primary_dark_blue));
                    ScopeBirthId.Checked = false;
                }

                if (ViewModel.Scope == AssignEidScope.Eid)
                {
                    LayoutEid.Visibility = ViewStates.Visible;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.white));
                    ScopeEid.Checked = true;
                    Eid.HintFormatted = Html.FromHtml("<small><small>" + " Find EID " + "</small></small>");
                }
                else
                {
                    LayoutEid.Visibility = ViewStates.Gone;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.primary_dark_blue));
                    ScopeEid.Checked = false;
                }
            });
            
            UpdateNavigationButtons();
        }

        /// <summary>
        /// Moving focus to the radio button takes it off whichever search field had it, and then
        /// the keyboard is hidden.
        /// </summary>
        private void ClearFocus()
        {
            ScopeEid.RequestFocus();
            HideKeyboard(ScopeEid);
        }

        /// <summary>
        /// Invisible hides Next but keeps its space in the layout. Next.Enabled depends on
        /// InteractionEnabled, so this must run again whenever interaction changes. Back reads
        /// "Discard" only in a non-holding-pen edit that has changes to discard.
        /// </summary>
        private void UpdateNavigationButtons()
        {
            if (IsEditingHoldingPenEvent)
                Next.Visibility = ViewStates.Invisible;
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;

            Back.Text = !IsEditingHoldingPenEvent && IsEdit && ViewModel.CanDiscardChanges() ? "Discard" : "Back";
        }

        /// <summary>
        /// Re-evaluates Next when interaction comes back on, since its enabled state includes
        /// InteractionEnabled.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateNavigationButtons();
        }

        /// <summary>
        /// UpdateEvent writes the selection to the event before the screen either finishes (edit)
        /// or opens the location step (new event).
        /// </summary>
        private void NextButton_Click(object sender, EventArgs eventArgs)
        {
            if (!InteractionEnabled)
                return;

            if (!ViewModel.CanNext)
                return;

            DisableInteraction();
            ViewModel.UpdateEvent();
            if (IsEdit)
                Finish();
            else
            {
                // Next screen is Location, regardless of whether that was completed prior to editing Animals
                var intent = new Intent(this, typeof(NaitOnlyRemovalCurrentLocationActivity));

                StartActivity(intent);
            }
        }
        /// <summary>
        /// In edit mode with pending changes, Back asks before discarding. Confirming discards and
        /// finishes; the other callback re-enables interaction and clears the scan-blocking flag.
        /// With no pending changes, a non-holding-pen edit still calls DiscardChanges to reset
        /// selections, and a new event simply finishes.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();
            if (IsEdit)
            {
                if (ViewModel.CanDiscardChanges())
                {
                    // Set so scans are ignored while the discard prompt is open.
                    DialogShownIsNotAutoDismissable = true;
                    CurrentDialog = DialogContentHelper.Build(ViewModel.DiscardDialog, this,
                        (s, args) =>
                        {
                            ViewModel.DiscardChanges();
                            Finish();
                        },
                        null,
                        () => { EnableInteraction(); DialogShownIsNotAutoDismissable = false; },
                        null);
                    CurrentDialog.Show();
                }
                else
                {
                    if (!IsEditingHoldingPenEvent)
                    {
                        //Reset selections
                        ViewModel.DiscardChanges();                      
                    }
                    Finish();
                }
            }
            else
            {

                Finish();
            }
        }
        /// <summary>
        /// Ignores scans while a dialog that needs an answer is showing. Otherwise it disables
        /// interaction and routes the view model's scan result.
        /// </summary>
        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                if (DialogShownIsNotAutoDismissable)
                    return;
                DisableInteraction();
                var result = ViewModel.ScanToEid(e.Eid);
                RespondToScanResult(result, e.Eid);
            });
        }
        /// <summary>
        /// Already-checked results ask before unchecking, or offer replacement in a holding-pen
        /// edit. Unchecked, duplicate-unchecked and not-in-bucket results toggle, or replace, at
        /// once. Already assigned or registered results only inform. Ignore matches no case.
        /// </summary>
        protected void RespondToScanResult(NaitOnlyScanResult result, string eid)
        {
            // Close popups that were in-progress
            if (result != NaitOnlyScanResult.Ignore)
                CloseDialog();
            
            switch (result)
            {
                case NaitOnlyScanResult.DuplicateChecked:
                case NaitOnlyScanResult.Checked:
                    // ListScrollItem is the row for the scanned EID. The dialog callbacks act on
                    // it, and ScrollToSelectedRow uses it to scroll the list.
                    ListScrollItem = ViewModel.SearchScannedEid(eid);

                    if (IsEditingHoldingPenEvent)
                    {
                        FindAnimalDialog = DialogContentHelper.Build(ViewModel.AlreadySelectedDialog, this,
                   (_, _) =>
                   {
                            // Replacement behaviour
                            SelectHoldingPenEditAnimal(ListScrollItem);
                   },
                   null,
                   EnableInteraction,
                   null);
                    }
                    else
                    {
                        FindAnimalDialog = DialogContentHelper.Build(ViewModel.EidUncheckDialog, this,
                    (_, _) =>
                    {
                        ViewModel.ToggleEidSelection(ListScrollItem, IsEditingUnsent);
                        if (result == NaitOnlyScanResult.DuplicateChecked)
                        {
                            ViewModel.LogScannedAnimalRetoggled();
                        }

                        UpdateUIState();
                        ScrollToSelectedRow();
                    },
                    null,
                    EnableInteraction,
                    null);
                    }
                    
                    FindAnimalDialog.Show();
                    break;
                case NaitOnlyScanResult.Unchecked:
                case NaitOnlyScanResult.DuplicateUnchecked:
                case NaitOnlyScanResult.NotInTagBucket:
                    // Interaction is re-enabled first because no dialog is waiting for the user on
                    // this path.
                    EnableInteraction();
                    ListScrollItem = ViewModel.SearchScannedEid(eid);
                    if (IsEditingHoldingPenEvent)
                    {
                        // Replacement behaviour
                        SelectHoldingPenEditAnimal(ListScrollItem);
                    }
                    else
                    {
                        ViewModel.ToggleEidSelection(ListScrollItem, IsEditingUnsent);
                        if (result == NaitOnlyScanResult.DuplicateUnchecked)
                        {
                            ViewModel.LogScannedAnimalRetoggled();
                        }
                        UpdateUIState();
                        ScrollToSelectedRow();
                    }
                    break;
                case NaitOnlyScanResult.AlreadyAssigned:
                    // This dialog is flagged so further scans are ignored until it closes. The
                    // AlreadyRegistered dialog below is not flagged, so a new scan closes it
                    // through CloseDialog.
                    DialogShownIsNotAutoDismissable = true;
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.EidExistsInHerdOtherAnimalDialog, this, null, null,
                        () => { DialogShownIsNotAutoDismissable = false; EnableInteraction(); }, null);
                    FindAnimalDialog.Show();
                    break;
                case NaitOnlyScanResult.AlreadyRegistered:
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.EidExistsOnDeviceOtherAnimalDialog, this, null, null,
                        EnableInteraction, null);
                    FindAnimalDialog.Show();
                    break;

            }

        }

        /// <summary>
        /// Dismisses any open scan dialog and ends the scan-resolving state that blocks scanning.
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

       
        public NaitOnlyRegisteredEidViewModel ListScrollItem { get; private set; }

        /// <summary>
        /// Scrolls only when events have loaded. The row is found by EidText in the filtered list:
        /// for example, a match at index 3 gives SetSelection(3), and ListScrollItem is then
        /// cleared. If the filter hides the row, the index is -1, nothing scrolls and
        /// ListScrollItem is kept.
        /// </summary>
        protected void ScrollToSelectedRow()
        {
            if (ViewModel.HasLoadedEvents)
            {
                var selectedEid = ListScrollItem;
                if (selectedEid != null)
                {
                    var position = ViewModel.FilteredUnassignedEidList.FindIndex(i => i.EidText == ListScrollItem.EidText);
                    if (position != -1)
                    {
                        SafeRunOnUiThread(() =>
                        {
                            RemoveAnimalsList.SetSelection(position);
                        });
                        ListScrollItem = null;
                    }
                }
            }
        }
    }
}
