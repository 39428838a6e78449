/*
 * Given-by step of the dry-off workflow. It types the shared given-by screen to DryOffEvent, gives
 * it the dry-off view model, and sends it to the dry-off summary.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Android.Activities.Health;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Given by",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class DryOffEventGivenByActivity : AbstractEventGivenByActivity<DryOffEvent>
    {
        /// <summary>
        /// The view model is resolved from the IoC container as the argument to the base
        /// constructor, so it exists before any code in the base class runs.
        /// </summary>
        public DryOffEventGivenByActivity()
            : base(IoC.Get<DryOffEventGivenByViewModel>())
        {
        }

        public override Type SummaryNextScreenType()
        {
            return typeof(DryOffSummaryActivity);
        }
    }
}
