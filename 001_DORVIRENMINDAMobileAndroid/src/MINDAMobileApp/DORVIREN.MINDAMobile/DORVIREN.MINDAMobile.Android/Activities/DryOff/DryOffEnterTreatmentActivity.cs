/*
 * Dry-off version of the treatment entry screen. It supplies the dry-off treatment view model and
 * names the dry-off details and summary screens that the inherited flow opens.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Treatment",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class DryOffEnterTreatmentActivity : EnterTreatmentActivity
    {
        protected override Type TreatmentDetailsScreenType => typeof(DryOffTreatmentDetailsActivity);
        protected override Type SummaryScreenType => typeof(DryOffSummaryActivity);

        public DryOffEnterTreatmentActivity()
        {
            // Resolved in the constructor, so the view model is set before any activity lifecycle
            // method runs.
            ViewModel = IoC.Get<DryOffTreatmentViewModel>();
        }
    }
}
