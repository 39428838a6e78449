/*
 * Picks the event date and also captures the assessor name on the same screen, building on
 * PickDateActivity. Assessor text flows into AssessorViewModel, and its ValidationChanged event
 * sets the error text and the Next state. Next validates and records the assessor before the base
 * date handling, and GoToNextScreen then records the date and moves on. Back offers a discard
 * dialog when the batch already holds animal events and the screen is not editing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class PregnancyDiagnosisDateAssessorActivity : PickDateActivity
    {
        public DiscardEventViewModel DiscardViewModel { get; set; }
        /// <summary>
        /// True only for a new entry whose batch already has events. For example, a count of 3 with
        /// IsEdit false shows the dialog and labels Back "Delete".
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        public PregnancyDiagnosisAssessorViewModel AssessorViewModel { get; set; }
        public EditText Assessor { get; private set; }

        public PregnancyDiagnosisDateAssessorActivity() : base(Resource.Layout.ActivityPregnancyDiagnosisDateAssessor)
        {
        }

        protected override void OnResume()
        {
            base.OnResume();
            // AssessorViewModel may be null here, so it is reinitialised only when set. The label
            // is refreshed on each resume because the event count can change between visits.
            AssessorViewModel?.Initialise();
            Assessor.ClearFocus();
            Back.Text = ShowDiscardDialog ? "Delete" : "Back";
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Hides the keyboard for the assessor field so it does not stay open over the next
            // activity.
            HideKeyboard(Assessor);
        }

        protected override void Initialise()
        {
            base.Initialise();
            Assessor = FindViewById<EditText>(Resource.Id.pregnancydiagnosis_assessor);
            Assessor.TextChanged += Assessor_TextChanged;
            if (AssessorViewModel != null)
            {
                AssessorViewModel.AssessorValueChanged += (s, e) =>
                {
                    // Null is normalised to an empty string so that null versus "" does not cause
                    // a rewrite. The text is replaced only on a real difference, which stops the
                    // loop through Assessor_TextChanged.
                    var pAssessor = AssessorViewModel.Assessor ?? string.Empty;
                    if ((Assessor.Text ?? string.Empty) != pAssessor)
                    {
                        Assessor.Text = pAssessor;
                        Assessor.SetSelection(pAssessor.Length); // Help the users out and put the cursor at the end.
                    }
                };
                AssessorViewModel.ValidationChanged += ValidationChanged;
                // Initial validation uses false, matching the first-entry call on the other
                // pregnancy-diagnosis screens.
                AssessorViewModel.UpdateValidation(false);
            }

            Assessor.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    if (AssessorViewModel.CanNext)
                    {
                        Next.PerformClick();
                    }
                }
            };
        }

        private void ValidationChanged(object sender, string message)
        {
            FindViewById<TextView>(Resource.Id.pregnancydiagnosis_error).Text = message;
            Next.Enabled = AssessorViewModel.CanNext;
        }

        private void Assessor_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Every keystroke pushes the text into the view model and refreshes the Next label
            // from the base class's NextButtonLabel.
            AssessorViewModel.Assessor = Assessor.Text;
            // When this is non-trivial in Xamarin Forms it is turned into a command
            // we don't need that on Android.
            Next.Text = NextButtonLabel;
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            // The assessor must validate and be recorded on the event before the base class
            // handles the date.
            if (AssessorViewModel != null)
            {
                AssessorViewModel.UpdateValidation(true);
                if (!AssessorViewModel.CanNext)
                {
                    return;
                }

                AssessorViewModel.EventAssessorChanged();
            }

            base.NextButton_Click(sender, e);
        }

        protected override void GoToNextScreen()
        {
            DisableInteraction();
            // The date is stored on the event first. When editing, the base class decides where to
            // go. Otherwise the animal screen opens, and this one stays on the back stack.
            ViewModel.EventDateChanged();

            if (IsEdit)
            {
                base.GoToNextScreen();
                return;
            }

            StartActivity(new Intent(this, typeof(PregnancyDiagnosisChooseAnimalActivity)));
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();

            // On confirm, the deletion is logged, the saved event batch is removed and the user is
            // taken back. Dismissing the dialog re-enables interaction.
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() => {
                    DialogContentHelper.Build(
                        DiscardViewModel.BackDiscardConfirmationDialog,
                        this,
                        (s, e) =>
                        {
                            DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                            ViewModel.RemoveSavedEventBatch();
                            GoToPreviousScreen();
                        },
                        onDismiss: EnableInteraction).Show();
                });
            }
            else
            {
                GoToPreviousScreen();
            }
        }

        protected void HideKeyboard(View pView = null)
        {
            // Falls back to the focused view when none is given.
            var view = pView ?? CurrentFocus;
            (GetSystemService(InputMethodService) as InputMethodManager)
                .HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}
