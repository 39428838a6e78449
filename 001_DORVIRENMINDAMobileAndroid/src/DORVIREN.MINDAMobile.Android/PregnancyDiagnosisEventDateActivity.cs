/*
 * Handles the date-only step of a pregnancy diagnosis. It stores the picked date on the event,
 * then lets the base class move on when editing, or opens animal selection otherwise.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class PregnancyDiagnosisEventDateActivity : PickDateActivity
    {
        protected override void GoToNextScreen()
        {
            DisableInteraction();
            ViewModel.EventDateChanged();

            if (IsEdit)
            {
                base.GoToNextScreen();
                return;
            }

            // Started from the application context rather than from this activity. The date
            // activity itself is not finished.
            StartActivity(new Intent(ApplicationContext, typeof(PregnancyDiagnosisChooseAnimalActivity)));
        }
    }
}
