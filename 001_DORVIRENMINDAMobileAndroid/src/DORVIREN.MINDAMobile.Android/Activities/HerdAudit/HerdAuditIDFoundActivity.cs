/*
 * Screen for one animal whose ID was found during a herd audit. It shows the birth ID and EID
 * labels, a notes field, and buttons for match, mismatch and add event. Initialise prepares the
 * view model for edit or capture mode and fetches the animal. OnResume attaches the click handlers
 * and OnPause detaches them, so each resume attaches each handler once. In edit mode Next acts as
 * Done and saves changes, and while changes are pending Back reads Discard and asks for
 * confirmation. Taps outside the notes field hide the keyboard, and a tap on the animal header is
 * remembered so focus can be restored when the screen resumes after a lookup.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities.AddEvent;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "ID found", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditIDFoundActivity : WorkflowStepBaseActivity
    {
        private AlertDialog _dialog;
        /// <summary>
        /// The animal fetched in Initialise; the header, the header ID and the add-event hand-off
        /// all read it.
        /// </summary>
        private HerdAuditAnimalModel _currentAnimal;

        // Track if we returned from lookup
        private bool _backFromLookup;
        /// <summary>
        /// Set when a tap outside the notes field lands on the animal header; OnResume reads it and
        /// then clears it.
        /// </summary>
        private bool _notesHadFocus;

        protected override string ScreenTitle => "ID found";

        protected override bool ShowAnimalHeader => true;

        protected override bool ShowWandStatusBanner => false;

        public HerdAuditIDFoundViewModel ViewModel { get; set; }

        private TextView _foundBirthIDLabel => FindViewById<TextView>(Resource.Id.foundBirthIDLabel);
        private TextView _foundEIDLabel => FindViewById<TextView>(Resource.Id.foundEIDLabel);
        private Button _mismatchButton => FindViewById<Button>(Resource.Id.captureAudit_mismatch_button);
        private Button _matchButton => FindViewById<Button>(Resource.Id.captureAudit_match_button);
        private Button _addEventButton => FindViewById<Button>(Resource.Id.captureAudit_addEvent_button);
        private EditText _notesTextField => FindViewById<EditText>(Resource.Id.idFound_notes_edit);

        /// <summary>
        /// True only in edit mode with unsaved changes; it drives the Back label and the discard
        /// confirmation.
        /// </summary>
        public bool ShowDiscardDialog => ViewModel.HasChanges && IsEdit;

        public HerdAuditIDFoundActivity() : base(Resource.Layout.Screen_HerdAudit_IDFound) { }

        protected override void Initialise()
        {
            _currentAnimal = null;
            ViewModel.Initialise(IsEdit);

            HerdAuditAnimalModel animal = ViewModel.CurrentHerdAuditAnimalWithIdFound();

            // With no found animal the screen closes. _currentAnimal stays null, so
            // UpdateAnimalHeader hides the header.
            if (animal == null)
            {
                Finish();
            }

            _currentAnimal = animal;

            _foundBirthIDLabel.Text = ViewModel.BirthIdLabel;
            _foundEIDLabel.Text = ViewModel.EIDLabel;

            InitialiseEditTextBox();

            // Next is shown only when editing, where OnResume relabels it Done; Done itself is
            // always hidden.
            Next.Visibility = IsEdit ? ViewStates.Visible : ViewStates.Gone;
            Done.Visibility = ViewStates.Gone;
            _addEventButton.Visibility = ViewModel.ShowAddEventButton() ? ViewStates.Visible : ViewStates.Gone;
        }

        private void InitialiseEditTextBox()
        {
            // Add a callback so that we know the text has changed
            _notesTextField.AfterTextChanged += (s, e) =>
            {
                ViewModel.UpdateNoteText(_notesTextField.Text);
                UpdateNavigationButtons();
            };
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Only a press-down while the notes field has focus is checked.
            if (ev.Action == MotionEventActions.Down && _notesTextField.HasFocus)
            {
                var outRect = new Rect();
                _notesTextField.GetGlobalVisibleRect(outRect);
                // RawX and RawY are screen coordinates, which match the rectangle from
                // GetGlobalVisibleRect.
                if (!outRect.Contains((int)ev.RawX, (int)ev.RawY))
                {
                    HideKeyboard(_notesTextField);

                    var animalHeaderRect = new Rect();
                    _eventAnimalLabel.GetGlobalVisibleRect(animalHeaderRect);

                    // A tap on the header records that the notes had focus, so OnResume can return
                    // focus and the keyboard to them.
                    if (animalHeaderRect.Contains((int)ev.RawX, (int)ev.RawY))
                    {
                        // Store textbox state for return
                        _notesHadFocus = true;
                    }
                }
            }

            return base.DispatchTouchEvent(ev);
        }

        private void UpdateNavigationButtons()
        {
            SafeRunOnUiThread(() =>
            {
                // For example, an edit with a changed note shows Discard; a new capture always
                // shows Back.
                Back.Text = ShowDiscardDialog ? "Discard" : "Back";
            });
        }

        protected override void OnResume()
        {
            // In edit mode Next becomes Done and gets its handler, and the saved note is loaded
            // into the field.
            if (IsEdit)
            {
                Back.Text = "Back";
                Next.Text = "Done";
                Next.Click += Next_Click;

                LoadTextBoxView();
            }
            else
            {
                Back.Text = ViewModel.BackButtonText;
            }

            // These subscriptions are undone in OnPause, so handlers do not pile up across
            // resumes.
            _mismatchButton.Click += MismatchButton_Click;
            _matchButton.Click += MatchButton_Click;
            _addEventButton.Click += AddEventButton_Click;

            if (_backFromLookup)
            {
                // Focus and keyboard are restored only after returning from a lookup, and only if
                // the notes field had focus before.
                if (TextBoxHasFocus || _notesHadFocus)
                {
                    ShowKeyboard(_notesTextField, 200);

                    _notesTextField.RequestFocus();
                    // Puts the caret after the existing note.
                    _notesTextField.SetSelection(_notesTextField.Text.Length);
                }
            }

            // Both flags are reset on every resume, so a focus restore happens at most once.
            _backFromLookup = false;
            _notesHadFocus = false;
            base.OnResume();
        }

        private void AddEventButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            // The view model receives the animal before the Add Event screen opens.
            ViewModel.PrepareForAddEventFromHerdAudit(_currentAnimal);

            var intent = new Intent(this, typeof(Activities.AddEvent.AddEventActivity));
            StartActivity(intent);
        }

        private void LoadTextBoxView()
        {
            _notesTextField.Text = ViewModel.CurrentHerdAuditAnimal.HerdAuditNote;
            // The caret goes to the start, and the Back label is recomputed for the loaded note.
            _notesTextField.SetSelection(0, 0);
            UpdateNavigationButtons();
        }

        protected override void OnPause()
        {
            _mismatchButton.Click -= MismatchButton_Click;
            _matchButton.Click -= MatchButton_Click;
            _addEventButton.Click -= AddEventButton_Click;
            // Next.Click is attached only in edit mode. Removing a handler that was never attached
            // has no effect, so this line runs whatever the mode.
            Next.Click -= Next_Click;

            base.OnPause();
        }

        private void MatchButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            // Records the result for the current animal, then closes the screen.
            ViewModel.HerdAuditMatchAnimal();
            Finish();
        }

        private void MismatchButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            ViewModel.HerdAuditMismatchAnimal();
            Finish();
        }

        private void Next_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            // Saves only when something changed; either way the keyboard is hidden and the screen
            // closes.
            if (ViewModel.HasChanges)
            {
                ViewModel.SaveEditedAnimal();
            }

            // hide keyboard if needed
            if (CurrentFocus != null)
            {
                HideKeyboard(CurrentFocus);
            }

            Finish();
        }

        protected void GoHome()
        {
            ClearToHome();
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            // Each time interaction is re-enabled, Next's enabled state is taken again from
            // CanNext.
            Next.Enabled = ViewModel.CanNext;
        }

        protected override void BackButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            // Confirming closes without saving. The last callback re-enables interaction so the
            // screen stays usable if the user does not discard.
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    var alert = DialogContentHelper.Build(ViewModel.BackDiscardConfirmationDialog, this,
                            (s, e) =>
                            {
                                Finish();
                            }, null, () => EnableInteraction());
                    alert.Show();
                });
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Dismisses and forgets _dialog when it is set; calling it again does nothing.
        /// </summary>
        protected void CloseDialog()
        {
            if (_dialog != null)
            {
                _dialog.Dismiss();
                _dialog = null;
            }
        }

        protected override void UpdateAnimalHeader()
        {
            // For example, the header shows "🔍 Animal " followed by the identifiers when they
            // exist, only "🔍 Animal" when they are null, and is hidden when there is no animal.
            if (_currentAnimal != null && _currentAnimal.AnimalIdentifiers != null)
            {
                _eventAnimalLabel.Visibility = ViewStates.Visible;
                _eventAnimalLabel.Text = "🔍 Animal " + _currentAnimal.AnimalIdentifiers;
            }
            else if (_currentAnimal != null && _currentAnimal.AnimalIdentifiers == null)
            {
                _eventAnimalLabel.Visibility = ViewStates.Visible;
                _eventAnimalLabel.Text = "🔍 Animal";
            }
            else
            {
                HideAnimalHeader();
            }
        }

        protected override void SetupAnimalIdHeader()
        {
            // The key is read lazily and gives null when there is no current animal or no key.
            SetupAnimalIdHeader(() => _currentAnimal?.AnimalKey?.ToString());
        }
    }
}
