/*
 * Provides the date step of the movement flow on top of PickDateActivity. In a new flow it moves
 * on to the movement type screen; when reached with IsEdit set, it leaves navigation to the base
 * class. Back asks for confirmation before discarding only when animal events already exist and
 * this is not an edit.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class NaitMovementPickDateActivity : PickDateActivity
	{
	    public DiscardEventViewModel DiscardViewModel { get; set; }

	    /// <summary>
	    /// For example, with 2 animal events and IsEdit false, this is true, so Back reads "Delete"
	    /// and shows the discard dialog. With 0 events, or during an edit, Back goes straight to
	    /// the previous screen.
	    /// </summary>
	    protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

		/// <summary>
		/// The animal header appears only when exactly one animal event is in progress.
		/// </summary>
		protected override bool ShowAnimalHeader => DiscardViewModel.AnimalEventCount == 1;

	    protected override void OnResume()
	    {
	        base.OnResume();
	        Back.Text = ShowDiscardDialog ? "Delete" : "Back";
	    }

        protected override void GoToNextScreen()
        {
            DisableInteraction();
            // In edit mode the base class decides how to return, so the type screen is not pushed
            // again.
            if (IsEdit)
            {
                base.GoToNextScreen();
            }
            else
            {
                StartActivity(new Intent(this, typeof (NaitMovementTypeActivity)));
            }
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() => DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
                {
                    // The confirmed delete is logged before navigating back.
                    DiscardViewModel.LogUserConfirmedDeleteFromDialog();

                    GoToPreviousScreen();
                }, null, EnableInteraction).Show());
            }
            else
            {
                GoToPreviousScreen();
            }
        }
    }
}
