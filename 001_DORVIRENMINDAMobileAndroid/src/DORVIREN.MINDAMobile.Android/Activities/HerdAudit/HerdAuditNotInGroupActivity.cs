/*
 * Records a note against an audit animal that is not in its group, either as a new entry or, when
 * IsEdit is set, as an edit. Initialise gets the current animal from the view model and fills the
 * ID and EID labels. Each change to the notes text is pushed to the view model, and the Back label
 * is updated at the same time. Save and add-event click handlers are attached in OnResume and
 * removed in OnPause, so each is live only while the screen is in the foreground. Back asks for
 * confirmation before it discards unsaved edits.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities.AddEvent;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using EventHandler = System.EventHandler;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Not in group",
      ConfigurationChanges = ConfigChanges.Orientation,
      ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditNotInGroupActivity : WorkflowStepBaseActivity
    { 
        /// <summary>
        /// Read and reset in OnResume; when it is true, focus and the keyboard are returned to the
        /// notes field.
        /// </summary>
        bool _backFromLookup = false;
        bool _notesHadFocus = false;
        /// <summary>
        /// The animal that the header describes, which is also handed to the add-event flow.
        /// </summary>
        HerdAuditAnimalModel _currentAnimal;

        protected override string ScreenTitle => "Not in group";
        protected override bool ShowAnimalHeader => true;

        public HerdAuditNotInGroupViewModel ViewModel { get; set; }

        public HerdAuditNotInGroupActivity() : base(Resource.Layout.WorkflowNotInGroupActivity) { }

        private TextView _notInGroupId => FindViewById<TextView>(Resource.Id.notInGroupId);
        private TextView _notInGroupEid => FindViewById<TextView>(Resource.Id.notInGroupEid);
        private EditText _notesTextField => FindViewById<EditText>(Resource.Id.wfNIGNotesEditText);
        private Button _saveButton => FindViewById<Button>(Resource.Id.saveButton);
        private Button _addEventButton => FindViewById<Button>(Resource.Id.addEventButton);

        /// <summary>
        /// True only when editing an existing entry that has changes. It drives the Back label, the
        /// discard dialog and whether Save writes.
        /// </summary>
        public bool ShowDiscardDialog => ViewModel.HasChanges && IsEdit;

        protected override void Initialise()
        {
            // Cleared first so that, if no animal is found, the header code sees null.
            _currentAnimal = null;

            ViewModel.Initialise(IsEdit);

            var currentAnimal = ViewModel.CurrentHerdAuditAnimalNotInGroup();
            // With no current animal there is nothing to show, so the activity is closed.
            if (currentAnimal == null)
            {
                Finish();
            }

            _currentAnimal = currentAnimal;

            // Next and Done are hidden; this screen is left through Save or Back.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Gone;

            _notInGroupId.Text = ViewModel.HerdAuditId;
            _notInGroupEid.Text = ViewModel.HerdAuditEid;

            // Every edit to the notes copies the text into the view model and recomputes the
            // label: in edit mode, the first real change turns Back into Discard.
            _notesTextField.AfterTextChanged += (s, e) =>
            {
                ViewModel.UpdateNoteText(_notesTextField.Text);
                UpdateNavigationButtons();
            };

            // Show/hide add event button visibility
            _addEventButton.Visibility = ViewModel.ShowAddEventButton() ? ViewStates.Visible : ViewStates.Gone;
        }

        private void UpdateNavigationButtons()
        {
            // The label change is posted through SafeRunOnUiThread so that it runs on the UI
            // thread.
            SafeRunOnUiThread(() =>
            {
                Back.Text = ShowDiscardDialog ? "Discard" : "Back";
            });
        }

        protected override void OnResume()
        {
            // The notes are reloaded from the view model on each resume, for example after
            // returning from the add-event screen.
            _notesTextField.Text = ViewModel.NotesText;

            // These subscriptions are paired with the removals in OnPause, so each resume adds
            // exactly one handler per button.
            _saveButton.Click += SaveButton_Click;
            _addEventButton.Click += AddEventButton_Click;

            Done.Enabled = ViewModel.CanDone;

            if (_backFromLookup)
            {
                // The keyboard is reopened only when returning from a lookup with the notes field
                // (or a text box) focused before leaving.
                if (TextBoxHasFocus || _notesHadFocus)
                {
                    ShowKeyboard(_notesTextField, 200);
                    _notesTextField.RequestFocus();
                    _notesTextField.SetSelection(_notesTextField.Text.Length);
                }
            }

            _backFromLookup = false;
            _notesHadFocus = false;
            // Assigning Text moves the caret, so it is put back at the end of the notes.
            _notesTextField.SetSelection(_notesTextField.Text.Length);

            base.OnResume();
        }

        protected override void OnPause()
        {
            _saveButton.Click -= SaveButton_Click;
            _addEventButton.Click -= AddEventButton_Click;

            base.OnPause();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();

            // A new entry is always saved. An edit is saved only if it has changes; for example,
            // with IsEdit true and no changes, ShowDiscardDialog is false, so the screen just
            // closes.
            if (!IsEdit || ShowDiscardDialog)
            {
                ViewModel.SaveNotInGroup();
            }
            Finish();
        }

        private void AddEventButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();

            // The view model is given the current animal before AddEventActivity starts, so the
            // new event is tied to that animal.
            ViewModel.PrepareForAddEventFromHerdAudit(_currentAnimal);
            StartActivity(new Intent(this, typeof(AddEventActivity)));
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Tapping outside of the notes edit text should close the keyboard 
            // (as this is a multiline textbox)
            if (ev.Action == MotionEventActions.Down && _notesTextField.HasWindowFocus)
            {
                // Compares the raw screen coordinates of a touch-down with the notes field's
                // on-screen rectangle. A touch outside the field hides the keyboard, and the event
                // is still dispatched as usual.
                var outRect = new global::Android.Graphics.Rect();
                _notesTextField.GetGlobalVisibleRect(outRect);
                if (!outRect.Contains((int)ev.RawX, (int)ev.RawY))
                {
                    HideKeyboard();
                }
            }

            return base.DispatchTouchEvent(ev);
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            // Each time interaction is re-enabled, Done is enabled or disabled again from CanDone.
            Done.Enabled = ViewModel.CanDone;
        }

        private void Done_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            Finish();
        }

        protected override void UpdateAnimalHeader()
        {
            // With identifiers the label reads "Animal" followed by them, with none it reads just
            // "Animal", and with no animal the header is hidden.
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
            // The key is read lazily through the lambda; it yields null when there is no animal or
            // no key.
            SetupAnimalIdHeader(() => _currentAnimal?.AnimalKey?.ToString());
        }

        protected override void BackButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();

            // When an edit has unsaved changes, a confirmation dialog is shown; confirming
            // finishes the activity, and EnableInteraction is handed to the dialog builder as
            // well.
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    DialogContentHelper.Build(
                            ViewModel.BackDiscardConfirmationDialog,
                            (Activity)this,
                            (s, e) =>
                            {
                                Finish();
                            },
                            null,
                            EnableInteraction).Show();
                });
            }
            else
            {
                Finish();
            }
        }
    }
}
