/*
 * Location step of the assign-EID flow: it reuses the generic NAIT destination screen with the
 * assign-EID view model and moves on to the animal chooser.
 */
namespace DORVIREN.MINDAMobile.Android
{
    using DORVIREN.MINDAMobile.Core.Domain.Events;
    using DORVIREN.MINDAMobile.Core.ViewModels;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Views;
    using Debug = System.Diagnostics.Debug;
    using System;

    [Activity(Label = "Location", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class AssignEidNaitDestinationActivity : NaitDestinationActivity<AssignEidEvent>
	{
        protected override string ScreenTitle => "Location";

        /// <summary>
        /// The generic base class reaches the concrete view model only through this redirect.
        /// </summary>
        protected override NaitDestinationViewModel<AssignEidEvent> ViewModelRedirect => ViewModel;

        public AssignEidNaitDestinationViewModel ViewModel { get; set; }

        protected override Type NextActivityType => typeof(AssignEidChooseAnimalActivity);

        public AssignEidNaitDestinationActivity()
            : base(nameof(AssignEidNaitDestinationActivity))
        {

        }

        protected override void Initialise()
        {
            // Set before base.Initialise so that the base sees it while setting up the discard
            // option.
            ForceShowDiscard = true;
            base.Initialise();
        }

        protected override void GoToNextScreen()
        {
            // Tells the view model the location changed before the base moves to the next screen.
            ViewModel.EventLocationChanged();
            base.GoToNextScreen();
        }
    }
}
