/*
 * Two concrete NAIT location steps for a NaitMovementEvent. Together they chain current location,
 * then animal choice, then destination, then summary. Each one exposes its typed ViewModel through
 * ViewModelRedirect, names its next screen, and passes its class name as the log tag.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>The NAIT location the moving animals come from; the animals are chosen next.</summary>
    [Activity(Label = "From", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitCurrentLocationActivity : NaitDestinationActivity<NaitMovementEvent>
    {
        public NaitCurrentLocationViewModel ViewModel { get; set; }

        public NaitCurrentLocationActivity() : base(nameof(NaitCurrentLocationActivity))
        {
        }

        /// <summary>
        /// The base Initialise reads ViewModelRedirect, so ViewModel must already be assigned when
        /// Initialise runs.
        /// </summary>
        protected override NaitDestinationViewModel<NaitMovementEvent> ViewModelRedirect => ViewModel;

        protected override Type NextActivityType => typeof(NaitMovementChooseAnimalsActivity);

        protected override void Initialise()
        {
            // Only the first step of the movement forces Discard to show; the destination step
            // keeps the base behaviour.
            ForceShowDiscard = true;
            base.Initialise();
        }
    }

    /// <summary>The NAIT location the animals move to; the summary follows.</summary>
    [Activity(Label = "Destination", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitMovementDestinationActivity : NaitDestinationActivity<NaitMovementEvent>
    {
        public NaitMovementDestinationViewModel ViewModel { get; set; }

        public NaitMovementDestinationActivity() : base(nameof(NaitMovementDestinationActivity))
        {
        }

        protected override NaitDestinationViewModel<NaitMovementEvent> ViewModelRedirect => ViewModel;

        protected override Type NextActivityType => typeof(NaitMovementEventSummaryActivity);
    }
}
