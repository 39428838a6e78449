/*
 * Runs the Android screen for writing or editing an animal note and picking its category, with a
 * view model holding the note state. Initialise wires the next button, text box and category
 * spinner to that view model, and each text or category change is pushed into it before the
 * navigation buttons are refreshed. When editing, OnResume shows the dates, starts the auto-save
 * and last-modified debouncers and subscribes to download-service events for the note being
 * deleted or modified. OnPause undoes those subscriptions and cancels the debouncers, so resume
 * and pause must stay paired. Without herd record permission, the text box, spinner and next
 * button are left read-only or disabled.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// ConfigurationChanges = Orientation tells Android the activity handles orientation changes
    /// itself instead of being recreated, and the screen is locked to portrait.
    /// </summary>
    [Activity(Label = "AddNotes", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddNoteActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Must be assigned before Initialise runs, because Initialise and ScreenTitle dereference
        /// it without a null check.
        /// </summary>
        public AddNoteViewModel ViewModel { get; set; }

        public AddNoteActivity() : base(Resource.Layout.WorkflowAnimalAddNote)
        {
        }

        protected AlertDialog CurrentDialog;
        private Spinner _spinnerCategories;
        /// <summary>
        /// These expression-bodied properties call FindViewById on every read, so each access looks
        /// the view up again in the layout passed to the base constructor.
        /// </summary>
        private EditText _noteTextBox => FindViewById<EditText>(Resource.Id.noteTextBox);
        private Button _nextButton => FindViewById<Button>(Resource.Id.next);
        private TextView _warningMessage => FindViewById<TextView>(Resource.Id.warningMessage);
        private TextView _createdDate => FindViewById<TextView>(Resource.Id.createdDate);
        private TextView _lastModifiedDate => FindViewById<TextView>(Resource.Id.lastModifiedDate);
        private RelativeLayout _dateLayout => FindViewById<RelativeLayout>(Resource.Id.dateLayout);
        protected override string ScreenTitle => ViewModel.Title;
        protected override bool ShowAnimalHeader => false;

        /// <summary>
        /// Set to true while a non-cancelable deleted or modified dialog is open, and reset in that
        /// dialog's onDismiss just before the activity finishes.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; private set; }

        protected override void Initialise()
        {
            ViewModel.Initialise();

            // Without permission the click handler is never attached, so the blank, disabled
            // button cannot save anything.
            if (ViewModel.HasCurrentHerdRecordPermission)
            {
                _nextButton.Click += NextButton_Click;
                _nextButton.Text = ViewModel.NextText;
            }
            else
            {
                _nextButton.Text = string.Empty;
                _nextButton.Enabled = false;
            }

            InitialiseTextBox();
            InitialiseCategories();
        }

        private void InitialiseTextBox()
        {
            if (!ViewModel.HasCurrentHerdRecordPermission)
            {
                // A null KeyListener blocks typing, and with focus and cursor also off the field
                // still shows the note but cannot be edited.
                _noteTextBox.KeyListener = null;
                _noteTextBox.Focusable = false;
                _noteTextBox.SetCursorVisible(false);
            }

            _noteTextBox.AfterTextChanged += delegate
            {
                // Because the test is >=, the warning appears once the text reaches the limit
                // itself; with a limit of 500, a 500-character note shows it. Invisible, unlike
                // Gone, keeps the warning's layout space.
                if (_noteTextBox.Text.Length >= ViewModel.MAX_NOTE_LENGTH)
                {
                    _warningMessage.Visibility = ViewStates.Visible;
                    _warningMessage.Text = ViewModel.MaxLengthReachedMessage;
                }
                else
                {
                    _warningMessage.Visibility = ViewStates.Invisible;
                }

                // Every change, including the one caused by SetInputState assigning the stored
                // note, is passed to the view model.
                ViewModel.UpdateNoteText(_noteTextBox.Text);
                UpdateNavigationButtons();
            };
        }

        private void ShowDateView()
        {
            _dateLayout.Visibility = ViewStates.Visible;
            _createdDate.Text = ViewModel.CreatedDateText;
            _lastModifiedDate.Text = ViewModel.LastModifiedDateText;
            // This handler is added on each resume while editing and removed in OnPause; without
            // that removal, repeated resumes would stack duplicate handlers.
            ViewModel.UpdateLastModified += UpdateLastModified;
        }

        /// <summary>
        /// Views may only be touched on the UI thread, so the label update is posted there
        /// whichever thread raises the event.
        /// </summary>
        private void UpdateLastModified() => RunOnUiThread(() => _lastModifiedDate.Text = ViewModel.LastModifiedDateText);

        private void NextButton_Click(object sender, System.EventArgs e)
        {
            ViewModel.SaveNoteForUpload();
            Finish();
        }

        protected override void SetInputState()
        {
            _noteTextBox.Text = ViewModel.AnimalNote.Note;
            UpdateNavigationButtons();
        }


        /// <summary>
        /// Mirrors the editing branch of OnResume; removing a handler that was never added is a
        /// no-op in C#, so this also runs safely when not editing.
        /// </summary>
        protected override void OnPause()
        {
            ViewModel.UpdateLastModified -= UpdateLastModified;
            MindaApplication.AnimalNotesDownloadService.EditingNoteDeleted -= ShowDeletedModal;
            MindaApplication.AnimalNotesDownloadService.EditNoteModifed -= ShowEditedModal;
            ViewModel.CancelDebouncers();

            HideKeyboard(CurrentFocus, 0);
            base.OnPause();
        }

        private void ShowEditedModal()
        {
            // The debouncers are stopped before the dialog appears, so auto-save and last-modified
            // updates do not keep running behind it.
            ViewModel.CancelDebouncers();

            SafeRunOnUiThread(() =>
            {
                DisableInteraction();
                DialogShownIsNotAutoDismissable = true;
                var dialog = DialogContentHelper.Build(
                    ViewModel.CurrentNoteModifiedDialog,
                    this,
                    onDismiss: () =>
                    {
                        ViewModel.EditedNoteReceivedUpdate();
                        DialogShownIsNotAutoDismissable = false;
                        Finish();
                    });
                // The dialog cannot be cancelled by Back or an outside touch, so dismissing it
                // through its own content is the only way out, and that path always finishes the
                // activity.
                dialog.SetCancelable(false);
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            });
        }

        /// <summary>
        /// Follows the same flow as ShowEditedModal and differs only in the dialog content it
        /// shows.
        /// </summary>
        private void ShowDeletedModal()
        {
            ViewModel.CancelDebouncers();

            SafeRunOnUiThread(() =>
            {
                DisableInteraction();
                DialogShownIsNotAutoDismissable = true;
                var dialog = DialogContentHelper.Build(
                    ViewModel.CurrentNoteDeletedDialog,
                    this,
                    onDismiss: () =>
                    {
                        ViewModel.EditedNoteReceivedUpdate();
                        DialogShownIsNotAutoDismissable = false;
                        Finish();
                    });
                dialog.SetCancelable(false);
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Re-enables interaction that BackButton_Click or one of the modals may have disabled
            // before the pause.
            EnableInteraction();

            if (ViewModel.Editing)
            {
                ShowDateView();
                ViewModel.StartAutoSaveDebouncer();
                ViewModel.StartLastModifiedDebouncer();
                MindaApplication.AnimalNotesDownloadService.EditingNoteDeleted += ShowDeletedModal;
                MindaApplication.AnimalNotesDownloadService.EditNoteModifed += ShowEditedModal;
            }
            else
            {
                _dateLayout.Visibility = ViewStates.Gone;
            }

            if (ViewModel.HasCurrentHerdRecordPermission)
            {
                // The cursor is placed after the last character, so with 12 characters
                // SetSelection puts it at index 12.
                ShowKeyboard(_noteTextBox);
                _noteTextBox.RequestFocus();
                _noteTextBox.SetSelection(_noteTextBox.Text.Length);
            }
            else
            {
                HideKeyboard(null);
            }
        }

        private void UpdateNavigationButtons()
        {
            RunOnUiThread(() =>
            {
                _nextButton.Enabled = ViewModel.CanNext;
                // The label reads "Discard" whenever the view model reports changes that can be
                // discarded.
                Back.Text = ViewModel.CanDiscard ? "Discard" : "Back";
            });
        }

        protected override void BackButton_Click(object sender, System.EventArgs args)
        {
            // Ignores repeat taps while a dialog is open; interaction comes back through the
            // dialog's onDismiss or OnResume.
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            if (ViewModel.CanDiscard)
            {
                CurrentDialog = DialogContentHelper.Build(
                    ViewModel.DiscardDialog,
                    this,
                    positiveButtonCallback: (s, e) =>
                    {
                        ViewModel.DiscardChanges();
                        Finish();
                    },
                    onDismiss: () =>
                    {
                        EnableInteraction();
                    });

                CurrentDialog.Show();
                return;
            }

            // When there is nothing to confirm, the changes are discarded and the screen closes
            // straight away.
            ViewModel.DiscardChanges();
            Finish();
        }

        private void InitialiseCategories()
        {
            _spinnerCategories = FindViewById<Spinner>(Resource.Id.spinnerCategories);
            // The names keep the order of AnimalNoteCategories, so Category_ItemSelected can map a
            // spinner position back to a category by index.
            var adapter = new ArrayAdapter<string>(this, Resource.Layout.SpinnerItem, ViewModel.AnimalNoteCategories.Select(x => x.CategoryName).ToArray());
            _spinnerCategories.Adapter = adapter;
            _spinnerCategories.SetSelection(ViewModel.AnimalNoteCategories.IndexOf(ViewModel.SelectedCategory));
            _spinnerCategories.Enabled = ViewModel.HasCurrentHerdRecordPermission;
            _spinnerCategories.ItemSelected += Category_ItemSelected;
            _spinnerCategories.Focusable = true;
            _spinnerCategories.FocusChange += DropDownFocusChanged;
            // Focus is cleared when a child view is removed, so the next focus gain can trigger
            // DropDownFocusChanged again.
            _spinnerCategories.ChildViewRemoved += (s, e) =>
            {
                _spinnerCategories.ClearFocus();
            };
        }

        private void Category_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Relies on the adapter order matching AnimalNoteCategories; position 2 selects the
            // third category.
            ViewModel.SelectedCategory = ViewModel.AnimalNoteCategories.ElementAt(e.Position);
            ViewModel.UpdateNoteCategory(ViewModel.SelectedCategory.Id);
            _spinnerCategories.SelectedView.SetBackgroundColor(Resources.GetColor(Resource.Color.currentSelectedInnerBoarder));
            _spinnerCategories.ClearFocus();

            UpdateNavigationButtons();
        }

        /// <summary>
        /// Opens the dropdown whenever the spinner gains focus, not only when it is tapped
        /// directly.
        /// </summary>
        private void DropDownFocusChanged(object s, View.FocusChangeEventArgs e)
        {
            if (_spinnerCategories.HasFocus)
            {
                _spinnerCategories.PerformClick();
            }
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // A touch-down outside the focused spinner clears its focus. Raw screen coordinates
            // are used because GetGlobalVisibleRect also returns screen coordinates, and the event
            // is always passed on to the base class.
            if (ev.Action == MotionEventActions.Down && _spinnerCategories.IsFocused)
            {
                Rect outRect = new Rect();
                _spinnerCategories.GetGlobalVisibleRect(outRect);
                if (!outRect.Contains((int)ev.RawX, (int)ev.RawY))
                {
                    _spinnerCategories.ClearFocus();
                }
            }
            return base.DispatchTouchEvent(ev);
        }

        /// <summary>
        /// Does not open the keyboard itself; it only sets the window to resize when the soft
        /// keyboard appears.
        /// </summary>
        public override void ShowKeyboard(View pView)
        {
            Window.SetSoftInputMode(SoftInput.AdjustResize);
        }
    }
}
