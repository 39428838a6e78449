/*
 * Date step of the removal workflow, built on the shared date picker. A new event moves on to
 * current location when the view model reports NAIT enrollment, and to animal selection otherwise;
 * an edit defers to the base step. When animal events exist and the screen isn't an edit, Back
 * reads Delete and asks for confirmation before going back.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait
    )]
    public class RemovalPickDateActivity : PickDateActivity
    {
        public DiscardEventViewModel DiscardViewModel { get; set; }
        /// <summary>
        /// True for a new event with at least one animal event, for example a count of 2 outside
        /// edit mode; false for a count of 0 or for any edit.
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        protected override bool ShowAnimalHeader => DiscardViewModel.AnimalEventCount == 1;

        protected override void OnResume()
        {
            base.OnResume();
            // Set on resume so the label matches the current count after returning from later
            // steps.
            Back.Text = ShowDiscardDialog ? "Delete" : "Back";
        }

        protected override void GoToNextScreen()
        {
            DisableInteraction();
            if (IsEdit)
            {
                base.GoToNextScreen();
                return;
            }

            // NAIT flow
            if (ViewModel.EnrolledInNait)
            {
                StartActivity(new Intent(this, typeof(CurrentLocationActivity)));
                return;
            }

            // non-NAIT flow
            StartActivity(new Intent(this, typeof(RemovalChooseAnimalsActivity)));
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();
            // Confirming logs the user's choice before going back; the dialog is built with
            // EnableInteraction.
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    var dialog = DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
                    {
                        DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                        GoToPreviousScreen();
                    }, null, EnableInteraction);

                    dialog.Show();
                });
            }
            else
            {
                GoToPreviousScreen();
            }
        }
    }
}
