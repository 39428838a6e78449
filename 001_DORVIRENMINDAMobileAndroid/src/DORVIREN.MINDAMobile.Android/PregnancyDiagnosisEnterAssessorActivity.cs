/*
 * Captures the assessor name for the pregnancy-diagnosis event. The keyboard is shown on resume
 * and hidden on pause. The field's text and ViewModel.Assessor are kept in step in both
 * directions, and ValidationChanged drives the error text and the Next state. Next validates and
 * records the assessor, then closes the screen when editing or opens animal selection otherwise.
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

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Assessor", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class PregnancyDiagnosisEnterAssessorActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Log tag made from the app-wide tag followed by this class name.
        /// </summary>
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(PregnancyDiagnosisEnterAssessorActivity)}";
        public PregnancyDiagnosisAssessorViewModel ViewModel { get; set; }

        public PregnancyDiagnosisEnterAssessorActivity() : base(Resource.Layout.ActivityPregnancyDiagnosisAssessor)
        {
        }

        /// <summary>
        /// Read from the view model, so ViewModel must be set whenever the title is requested.
        /// </summary>
        protected override string ScreenTitle => ViewModel.Title;

        public EditText Assessor { get; private set; }

        protected override void OnResume()
        {
            // The view model is reinitialised before the keyboard is shown so the field reflects
            // current data.
            ViewModel.Initialise();
            ShowKeyboard(FindViewById(Resource.Id.pregnancydiagnosis_assessor));
            base.OnResume();
        }

        protected override void OnPause()
        {
            HideKeyboard(FindViewById(Resource.Id.pregnancydiagnosis_assessor), HideSoftInputFlags.NotAlways);
            base.OnPause();
        }

        protected override void Initialise()
        {
            // Sets the Next label before the field is wired. It depends only on IsEdit.
            UpdateNextButton();
            Assessor = FindViewById<EditText>(Resource.Id.pregnancydiagnosis_assessor);
            Assessor.TextChanged += Assessor_TextChanged;
            // Set after the TextChanged handler is attached, so the initial value goes back
            // through Assessor_TextChanged.
            Assessor.Text = ViewModel.Assessor;
            ViewModel.AssessorValueChanged += (s, e) =>
            {
                // Non-trivial bindings are converted into commands in Xamarin Forms,
                // so handle that here
                if (Assessor.Text != ViewModel.Assessor)
                {
                    // Null and empty are treated as the same here, so neither one overwrites the
                    // other.
                    if (string.IsNullOrEmpty(Assessor.Text) && string.IsNullOrEmpty(ViewModel.Assessor))
                    {
                        return; // No need to touch it, avoid wipe out on height change issue.
                    }
                    Assessor.Text = ViewModel.Assessor;
                    // The cursor is placed after the last character of the new value.
                    Assessor.SetSelection(ViewModel.Assessor.Length); // Help the users out and put the cursor at the end.
                }
            };
            ViewModel.ValidationChanged += ValidationChanged;
            Assessor.RequestFocus();
            Next.Click += NextButton_Click;

            Assessor.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    if (ViewModel.CanNext)
                    {
                        Next.PerformClick();
                    }
                }
            };

            // Never show error on the first run through
            ViewModel.UpdateValidation(false);
        }

        private void ValidationChanged(object sender, string message)
        {
            FindViewById<TextView>(Resource.Id.pregnancydiagnosis_error).Text = message;
            Next.Enabled = ViewModel.CanNext;
        }

        private void Assessor_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Every keystroke is pushed straight into the view model, which revalidates and may
            // raise AssessorValueChanged. The handler above stops the loop because the texts then
            // match.
            ViewModel.Assessor = Assessor.Text;
            // When this is non-trivial in Xamarin Forms it is turned into a command
            // we don't need that on Android.
            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // For example, when editing, the button reads "Done" and Next closes the screen
            // instead of moving on.
            Next.Text = IsEdit ? "Done" : "Next";
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            ViewModel.UpdateValidation(true);
            // On failure, interaction is restored so the user can correct the name.
            if (!ViewModel.CanNext)
            {
                EnableInteraction();
                return;
            }

            // Writes the assessor onto the event before leaving the screen.
            ViewModel.EventAssessorChanged();

            if (IsEdit)
            {
                Finish();
                return;
            }

            // A new entry continues to animal selection. This activity is not finished, so it
            // stays on the back stack.
            StartActivity(new Intent(this, typeof(PregnancyDiagnosisChooseAnimalActivity)));
        }
    }
}
