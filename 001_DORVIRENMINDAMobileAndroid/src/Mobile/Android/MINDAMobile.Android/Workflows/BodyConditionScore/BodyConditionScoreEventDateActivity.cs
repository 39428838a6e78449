/*
 * Handles the date step of a body condition score event. On Next it tells the view model the date
 * changed. In edit mode it then defers to base navigation; otherwise it opens the animal-choice
 * screen. Back becomes Delete when animals are already recorded and the event is not being edited,
 * and it removes the saved batch after the user confirms.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity (Label = "Date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]	
	public class BodyConditionScoreEventDateActivity : PickDateActivity
	{
		public DiscardEventViewModel DiscardViewModel { get; set; }

		/// <summary>
		/// For example, an AnimalEventCount of 3 outside edit mode gives true; a count of 0, or any
		/// edit, gives false.
		/// </summary>
		protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;
		protected override void OnResume()
		{
			base.OnResume();
			// Set on every resume, because the animal count can change while another screen is
			// open.
			FindViewById<Button>(Resource.Id.BackButton).Text = ShowDiscardDialog ? "Delete" : "Back";
		}

		protected override void GoToNextScreen()
		{
			DisableInteraction ();

			ViewModel.EventDateChanged ();
									
			if (IsEdit)
			{
				base.GoToNextScreen ();
			}
			else
			{
				StartActivity (new Intent (this.ApplicationContext, typeof (BodyConditionScoreChooseAnimalActivity)));
			}
		}

		protected override void BackButton_Click(object sender, EventArgs eventArgs)
		{
			DisableInteraction();

			if (ShowDiscardDialog)
			{
				SafeRunOnUiThread(() =>
				{
					// The dismiss callback re-enables interaction, so cancelling leaves the screen
					// usable. Confirming logs the choice, drops the saved batch and goes back.
					DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
					{
						DiscardViewModel.LogUserConfirmedDeleteFromDialog();
						ViewModel.RemoveSavedEventBatch();
						GoToPreviousScreen();
					}, null, EnableInteraction).Show();
				});
			}
			else
			{
				GoToPreviousScreen();
			}
		}
	}
}
