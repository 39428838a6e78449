/*
 * Multi-animal picker for a NAIT movement. It turns on the Add-from-group button and uses its own
 * lookup tracking label. After the base class's GoToNextScreen runs, it either closes (edit mode)
 * or opens the movement's destination screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>The animals moved in a NAIT movement; their destination is chosen next.</summary>
    [Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class NaitMovementChooseAnimalsActivity : ChooseMultipleAnimalsActivity
    {
        public override bool ShowAddFromGroupButton => true;

        public override string LookupTrackingLabel => "NAIT movement animal";

        protected override void Initialise()
        {
            // Set before base.Initialise so the Discard option is forced on from the start of
            // set-up.
            ForceShowDiscard = true;
            base.Initialise();
        }

        protected override void GoToNextScreen()
        {
            // The base step runs first; the navigation below follows it.
            base.GoToNextScreen();

            if (IsEdit)
            {
                Finish();
                return;
            }

            StartActivity(new Intent(this, typeof(NaitMovementDestinationActivity)));
        }
    }
}
