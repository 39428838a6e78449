/*
 * Specialises the generic destination activity for RemovalEvent, in portrait only, by supplying
 * its view model, the next screen type and a forced discard option.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Location", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class CurrentLocationActivity : NaitDestinationActivity<RemovalEvent>
	{
        public CurrentLocationViewModel ViewModel { get; set; }

        public CurrentLocationActivity() : base("CurrentLocationActivity") { }

        /// <summary>
        /// Hands the settable ViewModel property to the base class as its destination view model.
        /// </summary>
        protected override NaitDestinationViewModel<RemovalEvent> ViewModelRedirect => ViewModel;

        protected override Type NextActivityType => typeof(RemovalChooseAnimalsActivity);

        protected override void Initialise()
        {
            // Set before base.Initialise, so the flag is already true while the base
            // initialisation runs.
            ForceShowDiscard = true;
            base.Initialise();
        }
    }
}
