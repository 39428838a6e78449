/*
 * Read-only view of a recently recorded pregnancy diagnosis, built on the event summary screen.
 * After the base setup it hides the Done, add-another and delete buttons and makes the date,
 * assessor and diagnosis rows look non-editable. The date and assessor edit handlers do nothing,
 * and going back opens the breakdown details only when that feature is enabled.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentPregnancyDiagnosisEventActivity : PregnancyDiagnosisEventSummaryActivity
    {
        protected override bool CanEditAssessor => false;
        protected override string ScreenTitle => "Details";

        protected override void Initialise()
        {
            // The discard flag is set before base.Initialise so the base setup sees it. The
            // read-only changes come after it, once the base class has set up the controls they
            // change.
            ForceHideDiscard = true;
            base.Initialise();
            SetupUIForRecentEventSummary();
        }

        public void SetupUIForRecentEventSummary()
        {
            Done.Visibility = ViewStates.Gone;
            AddAnotherButton.Visibility = ViewStates.Gone;
            DeleteButton.Visibility = ViewStates.Gone;
            // Invisible, rather than Gone, removes each row's action arrow while keeping the row's
            // layout. The white background makes the row look like plain text instead of a
            // tappable item.
            FindViewById(Resource.Id.pregnancy_diagnosis_summary_event_date_row)
                .FindViewById(Resource.Id.selection_layout_action_image).Visibility = ViewStates.Invisible;
            FindViewById(Resource.Id.pregnancy_diagnosis_summary_event_date_row)
                .SetBackgroundColor(global::Android.Graphics.Color.White);
            FindViewById(Resource.Id.pregnancy_diagnosis_summary_event_assessor_row)
                .FindViewById(Resource.Id.selection_layout_action_image).Visibility = ViewStates.Invisible;
            FindViewById(Resource.Id.pregnancy_diagnosis_summary_event_assessor_row)
                .SetBackgroundColor(global::Android.Graphics.Color.White);
            FindViewById(Resource.Id.pregnancy_diagnosis_summary_event_diagnosis_row)
                .FindViewById(Resource.Id.selection_layout_action_image).Visibility = ViewStates.Invisible;
            FindViewById(Resource.Id.pregnancy_diagnosis_summary_event_diagnosis_row)
                .SetBackgroundColor(global::Android.Graphics.Color.White);
        }

        /// <summary>
        /// When the BreakdownDetails feature is disabled, this back action does nothing.
        /// </summary>
        protected override void GoBackToAnimalScreen(object sender, System.EventArgs e)
        {
            if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.BreakdownDetails))
            {
                ShowBreakdownDetails(null);
            }
        }

        /// <summary>
        /// Left empty so tapping the date or assessor row opens no editor.
        /// </summary>
        protected override void EditDate(object sender, System.EventArgs args)
        {
        }

        protected override void EditAssessor(object sender, System.EventArgs args)
        {
        }
    }
}
