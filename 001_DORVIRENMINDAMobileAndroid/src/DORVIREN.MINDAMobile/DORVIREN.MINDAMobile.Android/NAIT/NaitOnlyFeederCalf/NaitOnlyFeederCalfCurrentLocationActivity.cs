/*
 * The current-location step of the feeder-calf flow. It hands its layout and a
 * NaitOnlyLocationViewModel to the abstract location base. The sale date screen opens it in a new
 * event, and the summary opens it to edit.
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
          Label = "Location"
        , ScreenOrientation = ScreenOrientation.Portrait
        , ConfigurationChanges = ConfigChanges.Orientation
        , WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitOnlyFeederCalfCurrentLocationActivity : AbstractNaitOnlyLocationActivity<NaitOnlyLocationViewModel> {

        /// <summary>
        /// Names the destination location activity as the next step. The summary's Done check also
        /// sends the user back here when the current location is missing.
        /// </summary>
        protected override Type NextActivityType =>
            typeof(NaitOnlyFeederCalfDestinationLocationActivity);

        protected readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfCurrentLocationActivity)}";

        public NaitOnlyFeederCalfCurrentLocationActivity() : base(Resource.Layout.activity_nait_feedercalf_location) { }
    }
}
