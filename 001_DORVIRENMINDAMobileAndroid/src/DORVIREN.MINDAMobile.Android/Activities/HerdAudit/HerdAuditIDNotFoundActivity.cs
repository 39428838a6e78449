/*
 * Screen for an entered ID that matched no animal. It shows the entered ID and a notes field, and
 * saves a not-found record. Initialise prepares the view model for edit or capture mode, hides
 * Next and Done, and passes note edits to the view model. OnResume refreshes the ID and notes and
 * attaches the Save handler, which OnPause detaches. Back asks for confirmation only when editing
 * with unsaved changes.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "ID not found", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditIDNotFoundActivity : WorkflowStepBaseActivity
    {
        protected override string ScreenTitle => "ID not found";

        protected override bool ShowAnimalHeader => false;
        public HerdAuditIDNotFoundViewModel ViewModel { get; set; }

        public HerdAuditIDNotFoundActivity() : base(Resource.Layout.Screen_HerdAudit_IDNotFound) { }

        private TextView _enteredId => FindViewById<TextView>(Resource.Id.idNotFound_animalIdentifier);
        private EditText _notesTextField => FindViewById<EditText>(Resource.Id.idFound_notes_edit);
        private Button _saveButton => FindViewById<Button>(Resource.Id.captureAudit_save_button);
        /// <summary>
        /// True only when editing with unsaved changes.
        /// </summary>
        public bool ShowDiscardDialog => ViewModel.HasChanges && IsEdit;

        protected override void Initialise()
        {
            ViewModel.Initialise(IsEdit);
            
            Done.Visibility = ViewStates.Gone;
            Next.Visibility = ViewStates.Gone;

            _notesTextField.RequestFocus();

            // Each edit sends the note to the view model and recomputes the Back label, since
            // ShowDiscardDialog depends on HasChanges.
            _notesTextField.AfterTextChanged += (s, e) =>
            {
                ViewModel.UpdateNoteText(_notesTextField.Text);
                UpdateNavigationButtons();
            };
        }

        private void UpdateNavigationButtons()
        {
            SafeRunOnUiThread(() =>
            {
                Back.Text = ShowDiscardDialog ? "Discard" : "Back";
            });
        }

        protected override void OnResume()
        {
            _enteredId.Text = ViewModel.HerdAuditEnteredId;
            // The notes are reloaded from the view model on every resume, and the caret is then
            // moved to the end.
            _notesTextField.Text = ViewModel.NotesText;
            _saveButton.Click += SaveButton_Click;
            Next.Enabled = ViewModel.CanNext;
            ShowKeyboard(_notesTextField, 200);
            _notesTextField.SetSelection(_notesTextField.Text.Length);

            base.OnResume();
        }

        protected override void OnPause()
        {
            _saveButton.Click -= SaveButton_Click;

            base.OnPause();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // A new capture always saves; an edit saves only when it has changes. For example,
            // opening an edit and pressing Save without typing just closes the screen.
            if (!IsEdit || ShowDiscardDialog)
            {
                ViewModel.SaveNotFound();
            }

            Finish();
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // This checks window focus rather than field focus, so any press outside the notes
            // field hides the keyboard while the window is focused.
            if (ev.Action == MotionEventActions.Down && _notesTextField.HasWindowFocus)
            {
                var outRect = new Rect();
                _notesTextField.GetGlobalVisibleRect(outRect);
                if (!outRect.Contains((int)ev.RawX, (int)ev.RawY))
                {
                    HideKeyboard();
                }
            }

            return base.DispatchTouchEvent(ev);
        }

        protected void GoHome()
        {
            ClearToHome();
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            // Next's enabled state is taken again from CanNext each time interaction is
            // re-enabled.
            Next.Enabled = ViewModel.CanNext;
        }

        private void Next_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;
            Finish();
        }

        protected override void BackButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            // Confirming closes without saving. The last callback re-enables interaction if the
            // user stays.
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
    }
}
