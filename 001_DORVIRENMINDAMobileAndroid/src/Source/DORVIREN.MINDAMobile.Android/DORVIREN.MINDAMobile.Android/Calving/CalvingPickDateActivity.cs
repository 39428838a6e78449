/*
 * Date step of the calving flow. Interaction is turned off first; a new event then moves on to dam
 * number entry, while an edit uses the base navigation.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    [NavigationScreen(EventScreen.CalvingDate)]
    public class CalvingPickDateActivity : PickDateActivity
    {
        protected override void GoToNextScreen()
        {
            DisableInteraction();

            if (IsEdit)
                base.GoToNextScreen();
            else
                StartActivity(new Intent(this, typeof(EnterCowNumberActivity)));
        }
    }
}
