using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "New EID", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class AssignEidEnterEidActivity : WorkflowStepBaseActivity
    {
        private UnassignedEidListAdapter _adapter;
        bool preventTextChangedTrigger = false;

        public AssignEidEnterEidViewModel ViewModel { get; set; }
        public AssignEidBatchViewModel BatchViewModel { get; set; }

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(AssignEidEnterEidActivity)}";

        public EditText Eid => FindViewById<EditText>(Resource.Id.eid);

        public EditText BirthIdPrefix => FindViewById<EditText>(Resource.Id.birthidprefix);

        public EditText BirthIdYear => FindViewById<EditText>(Resource.Id.birthidyear);

        public EditText BirthIdSequence => FindViewById<EditText>(Resource.Id.birthidsequence);

        public RadioButton ScopeEid => FindViewById<RadioButton>(Resource.Id.scope_eid);

        public RadioButton ScopeBirthId => FindViewById<RadioButton>(Resource.Id.scope_birthid);

        public LinearLayout LayoutEid => FindViewById<LinearLayout>(Resource.Id.layout_eid);

        public LinearLayout LayoutBirthId => FindViewById<LinearLayout>(Resource.Id.layout_birthid);

        public TextView EidCounter => FindViewById<TextView>(Resource.Id.eidCounter);

        public ListView UnassignedEidsList => FindViewById<ListView>(Resource.Id.unassignedEidsList);

        public TextView NoAvailableEidsText => FindViewById<TextView>(Resource.Id.noAvailableEidsDisplayWhenEmpty);

        protected override string ScreenTitle => ViewModel.Title;

        protected override bool EidScanningBlocked => IsResolvingEidScan;

        protected override bool ShowWandStatusBanner => true;

        private bool _userChangedScopeBar = true;

        public bool DialogShownIsNotAutoDismissable { get; private set; }

        public AlertDialog FindAnimalDialog { get; private set; }

        public AssignEidEnterEidActivity() : base(Resource.Layout.assign_eid_enter_eid_activity)
        {
        }

        protected override void Initialise()
        {
            ResetUIToViewModel();

            ViewModel.Initialise();

            base.Initialise();

            Next.Click += NextButton_Click;
            UpdateNextButton();

            SetupBirthIdInputAutofocus();

            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                // Force upper-case for all input. Add this in the code here rather than using XML because
                // the XML-based method does not appear to work on Bluetooth keyboards
                if (BirthIdPrefix.Text != BirthIdPrefix.Text.ToUpper())
                {
                    BirthIdPrefix.Text = BirthIdPrefix.Text.ToUpper();
                    BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                }
            };

            ViewModel.BirthIdPrefixValueChanged += (s, e) =>
            {
                var newValue = ViewModel.BirthIdPrefix ?? string.Empty;
                var currentValue = BirthIdPrefix.Text ?? string.Empty;
                if (currentValue != newValue)
                {
                    BirthIdPrefix.Text = newValue;
                    BirthIdPrefix.SetSelection(newValue.Length);
                }
            };

            BirthIdPrefix.TextChanged += IdentifierChanged;
            BirthIdYear.TextChanged += IdentifierChanged;
            BirthIdSequence.TextChanged += IdentifierChanged;
            Eid.TextChanged += IdentifierChanged;

            ScopeEid.CheckedChange += (s, e) => { ToggleViews(); };
            ScopeBirthId.CheckedChange += (s, e) => { ToggleViews(); };

            Eid.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done ||
                    e.ActionId == global::Android.Views.InputMethods.ImeAction.Next)
                {
                    if (ViewModel.CanNext)
                    {
                        Next.PerformClick();
                    }
                }
            };

            _adapter = new UnassignedEidListAdapter(this, () =>
            {
                return ViewModel.FilteredUnassignedEidList;
            });
            UnassignedEidsList.Adapter = _adapter;
            UnassignedEidsList.ItemClick += ListView_ItemClick;
            UnassignedEidsList.ScrollStateChanged += (s, e) => { ClearFocus(); };

            ShowKeyboard(Eid);

            // This call redundant but called anyway for consistency with
            // other activites that call Initialise and force state to
            // match ViewModel values
            ResetUIToViewModel();
            UpdateScopeView();
            UpdateEidCounter();
            UpdateUIState();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ResetUIToViewModel();
            UpdateUIState();
        }

        void IdentifierChanged(object sender, EventArgs e)
        {
            if (!preventTextChangedTrigger)
            {
                UpdateViewModelFromUI();
                UpdateUIState();
            }
            UpdateNextButton();
        }

        private void UpdateUIState()
        {
            UpdateNextButton();

            ViewModel.ApplyFilter();
            _adapter.SetData();
            if (ViewModel.FilteredUnassignedEidList.Any())
            {
                NoAvailableEidsText.Visibility = ViewStates.Gone;
                UnassignedEidsList.Visibility = ViewStates.Visible;
            }
            else
            {
                NoAvailableEidsText.Visibility = ViewStates.Visible;
                NoAvailableEidsText.Text = ViewModel.NoAvailableEIDText;
                UnassignedEidsList.Visibility = ViewStates.Gone;
            }
            UpdateEidCounter();
        }

        private void UpdateEidCounter()
        {
            if (ViewModel.Scope == AssignEidScope.Eid)
            {
                EidCounter.Visibility = ViewStates.Visible;
                EidCounter.Text = ViewModel.EidCounterDisplay;
            }
            else
            {
                EidCounter.Visibility = ViewStates.Invisible;
            }
        }

        protected void UpdateViewModelFromUI()
        {
            ViewModel.BirthIdPrefix = BirthIdPrefix.Text;
            ViewModel.BirthIdSequence = BirthIdSequence.Text;
            ViewModel.BirthIdYear = BirthIdYear.Text;
            ViewModel.Eid = Eid.Text;
        }

        protected void ResetUIToViewModel()
        {
            preventTextChangedTrigger = true;
            BirthIdPrefix.Text = ViewModel.BirthIdPrefix;
            BirthIdYear.Text = ViewModel.BirthIdYear;
            BirthIdSequence.Text = ViewModel.BirthIdSequence;
            Eid.Text = ViewModel.Eid;
            preventTextChangedTrigger = false;
            UpdateNextButton();
        }

        private void SetupBirthIdInputAutofocus()
        {
            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                if (BirthIdPrefix.Text.Length == 4)
                {
                    /*
                     * NOTE: We are using a fake editor action to trigger focus change to next field since 
                     * we are preferring software keyboard (hard coded IME options in app) to the hardware 
                     * keyboards that may be physically connected to devices, as it is more consistent
                     * across a variety of hardware keyboards which we are not in full control of.
                     * We want to focus on the individual fields pre-populated with our separator
                     * literals, but still retain the ability to clear fields entirely should our input loop
                     * need that functionality, and this is the best route at the moment.
                     * 
                     * If we improve our keyboard implementation in future, we may not have to do this.
                     */
                    BirthIdPrefix.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }

            };

            BirthIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    BirthIdYear.RequestFocus();
                }
            };

            BirthIdYear.TextChanged += (sender, e) =>
            {
                if (BirthIdYear.Text.Length == 2)
                {
                    /*
                     * NOTE: We are using a fake editor action to trigger focus change to next field since 
                     * we are preferring software keyboard (hard coded IME options in app) to the hardware 
                     * keyboards that may be physically connected to devices, as it is more consistent
                     * across a variety of hardware keyboards which we are not in full control of.
                     * We want to focus on the individual fields pre-populated with our separator
                     * literals, but still retain the ability to clear fields entirely should our input loop
                     * need that functionality, and this is the best route at the moment.
                     * 
                     * If we improve our keyboard implementation in future, we may not have to do this.
                     */
                    BirthIdYear.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };

            BirthIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    BirthIdSequence.RequestFocus();
                }
            };

            // Reverse life cycle to include using DEL key to move previous fields back
            BirthIdYear.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                // Check action is trigger for pressing the key rather than releasing
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del && BirthIdYear.SelectionStart == 0 && string.IsNullOrEmpty(BirthIdYear.Text))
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
                // Check action is trigger for pressing the key rather than releasing
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del && BirthIdSequence.SelectionStart == 0 && string.IsNullOrEmpty(BirthIdSequence.Text))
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
                var oldScope = ViewModel.Scope;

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
                if (oldScope != ViewModel.Scope)
                {
                    UpdateScopeView();
                    ClearFocus();
                    UpdateUIState();
                }
            });
        }

        protected void UpdateScopeView()
        {
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.Scope == AssignEidScope.BirthId)
                {
                    LayoutBirthId.Visibility = ViewStates.Visible;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.scopeBarSelectedText));
                    ScopeBirthId.Checked = true;
                }
                else
                {
                    LayoutBirthId.Visibility = ViewStates.Gone;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.scopeBarText));
                    ScopeBirthId.Checked = false;
                }

                if (ViewModel.Scope == AssignEidScope.Eid)
                {
                    LayoutEid.Visibility = ViewStates.Visible;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.scopeBarSelectedText));
                    ScopeEid.Checked = true;
                    Eid.HintFormatted = Html.FromHtml("<small><small> Find EID </small></small>");
                }
                else
                {
                    LayoutEid.Visibility = ViewStates.Gone;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.scopeBarText));
                    ScopeEid.Checked = false;
                }
            });

            UpdateNextButton();
        }

        private void ClearFocus()
        {
            ScopeEid.RequestFocus();
            HideKeyboard(ScopeEid);
        }

        private void UpdateNextButton()
        {
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateNextButton();
        }

        private void NextButton_Click(object sender, EventArgs eventArgs)
        {
            if (!InteractionEnabled || !ViewModel.CanNext) return;

            DisableInteraction();

            ViewModel.UpdateValidation();
            ViewModel.UpdateEvent();

            if (ViewModel.ValidationResult == EidValidationResult.Valid)
            {
                if (ViewModel.EnrolledInNait && ViewModel.IsReplacement)
                {
                    // Replacement reason page
                    var nextActivity = new Intent(this, typeof(AssignEidReplacementReasonActivity));
                    StartActivity(nextActivity);
                }
                else
                {
                    // Go straight to confirm EID page
                    BatchViewModel.AddEventToBatch();
                    Finish();
                }
            }
            else
            {
                // For new animals, the ViewModel.ValidationResult at 
                // this point can only be Eid duplicate or Eid invalid
                // Currently the elements assigned to this dialog title and message never differ.
                ShowDialogForResult(ViewModel.ValidationResult);
            }
        }

        private void ShowDialogForResult(EidValidationResult validationResult)
        {
            DialogShownIsNotAutoDismissable = true;
            AlertDialog thisDialog = null;
            if (ViewModel.DialogIsContinuable(validationResult))
            {
                FindAnimalDialog = DialogContentHelper.Build(ViewModel.GetDialogContentForResult(validationResult), this,
                (s, e) =>
                {
                    // Positive Button (continue)
                    ViewModel.UpdateEvent();

                    if (ViewModel.EnrolledInNait && ViewModel.IsReplacement)
                    {
                        // Replacement reason page
                        var nextActivity = new Intent(this, typeof(AssignEidReplacementReasonActivity));
                        StartActivity(nextActivity);
                    }
                    else
                    {
                        // Go straight to confirm EID page
                        BatchViewModel.AddEventToBatch();
                        Finish();
                    }
                },
                null,
                () => // DismissAction
                {
                    EnableInteraction();
                    if (thisDialog == FindAnimalDialog)
                    {
                        DialogShownIsNotAutoDismissable = false;
                    }
                },
                null);
            }
            else
            {
                // Show dialog with no positive button
                FindAnimalDialog = DialogContentHelper.Build(ViewModel.GetDialogContentForResult(validationResult), this,
                null, null,
                () => // DismissAction
                {
                    EnableInteraction();
                    if (thisDialog == FindAnimalDialog)
                    {
                        DialogShownIsNotAutoDismissable = false;
                    }
                },
                null);
            }

            thisDialog = FindAnimalDialog;
            FindAnimalDialog.Show();
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            var didPerformScan = DidPerformScan(e.Eid);

            if (didPerformScan)
            {
                // Scan resolved - simulate tap of next button
                SafeRunOnUiThread(() => NextButton_Click(sender, null));
            }
        }

        private bool DidPerformScan(string eid)
        {
            // Will an EID scan trigger any response?
            if (EidScanningBlocked || DialogShownIsNotAutoDismissable)
            {
                return false;
            }

            // Yes, switch to 'Eid' scope, set the value (and trigger button press)
            SafeRunOnUiThread(() =>
            {
                IsResolvingEidScan = true;

                ViewModel.Scope = AssignEidScope.Eid;
                _userChangedScopeBar = false;
                UpdateScopeView();
                _userChangedScopeBar = true;

                Eid.Text = eid;
                Eid.SetSelection(Eid.Length());

                UpdateViewModelFromUI();

                CloseDialog();
            });

            return true;
        }

        private void CloseDialog()
        {
            if (FindAnimalDialog != null)
            {
                FindAnimalDialog.Dismiss();
                FindAnimalDialog = null;
            }
            IsResolvingEidScan = false;
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var vm = _adapter[e.Position];
            if (vm == null)
            {
                return;
            }
            SelectItem(vm);
        }

        private void SelectItem(UnassignedEidViewModel vm)
        {
            if (!InteractionEnabled) return;

            DisableInteraction();

            // Apply EID to main screen so that it's used if the user
            // wants to assign the Eid (e.g. when fewer Eids than animals).
            ViewModel.Eid = DomainHelper.SanitiseEid(vm.Model.Eid);

            ViewModel.UpdateValidation();
            switch (ViewModel.ValidationResult)
            {
                case EidValidationResult.Valid:
                case EidValidationResult.DuplicateAgainstSelectedAnimals:
                case EidValidationResult.Warning:
                    if (ViewModel.EnrolledInNait && ViewModel.IsReplacement)
                    {
                        ViewModel.UpdateEvent();
                        // Replacement reason page
                        var nextActivity = new Intent(this, typeof(AssignEidReplacementReasonActivity));
                        StartActivity(nextActivity);
                    }
                    else
                    {
                        ViewModel.UpdateEvent();
                        // Go straight to confirm EID page
                        BatchViewModel.AddEventToBatch();
                        Finish();
                    }
                    break;
                default:
                    ShowDialogForResult(ViewModel.ValidationResult);
                    break;
            }  
        }
    }
}
