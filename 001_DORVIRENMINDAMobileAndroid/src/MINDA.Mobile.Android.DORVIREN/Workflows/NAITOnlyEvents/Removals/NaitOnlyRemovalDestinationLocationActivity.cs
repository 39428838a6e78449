/*
 * Destination-location step of the removal workflow. It reuses AbstractNaitOnlyLocationActivity
 * and the shared location layout, but binds NaitOnlyDestinationLocationViewModel instead of the
 * current-location one.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Destination", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitOnlyRemovalDestinationLocationActivity : AbstractNaitOnlyLocationActivity<NaitOnlyDestinationLocationViewModel>
    {
        protected readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRemovalDestinationLocationActivity)}";

        public NaitOnlyRemovalDestinationLocationActivity() : base(Resource.Layout.activity_nait_only_location)
        {
        }


        /// <summary>
        /// Like the current-location step, this step leads to the removal event summary.
        /// </summary>
        protected override Type NextActivityType => typeof(NaitOnlyRemovalEventSummaryActivity);
    }
}
