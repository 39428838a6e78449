/*
 * Android screen for editing a minimum and maximum tag range held by the view model. Initialise
 * wires the Save button and both text fields, and each edit copies the text into the view model
 * and refreshes validation. OnResume refills the fields from the view model. Save saves the values
 * and closes the screen.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Android.Runtime;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label="Tag range", ConfigurationChanges=ConfigChanges.Orientation, ScreenOrientation=ScreenOrientation.Portrait, WindowSoftInputMode=SoftInput.AdjustResize)]
	public class TagChangeTagRangeActivity : WorkflowStepBaseActivity
	{
		private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(TagChangeTagRangeActivity)}";

		public TagChangeTagRangeViewModel ViewModel { get; set; }

		public EditText MinTag { get { return FindViewById<EditText>(Resource.Id.TagRange_MinimumTag); } }

		public EditText MaxTag { get { return FindViewById<EditText>(Resource.Id.TagRange_MaximumTag); } }

		public TextView ValidationMessage { get { return FindViewById<TextView>(Resource.Id.ValidationMessage); } }

		public TagChangeTagRangeActivity() : base(Resource.Layout.CommonTagRange) { }

		protected override string ScreenTitle { get { return ViewModel.Title; } }

		protected override void Initialise()
		{
			ForceShowDiscard = true;

			ViewModel.Initialise();

			// This screen ends with Save rather than moving on, so Next is hidden and Done is
			// relabelled.
			Next.Visibility = ViewStates.Gone;
			Done.Visibility = ViewStates.Visible;
			Done.Text = "Save";
			Done.Click += DoneButton_Click;

			MinTag.EditorAction += EditorAction;
			// Every keystroke is pushed to the view model before revalidating, so the Save button
			// state always follows the current text.
			MinTag.TextChanged += (s, e) =>
			{
				ViewModel.TagRangeMinimum = MinTag.Text;
				UpdateValidation();
			};
			MaxTag.EditorAction += EditorAction;
			MaxTag.TextChanged += (s, e) =>
			{
				ViewModel.TagRangeMaximum = MaxTag.Text;
				UpdateValidation();
			};
		}

		protected override void OnResume()
		{
			MinTag.Text = ViewModel.TagRangeMinimum;
			MaxTag.Text = ViewModel.TagRangeMaximum;

			// Puts the caret after the existing minimum text, whose length matches the value just
			// copied in.
			MinTag.SetSelection(ViewModel.TagRangeMinimum.Length);

			ShowKeyboard(MinTag);

			base.OnResume();
		}

		private void EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			// The keyboard's Done or Next key on either field acts as Save, but only while the
			// view model reports CanFinish.
			if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
			{
				if (ViewModel.CanFinish)
				{
					Done.PerformClick();
				}
			}
		}

		void DoneButton_Click(object sender, EventArgs e)
		{
			// Interaction is disabled before saving, so a repeated tap returns here and does not
			// save twice.
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();

			ViewModel.SaveValues();

			Finish();
		}

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            // Done.Enabled depends on InteractionEnabled, so it is recomputed whenever interaction
            // is turned back on.
            UpdateValidation();
        }

        private void UpdateValidation()
        {
            ViewModel.UpdateValidation();

            Done.Enabled = InteractionEnabled && ViewModel.CanFinish;

            ValidationMessage.Text = ViewModel.ValidationMessage;
        }
    }
}
