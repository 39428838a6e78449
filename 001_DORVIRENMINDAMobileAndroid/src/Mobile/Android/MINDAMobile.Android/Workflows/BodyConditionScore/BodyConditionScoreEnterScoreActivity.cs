/*
 * Shows nine toggle buttons, one per score. A tap records the score taken from the button's text,
 * then either updates a holding pen edit or adds the event to the batch, and closes the screen.
 * Back in edit mode replaces Session.CurrentEvent with a fresh pending event that keeps the herd,
 * date and type. The DisableInteraction and EnableInteractionInternal overrides extend the base
 * interaction lock to the nine buttons.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity (Label = "Score", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class BodyConditionScoreEnterScoreActivity : WorkflowStepBaseActivity
	{
		public BodyConditionScoreScoreViewModel ViewModel {get; set;}

		readonly string TAG = $"{MobileAppConstants.TAG} EnterScoreActivity";

		protected override string ScreenTitle { get { return ViewModel.Title; } }

		public BodyConditionScoreEnterScoreActivity() : base (Resource.Layout.BodyConditionScoreEnterScoreLayout) { }

		protected override void Initialise ()
		{
            ForceShowDiscard = true;
            // Next is hidden because choosing a score finishes the screen by itself.
            Next.Visibility = ViewStates.Gone;

			var b1Button = FindViewById<ToggleButton> (Resource.Id.Button1);
			var b2Button = FindViewById<ToggleButton> (Resource.Id.Button2);
			var b3Button = FindViewById<ToggleButton> (Resource.Id.Button3);
			var b35Button = FindViewById<ToggleButton> (Resource.Id.Button35);
			var b4Button = FindViewById<ToggleButton> (Resource.Id.Button4);
			var b40Button = FindViewById<ToggleButton> (Resource.Id.Button40);
			var b45Button = FindViewById<ToggleButton> (Resource.Id.Button45);
			var b5Button = FindViewById<ToggleButton> (Resource.Id.Button5);
			var b55Button = FindViewById<ToggleButton> (Resource.Id.Button55);

			// All nine buttons share one handler, and the sender tells them apart.
			b1Button.CheckedChange += Score_CheckChanged;
			b2Button.CheckedChange += Score_CheckChanged;
			b3Button.CheckedChange += Score_CheckChanged;
			b35Button.CheckedChange += Score_CheckChanged;
			b4Button.CheckedChange += Score_CheckChanged;
			b40Button.CheckedChange += Score_CheckChanged;
			b45Button.CheckedChange += Score_CheckChanged;
			b5Button.CheckedChange += Score_CheckChanged;
			b55Button.CheckedChange += Score_CheckChanged;

		}

		/// <summary>
		/// Interaction is disabled first, so a second tap before Finish takes effect cannot record
		/// a second score.
		/// </summary>
		void Score_CheckChanged (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			DisableInteraction ();

			// The button's label text is what SelectScore receives, so the labels in the layout
			// decide the score chosen.
			ViewModel.SelectScore((sender as ToggleButton).Text);

			// A holding pen edit updates the existing event; otherwise a new event is added to the
			// batch.
			if (IsEditingHoldingPenEvent)
			{
				ViewModel.UpdateHoldingPenEdit();
			}
			else
			{				
				ViewModel.AddEventToBatch ();
			}

			Finish ();
		}

		/// <summary>
		/// Object initializer values are evaluated before the assignment, so EventDate and
		/// EventType are copied from the old event. The new event gets a new Id, an empty animal
		/// list, CreatedDate set to now, and Pending status.
		/// </summary>
		protected override void BackButton_Click(object sender, EventArgs e)
		{
			if (IsEdit)
			{				
				Session.CurrentEvent = new BodyConditionScoreEvent()
				{
					AnimalGroupBPNumber = Session.CurrentHerd.AnimalGroupBPNumber,
					AssociatedAnimals = new List<AssociatedCow>(),
					CreatedDate = DateTime.Now,
					EventDate = Session.CurrentEvent.EventDate,
					EventType = Session.CurrentEvent.EventType,
					Id = Guid.NewGuid(),
					Status = EventStatus.Pending
				};
			}
			base.BackButton_Click(sender, e);
		}
		/// <summary>
		/// Disables the same nine buttons wired in Initialise; add any new score button here and in
		/// EnableInteractionInternal.
		/// </summary>
		protected override void DisableInteraction()
		{
			base.DisableInteraction();
			FindViewById<ToggleButton>(Resource.Id.Button1).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button2).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button3).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button35).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button4).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button40).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button45).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button5).Enabled = false;
			FindViewById<ToggleButton>(Resource.Id.Button55).Enabled = false;
		}

		protected override void EnableInteractionInternal()
		{
			base.EnableInteractionInternal();
			FindViewById<ToggleButton>(Resource.Id.Button1).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button2).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button3).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button35).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button4).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button40).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button45).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button5).Enabled = true;
			FindViewById<ToggleButton>(Resource.Id.Button55).Enabled = true;
		}
	}
}
