/*
 * Edits free-text notes for a calving event. SetInputState copies the event's notes into the text
 * box. The keyboard is asked for on start-up and on each resume, and hidden on pause. Next saves
 * the text to the view model and closes the screen in both new and edit modes.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Notes", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingNotes)]
	public class EnterNotesActivity : CalvingWorkflowStepBaseActivity<NotesViewModel>
	{
		protected override string ScreenTitle
		{
			get
			{
				return ScreenTitles.CalvingNotesTitle;
			}
		}

		public EnterNotesActivity()
			: base(Resource.Layout.enter_notes)
		{ }

		
		protected override void Initialise()
		{
			var saveButton = FindViewById<Button>(Resource.Id.NextButton);
			saveButton.Click += NextButton_Click;

			if (IsEdit)
			{
				// Set button text to done
				var nextButton = FindViewById<Button>(Resource.Id.NextButton);
				nextButton.Text = CommonText.DoneButtonLabel;
			}

			var notesTextArea = FindViewById<EditText>(Resource.Id.Notes);
			ShowKeyboard(notesTextArea);
		}
		
		private void NextButton_Click(object sender, EventArgs e)
		{
			var notesTextArea = FindViewById<EditText>(Resource.Id.Notes);
			// The text box is the only source for the notes, so they are saved here, just before
			// the screen closes.
			ViewModel.Update(notesTextArea.Text);

			// Finishing rather than navigating onward returns to the previous screen whether or
			// not this is an edit.
			Finish();
		}

		protected override void SetInputState()
		{
			var notesTextArea = FindViewById<EditText>(Resource.Id.Notes);
			notesTextArea.Text = ViewModel.Event.Notes;
		}

		protected override void OnPause()
		{
			// Hidden before base.OnPause so the keyboard does not stay open over the next screen.
			HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();

			var notesTextArea = FindViewById<EditText>(Resource.Id.Notes);
			ShowKeyboard(notesTextArea);
			// Focus is requested so typed input goes to the notes box right away.
			notesTextArea.RequestFocus();

			// move focus of cursor to end of text. needs to be performed after screen is visible
			notesTextArea.SetSelection(notesTextArea.Text.Length);
		}

		/// <summary>
		/// Ignores the view passed in and sets the window's soft-input mode to always visible.
		/// </summary>
		public override void ShowKeyboard(View pView)
		{
			Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
		}
	}
}
