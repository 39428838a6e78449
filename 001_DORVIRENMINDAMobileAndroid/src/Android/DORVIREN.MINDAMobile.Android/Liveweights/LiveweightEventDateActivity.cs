/*
 * The date step of a liveweight batch. Choosing a date records the change, then either opens the
 * animal chooser for a new batch or returns through the base step when editing. When the discard
 * view model reports animal events and this is not an edit, Back becomes Delete. It then asks for
 * confirmation before removing the saved batch and going back.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date"
        , ConfigurationChanges = ConfigChanges.Orientation
	    , ScreenOrientation = ScreenOrientation.Portrait)]
    public class LiveweightEventDateActivity : PickDateActivity
    {
        public DiscardEventViewModel DiscardViewModel { get; set; }

        /// <summary>
        /// For example, with two animal events and no edit this is true; with zero events, or with
        /// any count while editing, it is false.
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        protected override void OnResume()
        {
            base.OnResume();
            // Set on every resume, since the event count can change while other screens are on
            // top.
            FindViewById<Button>(Resource.Id.backButton).Text = ShowDiscardDialog ? "Delete" : "Back";
        }

        protected override void GoToNextScreen()
        {
            // Disable interaction
            DisableInteraction();
            // The date change is applied before either navigation, so both the summary and the
            // animal chooser see the new date.
            ViewModel.EventDateChanged();

            // Go back to summary screen
            if (IsEdit)
            {
                base.GoToNextScreen();
            }
            else
            {
                // Go to the next screen, we are entering a new batch
                StartActivity(new Intent(ApplicationContext, typeof(LiveweightChooseAnimalActivity)));
            }
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();
            if (ShowDiscardDialog)
            {

                SafeRunOnUiThread(() =>
                {
                    // The batch is removed only in the confirm action; dismissing the dialog just
                    // re-enables interaction through the final callback.
                    DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
                    {
                        DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                        ViewModel.RemoveSavedEventBatch();
                        GoToPreviousScreen();
                    },
                    null, EnableInteraction)
                    .Show();
                });
            }
            else
            {
                // Don't delete edits
                GoToPreviousScreen();
            }
        }
    }
}
