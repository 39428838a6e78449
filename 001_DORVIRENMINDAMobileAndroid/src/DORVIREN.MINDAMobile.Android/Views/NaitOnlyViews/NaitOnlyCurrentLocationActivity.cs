/*
 * Location step of the NAIT-only workflow; its behaviour comes from the generic location base
 * class bound to NaitOnlyLocationViewModel, and this class supplies only the current-location
 * layout.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Views;
using Android.App;
using Android.Content.PM;
using Android.Views;

namespace DORVIREN.MINDAMobile.Android;

[Activity(Label = "Location", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
public class NaitOnlyCurrentLocationActivity : AbstractNaitOnlyLocationActivity<NaitOnlyLocationViewModel>
{
    /// <summary>
    /// Log tag combining the app-wide tag with this class name.
    /// </summary>
    protected readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyCurrentLocationActivity)}";

    public NaitOnlyCurrentLocationActivity() : base(Resource.Layout.NaitOnlyCurrentLocationScreen)
    {
    }
}
