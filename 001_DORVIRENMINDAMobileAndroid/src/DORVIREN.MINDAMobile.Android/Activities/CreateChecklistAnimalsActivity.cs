/*
 * Shows the create-flow version of the generic checklist animals screen, reached after the name
 * step, with auto-focus on load and its own title and tracking label. When the base class moves
 * on, it returns to the home screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animals", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class CreateChecklistAnimalsActivity : GenericChecklistAnimalsActivity<CreateChecklistAnimalsViewModel>
    {
        protected override bool ShowAnimalHeader => false;

        protected override string ScreenTitle
        {
            get
            {
                return "Animals";
            }
        }

        protected override bool ShouldAutoFocusOnLoad => true;

        public override string LookupTrackingLabel => "Checklist animal";

        /// <summary>
        /// ClearTop brings an existing HomeActivity in the task to the front and closes the
        /// activities above it, which ends the create flow.
        /// </summary>
        protected override void GoToNextScreen()
        {
            var intent = new Intent(this.ApplicationContext, typeof(HomeActivity));
            intent.AddFlags(ActivityFlags.ClearTop);                            
            this.StartActivity(intent);
        }
    }
}
