/*
 * Calving step that records the calf's current location, built on the generic NAIT destination
 * activity. The typed view model is passed to the base through ViewModelRedirect. NextActivityType
 * picks the follow-on screen: assistance entry when not editing and not resolving a temp tag or
 * when assistance comes next, otherwise the summary.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Location", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    [NavigationScreen(EventScreen.CalvingLocation)]
    public class CalvingCurrentLocationActivity : NaitDestinationActivity<CalvingEvent>
    {
        public CalvingCurrentLocationViewModel ViewModel { get; set; }
        protected override NaitDestinationViewModel<CalvingEvent> ViewModelRedirect => ViewModel;

        protected override Type NextActivityType
        {
            get
            {
                // Example: while editing, this returns the summary. For a new event that is
                // resolving a temp tag with AssistanceIsNext false, it also returns the summary.
                if (!IsEdit && (!ViewModel.IsResolvingTempTag || ViewModel.AssistanceIsNext))
                {
                    return typeof(EnterAssistanceActivity);
                }
                else
                {
                    return typeof(CalvingEventSummaryActivity);
                }
            }
        }

        public CalvingCurrentLocationActivity() : base(nameof(CalvingCurrentLocationActivity))
        {
        }

        protected override void Initialise()
        {
            // Set before base.Initialise so the base setup sees it.
            ForceShowDiscard = true;
            base.Initialise();
        }

        protected override void GoToNextScreen()
        {
            // Moves on through the navigation helper with true, not through NextActivityType.
            NavigateToScreen(GetNextScreen(true));
        }
    }
}
