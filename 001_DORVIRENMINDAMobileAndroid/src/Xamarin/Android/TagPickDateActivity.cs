/*
 * Date step of the tag flow: on continue it disables interaction, then in edit mode uses
 * PickDateActivity's own handling, otherwise opens TagChooseAnimalActivity.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class TagPickDateActivity : PickDateActivity
    {
        protected override void GoToNextScreen()
        {
            DisableInteraction();

            if (IsEdit)
            {
                base.GoToNextScreen();
                return;
            }

            StartActivity(new Intent(this, typeof(TagChooseAnimalActivity)));
        }
    }
}
