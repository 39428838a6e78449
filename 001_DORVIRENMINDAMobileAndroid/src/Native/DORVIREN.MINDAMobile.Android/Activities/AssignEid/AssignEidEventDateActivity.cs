/*
 * Date step of the EID assignment flow: after the date is picked, it records the change on the
 * view model and, unless editing, opens the NAIT destination screen for NAIT-enrolled sessions or
 * animal selection otherwise. Back either returns straight away or, when events already exist
 * outside edit mode, asks before deleting the saved event batch.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Content.PM;
using Android.App;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class AssignEidEventDateActivity : PickDateActivity
    {
        public DiscardEventViewModel DiscardViewModel { get; set; }

        /// <summary>
        /// True only when at least one animal event exists and the screen is not in edit mode; for
        /// example, a count of 3 with IsEdit false gives true, and a count of 0 gives false.
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        protected override void OnResume()
        {
            base.OnResume();

            var backButton = FindViewById<Button>(Resource.Id.backButton);
            // The label warns that pressing back will discard the batch.
            backButton.Text = ShowDiscardDialog ? "Delete" : "Back";
        }

        protected override void GoToNextScreen()
        {
            DisableInteraction();

            ViewModel.EventDateChanged();

            if (IsEdit)
            {
                // In edit mode the base class chooses the next screen, so the NAIT routing below
                // is skipped.
                base.GoToNextScreen();
                return;
            }

            if (Session.NaitEnrolled)
            {
                StartActivity(new Intent(ApplicationContext, typeof(AssignEidNaitDestinationActivity)));
            }
            else
            {
                StartActivity(new Intent(ApplicationContext, typeof(AssignEidChooseAnimalActivity)));
            }
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();

            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    DialogContentHelper.Build(
                        DiscardViewModel.BackDiscardConfirmationDialog,
                        this,
                        (s, e) => // PositiveAction
                        {
                            DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                            ViewModel.RemoveSavedEventBatch();
                            GoToPreviousScreen();
                        },
                        null,
                        EnableInteraction,
                        null).Show();
                });
            }
            else
            {
                GoToPreviousScreen();
            }
        }
    }
}
