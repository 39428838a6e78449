/*
 * Provides the calving-workflow screen where the user types a temporary tag ID. Each text change
 * checks the trimmed text against TempTagRegex, and the Next button is enabled only on a match.
 * GoToNextScreen runs from a button tap or the keyboard's Next/Done action. It saves the tag on
 * the view model's event data, then shows a duplicate-tag dialog, finishes (when editing) or moves
 * to the next workflow screen. The keyboard is requested on start and resume and hidden on pause.
 */
using System;
using System.Drawing;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using Color = Android.Graphics.Color;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Temporary ID", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingTempTagId)]
	public class EnterTemporaryTagActivity : CalvingWorkflowStepBaseActivity<TempTagIdViewModel>
	{
		protected override string ScreenTitle
		{
			get
			{
				return ScreenTitles.TemporaryTagNumberTitle;
			}
		}

		public EnterTemporaryTagActivity()
			: base(Resource.Layout.enter_temp_id)
		{ }
		
		protected override void Initialise()
		{
			ForceShowDiscard = true;
			var saveButton = FindViewById<Button>(Resource.Id.NextButton);
			saveButton.Click += (s, e) => GoToNextScreen();

			// When editing an existing event, the same button finishes the screen instead of
			// advancing, so its label changes to Done.
			if (IsEdit)
			{
				// Set button text to done
				var nextButton = FindViewById<Button>(Resource.Id.NextButton);
				nextButton.Text = CommonText.DoneButtonLabel;
			}

			var tempTagEditText = FindViewById<EditText>(Resource.Id.TemporaryIdText);
			tempTagEditText.TextChanged += (s, e) => UpdateNextButton();

			tempTagEditText.HintFormatted = global::Android.Text.Html.FromHtml($"<small><small> {ScreenTitles.TemporaryTagNumberTitle} </small></small>");
			tempTagEditText.SetHintTextColor(this.ApplicationContext.Resources.GetColor(Resource.Color.primaryGrey));

			// The keyboard's Next/Done path checks the regex itself, because the disabled Next
			// button does not stop this route.
			tempTagEditText.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
			{
				if ((e.ActionId == global::Android.Views.InputMethods.ImeAction.Next || e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
					&& Core.Domain.DomainHelper.TempTagRegex.IsMatch(tempTagEditText.Text.Trim()))
					GoToNextScreen();
			};

			ShowKeyboard(tempTagEditText);
		}

		private void UpdateNextButton()
		{
			var tempTagEditText = FindViewById<EditText>(Resource.Id.TemporaryIdText);
			var saveButton = FindViewById<Button>(Resource.Id.NextButton);
			// Text is trimmed before matching, so surrounding spaces never affect whether the
			// button is enabled.
			saveButton.Enabled = Core.Domain.DomainHelper.TempTagRegex.IsMatch(tempTagEditText.Text.Trim());
		}

		protected override void SetInputState()
		{
			var tempTagEditText = FindViewById<EditText>(Resource.Id.TemporaryIdText);
			tempTagEditText.Text = ViewModel.Event.Data.TemporaryTagIdAlphanumeric ?? String.Empty;
			UpdateNextButton();
		}

		protected override void BackButton_Click(object sender, EventArgs e)
		{
			// Outside edit mode, going back clears the entered tag so an abandoned value is not
			// left on the event. In edit mode the existing value is kept.
			if (!IsEdit)
				ViewModel.Event.Data.TemporaryTagIdAlphanumeric = null;
			base.BackButton_Click(sender, e);
		}

		private void GoToNextScreen()
		{	
			var tempTagEditText = FindViewById<EditText>(Resource.Id.TemporaryIdText);
			var tempTag = tempTagEditText.Text.Trim();

			// Do nothing if tag is empty
			if (tempTag == String.Empty)
				return;

			// This guard stops a second trigger, such as a tap plus a keyboard action, from
			// running the save twice. Interaction stays disabled until something calls
			// EnableInteraction.
			if (!InteractionEnabled)
				return;
			DisableInteraction();

			// The tag is stored before the duplicate check, so it remains on the event even when
			// the duplicate dialog is shown.
			ViewModel.Event.Data.TemporaryTagIdAlphanumeric = tempTag;

			if (ViewModel.IsDuplicateTempTag(tempTag))
				DuplicateTempTagDialog.Show();
			else if (IsEdit)
				Finish();
			else
				NavigateToScreen(GetNextScreen(true));
		}

		protected override void OnPause()
		{
			var tempTagEditText = FindViewById<EditText>(Resource.Id.TemporaryIdText);
			HideKeyboard(tempTagEditText, HideSoftInputFlags.None);
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();

			var tempTagEditText = FindViewById<EditText>(Resource.Id.TemporaryIdText);
			ShowKeyboard(tempTagEditText);
			tempTagEditText.RequestFocus();

			// move focus of cursor to end of text. needs to be performed after screen is visible
			tempTagEditText.SetSelection(tempTagEditText.Text.Length);
		}

		public override void ShowKeyboard(View pView)
		{
			// pView is not used. The window is simply told to keep the soft keyboard visible, and
			// OnResume requests focus separately.
			Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
		}

		/// <summary>
		/// A new dialog is built on each access. EnableInteraction is passed to the helper so that
		/// interaction disabled in GoToNextScreen can be turned back on.
		/// </summary>
		public AlertDialog DuplicateTempTagDialog =>
			DialogContentHelper.Build(
				ViewModel.DuplicateTempTagDialog,
				this,
				null,
				null,
				new Action(EnableInteraction));
	}
}
