/*
 * The destination-location step of the feeder-calf flow. It shares the current-location layout but
 * is typed to NaitOnlyDestinationLocationViewModel. The summary reopens it to edit a destination,
 * including after its missing-destination dialog.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android {

    [Activity(
        Label = "Destination",
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.Orientation,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitOnlyFeederCalfDestinationLocationActivity : AbstractNaitOnlyLocationActivity<NaitOnlyDestinationLocationViewModel> {

        /// <summary>
        /// The summary screen follows the destination, so both location screens are passed before
        /// the user reaches Done.
        /// </summary>
        protected override Type NextActivityType =>
            typeof(NaitOnlyFeederCalfEventSummaryActivity);

        protected readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfDestinationLocationActivity)}";

        public NaitOnlyFeederCalfDestinationLocationActivity() : base(Resource.Layout.activity_nait_feedercalf_location) { }
    }
}
