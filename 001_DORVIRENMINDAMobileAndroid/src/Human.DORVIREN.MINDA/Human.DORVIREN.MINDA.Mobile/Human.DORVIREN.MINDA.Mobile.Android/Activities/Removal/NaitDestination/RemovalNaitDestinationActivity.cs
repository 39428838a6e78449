/*
 * Binds the generic NAIT destination screen to removal events. The removal view model is handed to
 * the base through ViewModelRedirect, the base constructor receives this activity's name, and the
 * summary is named as the next screen.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Destination", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class RemovalNaitDestinationActivity : NaitDestinationActivity<RemovalEvent>
    {
        public RemovalNaitDestinationViewModel ViewModel { get; set; }
        protected override NaitDestinationViewModel<RemovalEvent> ViewModelRedirect => ViewModel;

        public RemovalNaitDestinationActivity()
            : base("RemovalNaitDestinationActivity")
        { }

        protected override Type NextActivityType => typeof(RemovalEventSummaryActivity);
    }
}
