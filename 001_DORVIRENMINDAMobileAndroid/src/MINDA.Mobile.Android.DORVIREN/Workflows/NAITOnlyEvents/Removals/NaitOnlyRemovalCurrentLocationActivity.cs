/*
 * Location step of the removal workflow, reached from the Animals screen. All behaviour comes from
 * AbstractNaitOnlyLocationActivity with NaitOnlyLocationViewModel and the shared location layout.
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
    [Activity(Label = "Location", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitOnlyRemovalCurrentLocationActivity : AbstractNaitOnlyLocationActivity<NaitOnlyLocationViewModel>
    {
        protected readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRemovalCurrentLocationActivity)}";

        public NaitOnlyRemovalCurrentLocationActivity() : base(Resource.Layout.activity_nait_only_location)
        {
        }

        /// <summary>
        /// After this step the workflow moves on to the removal event summary.
        /// </summary>
        protected override Type NextActivityType => typeof(NaitOnlyRemovalEventSummaryActivity);

    }
}
