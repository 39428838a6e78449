/*
 * Date step of the dry-off workflow. It extends the shared date picker so the chosen date also
 * reaches the dry-off view model before the base class moves on.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class DryOffEventDateActivity : PickDateActivity
    {
        public DryOffDateViewModel DryOffViewModel { get; set; }

        protected override void GoToNextScreen()
        {
            // Interaction is disabled first, both view models get the same date, and only then
            // does the base navigation run.
            DisableInteraction();
            ViewModel.EventDateChanged();
            DryOffViewModel.EventDateChanged(ViewModel.Date);
            base.GoToNextScreen();
        }

        private void MoveFirstDoseDateConfirmed(object s, DialogClickEventArgs de)
        {
            ViewModel.UpdateEvent();
            DryOffViewModel.MoveFirstDoseDateToEventDate(ViewModel.Date);
            GoToNextScreen();
        }
    }
}
