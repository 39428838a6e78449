/*
 * Sets up the dry-off version of the shared health treatment details screen. It names the dry-off
 * screens that follow it and gets its view model from the IoC container when it is built.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Treatment details", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation,
		WindowSoftInputMode = SoftInput.AdjustResize
    )]
    public class DryOffTreatmentDetailsActivity : HealthTreatmentDetailsActivity
    {
		/// <summary>
		/// Moving forward from treatment details goes to the dry-off given-by step.
		/// </summary>
		protected override Type NextScreenType { get { return typeof(DryOffEventGivenByActivity); } }
		protected override Type SummaryScreenType { get { return typeof(DryOffSummaryActivity); } }

		public DryOffTreatmentDetailsActivity():base()
		{
			// Resolved once for each instance in the constructor, so every activity object holds
			// its own view model from the container.
			ViewModel = IoC.Get<DryOffTreatmentDetailsViewModel>();
		}
	}
}
