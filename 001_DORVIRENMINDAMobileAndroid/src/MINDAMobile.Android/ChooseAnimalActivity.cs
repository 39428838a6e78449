/*
 * Base Android screen for choosing an animal by one of four identifier kinds: tag, a three-part
 * birth id, EID, or a three-part AHB id. It is bound to a FindAnAnimalViewModel subtype. Typed
 * text flows into the view model through CowIdentifierChanged and UpdateViewModelFromUI.
 * ResetUIToViewModel copies values back with preventTextChangedTrigger raised, so the copy is not
 * counted as a user edit. The scope radio buttons and ViewModel.Scope are kept in step by
 * ToggleViews and UpdateScopeView, with _ignoreCheckedChanged muting the Checked changes the code
 * makes itself. Next and lookup both ask the view model for a FindCowResult, reduce it to one
 * error by a priority list, and then either proceed or show a dialog whose final callback
 * re-enables interaction.
 */
using System;
using System.Collections.Generic;
using Android.Text;
using Android.Content.PM;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using ConfigChanges = Android.Content.PM.ConfigChanges;
using LayoutDirection = Android.Views.LayoutDirection;
using DORVIREN.MINDASuite.Core.Android;
using Activity = Android.App.Activity;
using AlertDialog = Android.App.AlertDialog;
using DORVIREN.MINDAMobile.Core;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The screen is locked to portrait and declares orientation changes as handled by the activity
    /// rather than by recreating it; AdjustResize makes the soft keyboard shrink the layout instead
    /// of covering the inputs.
    /// </summary>
    [global::Android.App.Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public abstract class ChooseAnimalActivity<T> : WorkflowStepBaseActivity
        where T : FindAnAnimalViewModel
    {
        /// <summary>
        /// Used as the log tag when GoToNextScreen reports a missing-animal error.
        /// </summary>
        protected abstract string TAG { get; }

        /// <summary>
        /// Raised by ResetUIToViewModel while it writes the boxes, so CowIdentifierChanged neither
        /// copies the values straight back nor marks them as user edits.
        /// </summary>
        protected bool preventTextChangedTrigger = false;
        /// <summary>
        /// Set by any typed change to an identifier box; cleared when leaving for group selection
        /// and when SaveAnimalToEvent runs.
        /// </summary>
        protected bool userEdited = false;

        protected virtual bool IsBatch => false;

        /// <summary>
        /// True while UpdateScopeView assigns Checked on each radio button; without it every
        /// assignment would re-enter ToggleViewButton_Click and overwrite LastUsedScope.
        /// </summary>
        private bool _ignoreCheckedChanged;

        protected override bool ShowAnimalHeader => false;
        protected virtual bool CanNext => ViewModel.CanNext;

        /// <summary>
        /// The `== true` turns a null view model, event or animal list into false.
        /// </summary>
        protected virtual bool HaveAnimalsOnEvent => ((FindAnAnimalViewModel) ViewModel)?.Event?.AssociatedAnimals?.Any() == true;

        protected virtual bool ShouldAutofocusInput => true;
        protected virtual bool ShouldReloadInputsOnResume => true;

        protected override bool ShowWandStatusBanner => true;
        protected override string ScreenTitle => "Cow";

        /// <summary>
        /// Any layout passed here must contain every view id looked up below, since only the
        /// add-from-group and add-from-wearable buttons are null-checked.
        /// </summary>
        protected ChooseAnimalActivity(int layout = Resource.Layout.ChooseAnimal) : base(layout)
        {
        }

        /// <summary>
        /// Each view property calls FindViewById on every access; nothing is cached.
        /// </summary>
        public TextView Title => FindViewById<TextView>(Resource.Id.Title);

        public EditText Tag => FindViewById<EditText>(Resource.Id.Tag);
        public EditText BirthIdPrefix => FindViewById<EditText>(Resource.Id.BirthId_Prefix);
        public EditText BirthIdYear => FindViewById<EditText>(Resource.Id.BirthId_Year);
        public EditText BirthIdSequence => FindViewById<EditText>(Resource.Id.BirthId_SequenceNum);
        public EditText Eid => FindViewById<EditText>(Resource.Id.Eid);
        public EditText AhbIdPrefix => FindViewById<EditText>(Resource.Id.AhbId_Prefix);
        public EditText AhbIdYear => FindViewById<EditText>(Resource.Id.AhbId_Year);
        public EditText AhbIdSequence => FindViewById<EditText>(Resource.Id.AhbId_SequenceNum);
        public RadioButton ScopeTag => FindViewById<RadioButton>(Resource.Id.ScopeTag);
        public RadioButton ScopeBirthId => FindViewById<RadioButton>(Resource.Id.ScopeBirthId);
        public RadioButton ScopeEid => FindViewById<RadioButton>(Resource.Id.ScopeEid);
        public RadioButton ScopeAhbId => FindViewById<RadioButton>(Resource.Id.ScopeAhbId);
        public ImageView Lookup => FindViewById<ImageView>(Resource.Id.Lookup);
        public LinearLayout LayoutTag => FindViewById<LinearLayout>(Resource.Id.Layout_Tag);
        public LinearLayout LayoutBirthId => FindViewById<LinearLayout>(Resource.Id.Layout_BirthId);
        public LinearLayout LayoutEid => FindViewById<LinearLayout>(Resource.Id.Layout_Eid);
        public LinearLayout LayoutAhbId => FindViewById<LinearLayout>(Resource.Id.Layout_AhbId);

        /// <summary>
        /// ViewModel must already be assigned, and its Initialise runs before ResetUIToViewModel so
        /// the boxes are filled from initialised values. The shared change handlers are attached
        /// only after that first fill.
        /// </summary>
        protected override void Initialise()
        {
            ViewModel.Initialise();

            ResetUIToViewModel();

            base.Initialise();

            Next.Click += NextButton_Click;
            // Routed through LookupAnimal, which does nothing while Lookup is disabled.
            Lookup.Click += (s, e) => LookupAnimal();

            if (IsEdit)
            {
                Next.Text = "Done";
            }

            // Sets the starting enabled state before any text handler has run.
            EnableOrDisableLookupAndNext();

            // make sure to override birth id prefix
            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                if (BirthIdPrefix.Text != BirthIdPrefix.Text.ToUpper())
                {
                    BirthIdPrefix.Text = BirthIdPrefix.Text.ToUpper();
                    BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                }
            };

            SetupBirthIdInputAutofocus();

            SetupAhbIdInputAutofocus();

            // All eight boxes share one handler, which copies every field, not just the one that
            // changed.
            Tag.TextChanged += CowIdentifierChanged;
            BirthIdPrefix.TextChanged += CowIdentifierChanged;
            BirthIdYear.TextChanged += CowIdentifierChanged;
            BirthIdSequence.TextChanged += CowIdentifierChanged;
            Eid.TextChanged += CowIdentifierChanged;
            AhbIdPrefix.TextChanged += CowIdentifierChanged;
            AhbIdYear.TextChanged += CowIdentifierChanged;
            AhbIdSequence.TextChanged += CowIdentifierChanged;

            // CheckedChange fires for the button being unchecked as well as the one being checked,
            // so one user switch can call the handler twice; ToggleViews reads whichever button
            // ends up checked.
            ScopeTag.CheckedChange += ToggleViewButton_Click;
            ScopeBirthId.CheckedChange += ToggleViewButton_Click;
            ScopeEid.CheckedChange += ToggleViewButton_Click;
            ScopeAhbId.CheckedChange += ToggleViewButton_Click;

            // The button is optional in the layout; it is shown only when the subclass opts in and
            // the view model has synced groups.
            if (AddFromGroupButton != null)
            {
                if (ShowAddFromGroupButton && ViewModel.HasSyncedGroups)
                {
                    AddFromGroupButton.Visibility = ViewStates.Visible;
                    AddFromGroupButton.Click += AddFromGroupButton_Click;
                }
                else
                {
                    AddFromGroupButton.Visibility = ViewStates.Gone;
                }
            }
        }

        public T ViewModel { get; set; }

        public AlertDialog FindAnimalDialog { get; set; }
        /// <summary>
        /// True while an error dialog that IsDialogDismissable rejected is open; DidPerformScan
        /// refuses scans while it is set.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; set; }

        protected virtual void AddFromWearableButton_Click(object sender, EventArgs e)
        {
        }

        public virtual bool ShowAddFromGroupButton => false;
        public View AddFromGroupButton => FindViewById(Resource.Id.AddFromGroupButton);

        /// <summary>
        /// Checking InteractionEnabled and then disabling interaction stops a double tap from
        /// starting the group screen twice.
        /// </summary>
        protected virtual void AddFromGroupButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            userEdited = false;

            StartActivity(typeof(EventSelectGroupActivity));
        }

        public virtual bool ShowAddFromWearableButton => false;

        public View AddFromWearableButton => FindViewById(Resource.Id.AddFromWearableButton);

        /// <summary>
        /// Returns true once a scan is accepted. The UI work is posted, so the result reports
        /// acceptance, not completion. The scope is switched to EID before Eid.Text is set so the
        /// EID box is visible. Setting the text fires CowIdentifierChanged, which copies the scan
        /// into ViewModel.Eid. Any open dialog is then closed.
        /// </summary>
        protected bool DidPerformScan(string eid)
        {
            if (!EidScanningBlocked && !DialogShownIsNotAutoDismissable)
            {
                SafeRunOnUiThread(() =>
                {
                    IsResolvingEidScan = true;

                    ChangeScope(LookupScope.Eid);

                    Eid.Text = eid;
                    int eidLength = Eid.Length();
                    Eid.SetSelection(eidLength);

                    CloseDialog();

                    IsResolvingEidScan = false;
                });

                return true;
            }

            return false;
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            DidPerformScan(e.Eid);
        }

        /// <summary>
        /// Clears the reference so later code does not dismiss or compare against a dialog that is
        /// already gone.
        /// </summary>
        private void CloseDialog()
        {
            if (FindAnimalDialog != null)
            {
                FindAnimalDialog.Dismiss();
                FindAnimalDialog = null;
            }
        }

        /// <summary>
        /// LastUsedScope is recorded only for radio changes that are not muted by
        /// _ignoreCheckedChanged, so scope switches made by scans or UpdateScopeView do not
        /// overwrite it.
        /// </summary>
        private void ToggleViewButton_Click(object sender, EventArgs e)
        {
            if (!_ignoreCheckedChanged)
            {
                ToggleViews();
                ViewModel.LastUsedScope = ViewModel.Scope;
            }
        }

        /// <summary>
        /// Does nothing when the scope is unchanged. Passing TextBoxHasFocus as autofocus moves
        /// focus into the new box only if a text box already had it.
        /// </summary>
        private void ChangeScope(LookupScope newScope)
        {
            if (newScope == ViewModel.Scope)
            {
                return;
            }

            ViewModel.Scope = newScope;

            ScopeChanged();

            UpdateScopeView(TextBoxHasFocus);
        }

        protected virtual void ScopeChanged()
        {
        }

        /// <summary>
        /// For each of the four scopes, the matching layout is shown, its radio button turns amber
        /// and is checked; all the others are hidden, greyed and unchecked. When autofocus is
        /// false, any focused box is cleared after the view update is posted, and the button states
        /// are then recomputed.
        /// </summary>
        protected void UpdateScopeView(bool autofocus = true)
        {
            SafeRunOnUiThread(() =>
            {
                _ignoreCheckedChanged = true;

                if (ViewModel.Scope == LookupScope.Tag)
                {
                    LayoutTag.Visibility = ViewStates.Visible;
                    ScopeTag.SetTextColor(Resources.GetColor(Resource.Color.legavyAmber));
                    ScopeTag.Checked = true;
                    // Placeholder text needs to be updated due to NLIS change which allows for "FPP" occurring twice.
                    // The help text is loaded from the database and the Tag format might not have been updated.
                    Tag.HintFormatted = Html.FromHtml("<small><small> " + ViewModel.PlaceholderText + " </small></small>");

                    if (autofocus)
                    {
                        FocusTextbox(Tag);
                    }
                }
                else
                {
                    LayoutTag.Visibility = ViewStates.Gone;
                    ScopeTag.SetTextColor(Resources.GetColor(Resource.Color.disabledDarkBackgroundText));
                    ScopeTag.Checked = false;
                }

                if (ViewModel.Scope == LookupScope.BirthId)
                {
                    LayoutBirthId.Visibility = ViewStates.Visible;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.legavyAmber));
                    ScopeBirthId.Checked = true;

                    if (autofocus)
                    {
                        // auto-focus the first box that's not filled
                        if (!string.IsNullOrEmpty(BirthIdYear.Text))
                        {
                            FocusTextbox(BirthIdSequence);
                        }
                        else if (!string.IsNullOrEmpty(BirthIdPrefix.Text))
                        {
                            FocusTextbox(BirthIdYear);
                        }
                        else
                        {
                            FocusTextbox(BirthIdPrefix);
                        }
                    }
                }
                else
                {
                    LayoutBirthId.Visibility = ViewStates.Gone;
                    ScopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.disabledDarkBackgroundText));
                    ScopeBirthId.Checked = false;
                }

                if (ViewModel.Scope == LookupScope.Eid)
                {
                    LayoutEid.Visibility = ViewStates.Visible;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.legavyAmber));
                    ScopeEid.Checked = true;
                    // Placeholder text needs to be updated due to NLIS change which allows for various different formats.
                    // The help text is loaded from the database and the Eid format might not have been updated.
                    Eid.HintFormatted = Html.FromHtml("<small><small> " + ViewModel.PlaceholderText + " </small></small>");

                    if (autofocus)
                    {
                        FocusTextbox(Eid);
                    }
                }
                else
                {
                    LayoutEid.Visibility = ViewStates.Gone;
                    ScopeEid.SetTextColor(Resources.GetColor(Resource.Color.disabledDarkBackgroundText));
                    ScopeEid.Checked = false;
                }

                if (ViewModel.Scope == LookupScope.AhbId)
                {
                    LayoutAhbId.Visibility = ViewStates.Visible;
                    ScopeAhbId.SetTextColor(Resources.GetColor(Resource.Color.legavyAmber));
                    ScopeAhbId.Checked = true;

                    if (autofocus)
                    {
                        // The AHB id order checks the sequence first: a filled sequence keeps
                        // focus there, a filled year goes to the year, otherwise the herd code.
                        if (!string.IsNullOrEmpty(AhbIdSequence.Text))
                        {
                            FocusTextbox(AhbIdSequence);
                        }
                        else if (!string.IsNullOrEmpty(AhbIdYear.Text))
                        {
                            FocusTextbox(AhbIdYear);
                        }
                        else
                        {
                            FocusTextbox(AhbIdPrefix);
                        }
                    }
                }
                else
                {
                    LayoutAhbId.Visibility = ViewStates.Gone;
                    ScopeAhbId.SetTextColor(Resources.GetColor(Resource.Color.disabledDarkBackgroundText));
                    ScopeAhbId.Checked = false;
                }

                _ignoreCheckedChanged = false;
            });

            if (!autofocus && TextBoxHasFocus)
            {
                CurrentFocus.ClearFocus();
            }

            EnableOrDisableLookupAndNext();
        }

        /// <summary>
        /// Auto-advance for the birth id. A four-character prefix raises IME Next, which moves
        /// focus to the year, and a two-character year moves on to the sequence. Pressing Delete in
        /// an empty box with the cursor at 0 steps back and removes the previous box's last
        /// character; e.g. an empty year with prefix "ABCD" leaves "ABC" focused with the cursor at
        /// 3. No forward jump follows, because the new length is no longer 4.
        /// </summary>
        private void SetupBirthIdInputAutofocus()
        {
            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                if (BirthIdPrefix.Text.Length == 4)
                {
                    BirthIdPrefix.OnEditorAction(ImeAction.Next);
                }
            };

            BirthIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next)
                {
                    BirthIdYear.RequestFocus();
                }
            };

            BirthIdYear.TextChanged += (sender, e) =>
            {
                if (BirthIdYear.Text.Length == 2)
                {
                    BirthIdYear.OnEditorAction(ImeAction.Next);
                }
            };

            BirthIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next)
                {
                    BirthIdSequence.RequestFocus();
                }
            };

            BirthIdYear.KeyPress += (sender, e) =>
            {
                // Handled stays false so the key still gets its normal processing; only the down
                // event acts, so one press removes one character.
                e.Handled = false;

                if (e.Event.Action == KeyEventActions.Up)
                {
                    return;
                }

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

        /// <summary>
        /// Same auto-advance and back-delete chain as the birth id, except the herd code advances
        /// at seven characters.
        /// </summary>
        private void SetupAhbIdInputAutofocus()
        {
            AhbIdPrefix.TextChanged += (sender, e) =>
            {
                if (AhbIdPrefix.Text.Length == 7)
                {
                    AhbIdPrefix.OnEditorAction(ImeAction.Next);
                }
            };

            AhbIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next)
                {
                    AhbIdYear.RequestFocus();
                }
            };

            AhbIdYear.TextChanged += (sender, e) =>
            {
                if (AhbIdYear.Text.Length == 2)
                {
                    AhbIdYear.OnEditorAction(ImeAction.Next);
                }
            };

            AhbIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next)
                {
                    AhbIdSequence.RequestFocus();
                }
            };

            AhbIdYear.KeyPress += (sender, e) =>
            {
                e.Handled = false;

                if (e.Event.Action == KeyEventActions.Up)
                {
                    return;
                }

                if (e.KeyCode == Keycode.Del
                    && AhbIdYear.SelectionStart == 0
                    && string.IsNullOrEmpty(AhbIdYear.Text))
                {
                    if (AhbIdPrefix.Text.Length > 0)
                    {
                        AhbIdPrefix.Text = AhbIdPrefix.Text.Remove(AhbIdPrefix.Text.Length - 1);
                    }

                    AhbIdPrefix.RequestFocus();
                    AhbIdPrefix.SetSelection(AhbIdPrefix.Text.Length);
                }
            };

            AhbIdSequence.KeyPress += (sender, e) =>
            {
                e.Handled = false;

                if (e.Event.Action == KeyEventActions.Up)
                {
                    return;
                }

                if (e.KeyCode == Keycode.Del
                    && AhbIdSequence.SelectionStart == 0
                    && string.IsNullOrEmpty(AhbIdSequence.Text))
                {
                    if (AhbIdYear.Text.Length > 0)
                    {
                        AhbIdYear.Text = AhbIdYear.Text.Remove(AhbIdYear.Text.Length - 1);
                    }

                    AhbIdYear.RequestFocus();
                    AhbIdYear.SetSelection(AhbIdYear.Text.Length);
                }
            };
        }

        /// <summary>
        /// Copies all eight boxes in every case, so the view model holds the values of hidden
        /// scopes too.
        /// </summary>
        protected void UpdateViewModelFromUI()
        {
            ViewModel.CowNumber = Tag.Text;
            ViewModel.BirthIDParticipantCode = BirthIdPrefix.Text;
            ViewModel.BirthIDSequenceNumber = BirthIdSequence.Text;
            ViewModel.BirthIDYear = BirthIdYear.Text;
            ViewModel.Eid = Eid.Text;
            ViewModel.AhbIDHerdCode = AhbIdPrefix.Text;
            ViewModel.AhbIDSequenceNumber = AhbIdSequence.Text;
            ViewModel.AhbIDYear = AhbIdYear.Text;
        }

        /// <summary>
        /// Button states are refreshed even while preventTextChangedTrigger suppresses the copy.
        /// </summary>
        protected virtual void CowIdentifierChanged(object sender, System.EventArgs e)
        {
            if (!preventTextChangedTrigger)
            {
                UpdateViewModelFromUI();
                userEdited = true;
            }

            EnableOrDisableLookupAndNext();
        }

        /// <summary>
        /// Next needs interaction enabled plus CanNext; Lookup needs interaction enabled and at
        /// least some identifier entered, as reported by ViewModel.EmptyFields.
        /// </summary>
        protected virtual void EnableOrDisableLookupAndNext()
        {
            Next.Enabled = InteractionEnabled && CanNext;

            Lookup.Enabled = InteractionEnabled && !ViewModel.EmptyFields;
        }

        /// <summary>
        /// Reads the radio buttons in order Tag, BirthId, Eid, AhbId and takes the first checked
        /// one; if none is checked the scope stays as it was. The view is rebuilt with autofocus
        /// only when the scope actually changed.
        /// </summary>
        private void ToggleViews()
        {
            SafeRunOnUiThread(() =>
            {
                LookupScope currentScope = ViewModel.Scope;

                if (ScopeTag.Checked)
                {
                    ViewModel.Scope = LookupScope.Tag;
                }
                else if (ScopeBirthId.Checked)
                {
                    ViewModel.Scope = LookupScope.BirthId;
                }
                else if (ScopeEid.Checked)
                {
                    ViewModel.Scope = LookupScope.Eid;
                }
                else if (ScopeAhbId.Checked)
                {
                    ViewModel.Scope = LookupScope.AhbId;
                }

                if (currentScope != ViewModel.Scope)
                {
                    // If the scope changes, refresh tag, EID and scope input UI.
                    ScopeChanged();
                    UpdateScopeView();
                }
            });
        }

        /// <summary>
        /// The view is made focusable in touch mode first so RequestFocus succeeds from touch
        /// input, and the cursor is placed after the existing text before the keyboard opens.
        /// </summary>
        protected void FocusTextbox(EditText view)
        {
            view.FocusableInTouchMode = true;
            view.Focusable = true;
            view.RequestFocus();
            view.SetSelection(view.Text.Length);
            ShowKeyboard(view);
        }

        /// <summary>
        /// Only CowIdentifierChanged honours preventTextChangedTrigger. The uppercase and
        /// auto-advance handlers still run, so restoring a full four-character prefix or
        /// two-character year can move focus.
        /// </summary>
        protected virtual void ResetUIToViewModel()
        {
            preventTextChangedTrigger = true;
            Title.Text = ViewModel.Title;
            Tag.Text = ViewModel.CowNumber;
            BirthIdPrefix.Text = ViewModel.BirthIDParticipantCode;
            BirthIdYear.Text = ViewModel.BirthIDYear;
            BirthIdSequence.Text = ViewModel.BirthIDSequenceNumber;
            Eid.Text = ViewModel.Eid;
            AhbIdPrefix.Text = ViewModel.AhbIDHerdCode;
            AhbIdYear.Text = ViewModel.AhbIDYear;
            AhbIdSequence.Text = ViewModel.AhbIDSequenceNumber;

            preventTextChangedTrigger = false;
        }

        /// <summary>
        /// Reached through SetInputState. Inputs are reloaded unless a subclass opts out, then the
        /// buttons and scope view are refreshed, with autofocus chosen by ShouldAutofocusInput.
        /// </summary>
        protected virtual void SetUIState()
        {
            if (ShouldReloadInputsOnResume)
            {
                ResetUIToViewModel();
            }

            EnableOrDisableLookupAndNext();
            UpdateScopeView(ShouldAutofocusInput);
        }

        protected override void SetInputState()
        {
            SetUIState();
        }

        /// <summary>
        /// The click handler is subscribed on each resume and removed in OnPause, so it is attached
        /// once while the screen is active.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (AddFromWearableButton != null)
            {
                AddFromWearableButton.Click += AddFromWearableButton_Click;

                if (ShowAddFromWearableButton)
                {
                    AddFromWearableButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    AddFromWearableButton.Visibility = ViewStates.Gone;
                }
            }
        }

        protected override void OnPause()
        {
            // The keyboard is hidden for whatever view has focus before the screen pauses.
            HideKeyboard(CurrentFocus, HideSoftInputFlags.None);

            if (AddFromWearableButton != null)
            {
                AddFromWearableButton.Click -= AddFromWearableButton_Click;
            }

            base.OnPause();
        }

        /// <summary>
        /// FindCowResult is tested as flags, and list order picks the one reported when several are
        /// set; e.g. NoHerd|NotFound reports NoHerd. A new list is built on each access.
        /// </summary>
        protected virtual List<FindCowResult> PrioritisedErrorResults =>
            new List<FindCowResult>
            {
                FindCowResult.NoHerd,
                FindCowResult.MultipleMatches,
                FindCowResult.NotFound
            };

        /// <summary>
        /// Fixed list for lookups, unaffected by overrides of PrioritisedErrorResults.
        /// </summary>
        private List<FindCowResult> PrioritisedLookupErrorResults =>
            new List<FindCowResult>
        {
            FindCowResult.NoHerd,
            FindCowResult.MultipleMatches,
            FindCowResult.NotFound
        };

        /// <summary>
        /// Returns the first listed flag present in the combined result, or null when none is
        /// present, which callers treat as success.
        /// </summary>
        protected FindCowResult? GetPrimaryErrorResult(FindCowResult combined)
        {
            for (int i = 0; i < PrioritisedErrorResults.Count; i++)
            {
                if (combined.HasFlag(PrioritisedErrorResults[i]))
                {
                    return PrioritisedErrorResults[i];
                }
            }

            return null;
        }

        private FindCowResult? GetPrimaryLookupErrorResult(FindCowResult combined)
        {
            for (int i = 0; i < PrioritisedLookupErrorResults.Count; i++)
            {
                if (combined.HasFlag(PrioritisedLookupErrorResults[i]))
                {
                    return PrioritisedLookupErrorResults[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Success saves the animal, then either moves on or re-enables interaction when shouldNext
        /// is false. The CowHasBeenDiscarded branch is reachable only if an override of
        /// PrioritisedErrorResults lists that value, since the default list does not; its dialog
        /// handler still saves and proceeds. Any other error shows a dialog whose final callback
        /// only re-enables interaction.
        /// </summary>
        protected virtual void FindAnimal(bool shouldNext = true)
        {
            FindCowResult result = ViewModel.GetFindAnimalResult();
            FindCowResult? primaryResult = GetPrimaryErrorResult(result);

            if (primaryResult == null)
            {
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
            else if (primaryResult == FindCowResult.CowHasBeenDiscarded)
            {
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(primaryResult.Value);

                // thisDialog is captured by the final callback and assigned after Build, so the
                // callback can tell whether FindAnimalDialog has since been replaced. If it has,
                // the not-dismissable flag belongs to the newer dialog and is left alone.
                AlertDialog thisDialog = null;

                FindAnimalDialog = ViewModel.DialogFor(primaryResult.Value)
                    .Build(this,
                        (s, e) =>
                        {
                            SaveAnimalToEvent();

                            if (shouldNext)
                            {
                                GoToNextScreen();
                            }
                            else
                            {
                                EnableInteraction();
                            }
                        },
                        null,
                        () =>
                        {
                            EnableInteraction();

                            if (thisDialog == FindAnimalDialog)
                            {
                                DialogShownIsNotAutoDismissable = false;
                            }
                        });

                thisDialog = FindAnimalDialog;

                FindAnimalDialog.Show();
            }
            else
            {
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(primaryResult.Value);

                AlertDialog thisDialog = null;

                FindAnimalDialog = ViewModel.DialogFor(primaryResult.Value)
                    .Build(this,
                        null,
                        null,
                        () =>
                        {
                            EnableInteraction();

                            if (thisDialog == FindAnimalDialog)
                            {
                                DialogShownIsNotAutoDismissable = false;
                            }
                        });

                thisDialog = FindAnimalDialog;

                FindAnimalDialog.Show();
            }
        }

        /// <summary>
        /// No interaction guard here; whether Next can be tapped is governed by its enabled state.
        /// </summary>
        protected virtual void NextButton_Click(object sender, EventArgs e)
        {
            FindAnimal();
        }

        /// <summary>
        /// The base version only clears userEdited.
        /// </summary>
        protected virtual void SaveAnimalToEvent()
        {
            userEdited = false;
        }

        /// <summary>
        /// Button states are recomputed after the base call, because Next also depends on CanNext
        /// and Lookup on the entered fields.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            EnableOrDisableLookupAndNext();
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            
            // Lookup is disabled explicitly here, alongside whatever the base call disables.
            Lookup.Enabled = false;
        }

        /// <summary>
        /// The base version does not navigate; it only logs an error when the event has no
        /// associated animals. The exception message includes "batch " on batch screens, and its
        /// Data carries the event type description.
        /// </summary>
        protected virtual void GoToNextScreen()
        {
            if (!HaveAnimalsOnEvent)
            {
                LogHelper.Error(TAG, new Exception($"Next from {(IsBatch ? "batch " : string.Empty)}animal screen with no associated animals")
                {
                    Data =
                    {
                        ["EventType"] = EnumUtil.Description(((FindAnAnimalViewModel)ViewModel).Event?.EventType)
                    }
                });
            }
        }
        
        /// <summary>
        /// Returning while Lookup is disabled stops repeat taps, since interaction is disabled
        /// right after. On success the view model is flagged as coming from lookup, the lookup
        /// starts for CurrentAnimalKey and a troubleshooting event is recorded. Interaction is not
        /// re-enabled in that branch.
        /// </summary>
        protected void LookupAnimal()
        {
            if (!Lookup.Enabled)
            {
                return;
            }

            DisableInteraction();

            FindCowResult result = ViewModel.GetFindAnimalResult();
            FindCowResult? primaryResult = GetPrimaryLookupErrorResult(result);

            if (primaryResult == null)
            {
                ViewModel.HasComeFromLookup = true;
                StartLookup(ViewModel.CurrentAnimalKey, ApsTab);
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "View details", LookupTrackingLabel);
            }
            else
            {
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(primaryResult.Value);

                AlertDialog thisDialog = null;

                FindAnimalDialog = ViewModel.DialogFor(primaryResult.Value)
                    .Build(this,
                        null,
                        null,
                        () =>
                        {
                            EnableInteraction();

                            if (thisDialog == FindAnimalDialog)
                            {
                                DialogShownIsNotAutoDismissable = false;
                            }
                        });

                thisDialog = FindAnimalDialog;

                FindAnimalDialog.Show();
            }
        }

        /// <summary>
        /// By default every error dialog counts as not dismissable, so EID scans are refused while
        /// one is open.
        /// </summary>
        protected virtual bool IsDialogDismissable(FindCowResult result)
        {
            return false;
        }

        /// <summary>
        /// Hands the screen's edit, batch and navigation hooks to the view model, which sets the
        /// starting lookup input values.
        /// </summary>
        protected virtual void LoadAnimal()
        {
            ViewModel.SetLookupAnimalInputBoxValue(IsEdit,
                IsBatch,
                IsNavigationFromSelectAnimalsScreen(),
                SkipDefaultLookupInputBoxValueInitialisation()
            );
        }

        protected virtual bool IsNavigationFromSelectAnimalsScreen()
        {
            return false;
        }

        protected virtual bool SkipDefaultLookupInputBoxValueInitialisation()
        {
            return false;
        }
    }
}
