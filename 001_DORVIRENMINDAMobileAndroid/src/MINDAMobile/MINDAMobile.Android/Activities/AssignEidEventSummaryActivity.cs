/*
 * Shows the review step of the assign-EID flow and sends a tap on each summary row to the matching
 * edit activity with an "IsEdit" extra. Initialise wires the buttons once, while OnResume saves
 * the current batch, refreshes the view model's cache and rebinds the text each time the screen
 * returns to the front. The base-class flags IsEditingUnsent and IsEditingHoldingPenEvent pick one
 * of three modes (new event, unsent edit, holding-pen edit), which decide the tappable rows, the
 * visible buttons and what Done and Back do. The handlers that start another screen or open a
 * dialog call DisableInteraction first, so a quick second tap cannot act twice.
 */
namespace DORVIREN.MINDAMobile.Android
{
	using System;
	using System.Threading;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Content.PM;
	using global::Android.Database;
	using global::Android.Graphics;
	using global::Android.OS;
	using global::Android.Views;
	using global::Android.Widget;
	using DORVIREN.MINDAMobile.Android.Adapters;
	using DORVIREN.MINDAMobile.Core.Domain;
	using DORVIREN.MINDAMobile.Core.Domain.Events;
	using DORVIREN.MINDAMobile.Core.ViewModels;
	using DORVIREN.MINDASuite.Core.Android;
	using Newtonsoft.Json;
	using AlertDialog = global::Android.App.AlertDialog;
	using Debug = System.Diagnostics.Debug;

	[Activity(Label = "Summary", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
	public class AssignEidEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
	{
		protected override string ScreenTitle => "Summary";

		protected override bool ShowAnimalHeader => false;

		public Button AddAnotherButton { get; private set; }

		public Button DeleteButton { get; private set; }

		public AssignEidEventSummaryViewModel ViewModel { get; set; }

		public AssignEidEventSummaryActivity()
			: base(Resource.Layout.AssignEidEventSummary)
        {
        }

		/// <summary>
		/// Calls the view model's initialisation first, because the labels read below
		/// (AddAnotherLabel, DeleteLabel, ReasonDisplay) come from it.
		/// </summary>
		protected override void Initialise()
		{
			ViewModel.Initalise();
			// The summary is the last step, so Next is swapped for Done.
			Next.Visibility = ViewStates.Gone;
			Done.Visibility = ViewStates.Visible;
			Done.Click += DoneButton_Click;

			// In holding-pen mode the location row gets no handler, and its chevron is hidden
			// further down.
			if (!IsEditingHoldingPenEvent)
			{
				this.FindViewById(Resource.Id.location_button).Click += GoBackToAnimalScreen;
			}

			this.FindViewById(Resource.Id.date_button).Click += EventDate_Click;
			this.FindViewById(Resource.Id.nait_destination_button).Click += GoBackToNaitLocationScreen;

			// The replacement reason row starts hidden and is shown again only for a holding-pen
			// edit whose view model has a reason to display.
			this.FindViewById(Resource.Id.replacement_reason_button).Visibility = ViewStates.Gone;

			AddAnotherButton = FindViewById<Button>(Resource.Id.add_another_button);
			AddAnotherButton.Click += GoBackToAnimalScreen;
			AddAnotherButton.Text = ViewModel.AddAnotherLabel;
			DeleteButton = FindViewById<Button>(Resource.Id.delete_button);
			// Delete always goes through a confirmation dialog, and interaction stays off while
			// that dialog is open.
			DeleteButton.Click += (sender, args) =>
			{
				DisableInteraction();
				DeleteConfirmation.Show();
			};
			DeleteButton.Text = ViewModel.DeleteLabel;

			if (IsEditingHoldingPenEvent)
			{
				this.FindViewById(Resource.Id.location_button).FindViewById(Resource.Id.next_more).Visibility = ViewStates.Invisible;
				AddAnotherButton.Visibility = ViewStates.Gone;
				DeleteButton.Visibility = ViewStates.Gone;
				if (ViewModel.ReasonDisplay != string.Empty)
				{
					this.FindViewById(Resource.Id.replacement_reason_button).Visibility = ViewStates.Visible;
					this.FindViewById(Resource.Id.replacement_reason_button).Click += GoBackToReplacementReasonScreen;
				}
				else
				{
                    this.FindViewById(Resource.Id.replacement_reason_button).Visibility = ViewStates.Gone;
				}
			}
			else if (ViewModel.IsEventFromHerdAudit)
			{
				AddAnotherButton.Visibility = ViewStates.Gone;
			}

			SetupNaitEnrolledMessage();
        }

		/// <summary>
		/// Hides the NAIT destination row when the session is not NAIT-enrolled. The message
		/// container and its divider show or hide together, depending on whether
		/// NaitEnrolledMessage has text. The null checks let this run on a layout that lacks those
		/// views.
		/// </summary>
		private void SetupNaitEnrolledMessage()
		{
			if (!Session.NaitEnrolled)
			{
				this.FindViewById(Resource.Id.nait_destination_button).Visibility = ViewStates.Gone;
			}
			LinearLayout naitEnrolledAnimalEventMessageContainerLayout = FindViewById<LinearLayout>(Resource.Id.review_event_nait_enrolled_animal_event_message_container_layout);
			View divider = FindViewById(Resource.Id.review_event_information_divider);
			TextView messageTextView = FindViewById<TextView>(Resource.Id.review_event_nait_enrolled_animal_event_message_text_view);
			if (naitEnrolledAnimalEventMessageContainerLayout != null && divider != null && messageTextView != null)
			{
				naitEnrolledAnimalEventMessageContainerLayout.Visibility = divider.Visibility = !string.IsNullOrEmpty(ViewModel.NaitEnrolledMessage) ? ViewStates.Visible : ViewStates.Gone;
				messageTextView.Text = ViewModel.NaitEnrolledMessage;
			}
		}

        /// <summary>
        /// Saves the batch before refreshing the cache and rebinding, so the rows show changes made
        /// on an edit screen that has just closed.
        /// </summary>
        protected override void OnResume()
		{
			base.OnResume();
			Session.CurrentEventBatch.SaveBatch(IsEditingHoldingPenEvent);
			ViewModel.RefreshEventCache();
			BindText();
			SetupNaitEnrolledMessage();
        }

		/// <summary>
		/// Only unsent and holding-pen edits can be dirty. The dirty check runs on a thread-pool
		/// thread, and only the Back label change goes back to the UI thread.
		/// </summary>
		protected override void SetInputState()
		{
			if (IsEditingUnsent || IsEditingHoldingPenEvent)
			{
				ThreadPool.QueueUserWorkItem(w =>
				{
					ViewModel.CheckIfUnsentEventIsDirty();

					SafeRunOnUiThread(() =>
					{
                        Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back";
                    });
				});
			}
		}

		/// <summary>
		/// Passes IsEditingUnsent on to the date screen, and for an unsent edit also passes the
		/// view model's date warning text as an extra.
		/// </summary>
		protected virtual void EventDate_Click(object sender, EventArgs args)
		{
			if (!InteractionEnabled)
			{
				return;
			}
			DisableInteraction();
			ViewModel.TrackSummaryEdit(ViewModel.DateLabel);
			Intent intent = new Intent(this, typeof(AssignEidEventDateActivity));
			intent.PutExtra("IsEdit", true);
			intent.PutExtra("IsEditingUnsent", IsEditingUnsent);
			if (IsEditingUnsent)
			{
				intent.PutExtra("ExtraWarningMessage", ViewModel.DateWarningMessage);
			}
			StartActivity(intent);
        }
		
		/// <summary>
		/// The reason label and value are bound only in holding-pen mode, the only mode where that
		/// row can be shown.
		/// </summary>
		private void BindText()
		{
			FindViewById<TextView>(Resource.Id.event_date).Text = ViewModel.DateDisplay;
			FindViewById<TextView>(Resource.Id.count_text).Text = ViewModel.CountDisplay;
			FindViewById<TextView>(Resource.Id.count_label).Text = ViewModel.CountLabel;
			FindViewById<TextView>(Resource.Id.nait_destination_label).Text = ViewModel.LocationLabel;
			FindViewById<TextView>(Resource.Id.nait_destination_display).Text = ViewModel.LocationDisplay;
			if (IsEditingHoldingPenEvent)
			{
                FindViewById<TextView>(Resource.Id.replacement_reason_label).Text = ViewModel.ReasonLabel;
				FindViewById<TextView>(Resource.Id.replacement_reason_display).Text = ViewModel.ReasonDisplay;
			}
			// While the destination still shows the tap-to-record placeholder, it is drawn in the
			// secondary label colour.
			Color color = ViewModel.LocationDisplay == ViewModel.TapToRecordText ? Resources.GetColor(Resource.Color.text_label_secondary) : Resources.GetColor(Resource.Color.colorText);
			FindViewById<TextView>(Resource.Id.nait_destination_display).SetTextColor(color);
		}

		/// <summary>
		/// A holding-pen edit is updated and leaves the flow without completing anything. Otherwise
		/// an unsent edit is updated or a new event is completed, and the screen then clears back
		/// to the herd audit or to home.
		/// </summary>
		private void DoneButton_Click(object sender, EventArgs e)
		{
			DisableInteraction();

			if (IsEditingHoldingPenEvent)
			{
				ViewModel.UpdateHoldingPenEvent();
				ExitEventFlowFromSummary();
				return;
			}
			if (this.IsEditingUnsent)
			{
				this.ViewModel.UpdateUnsentEvent();
			}
			else
			{
				this.ViewModel.CompleteEvent();
			}
			if (this.ViewModel.IsEventFromHerdAudit)
			{
				this.ClearToHerdAudit();
			}
			else
			{
				this.ClearToHome(null, null);
			}
        }

		/// <summary>
		/// A dirty unsent edit asks for confirmation, and a clean one cancels the edit and uses the
		/// base back behaviour. A dirty holding-pen edit asks before discarding and exiting. Every
		/// other case, including a clean holding-pen edit, exits the flow.
		/// </summary>
		protected override void BackButton_Click(object sender, EventArgs e)
		{
			DisableInteraction();

			if (IsEditingUnsent)
			{
				if (ViewModel.IsEventDirty)
				{
					SafeRunOnUiThread(() => CancelEditConfirmation.Show());
				}
				else
				{
					ViewModel.CancelUnsentEdit();
					base.BackButton_Click(sender, e);
				}
			}
			else if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
            {
                DialogContentHelper
                    .Build(ViewModel.CancelEditConfirmationDialog, this, (s, evt) =>
                        {
                            ViewModel.CancelUnsentEdit();
                            ExitEventFlowFromSummary();
                        }, null, EnableInteraction)
                    .Show();
            }
			else
			{
				ExitEventFlowFromSummary();
			}
		}

		/// <summary>
		/// Does nothing in holding-pen mode. An unsent edit opens the animal chooser in edit mode,
		/// while a new event just finishes this screen and returns to the activity beneath it.
		/// </summary>
		private void GoBackToAnimalScreen(object sender, EventArgs e)
		{
			if (!InteractionEnabled || IsEditingHoldingPenEvent)
			{
				return;
			}
			DisableInteraction();
			if (IsEditingUnsent)
			{
				ViewModel.TrackSummaryEdit("Animal");
				Intent intent = new Intent(this, typeof(AssignEidChooseAnimalActivity));
				intent.PutExtra("IsEdit", true);
				intent.PutExtra("IsEditingUnsent", IsEditingUnsent);
				StartActivity(intent);
			}
			else
			{
				Finish();
			}
        }

		private void GoBackToNaitLocationScreen(object sender, EventArgs e)
		{
			if (!InteractionEnabled)
			{
				return;
			}
			DisableInteraction();
			ViewModel.TrackSummaryEdit(ViewModel.LocationLabel);
			Intent intent = new Intent(this, typeof(AssignEidNaitDestinationActivity));
			intent.PutExtra("IsEdit", true);
			intent.PutExtra("IsEditingUnsent", IsEditingUnsent);
			StartActivity(intent);
        }

		/// <summary>
		/// Unlike the other edit handlers it does not pass IsEditingUnsent, since its click handler
		/// is wired only in holding-pen mode.
		/// </summary>
		private void GoBackToReplacementReasonScreen(object sender, EventArgs e)
		{
			if (!InteractionEnabled)
			{
				return;
			}
			DisableInteraction();
			ViewModel.TrackSummaryEdit(ViewModel.ReasonLabel);
			Intent intent = new Intent(this, typeof(AssignEidReplacementReasonActivity));
			intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }

		private void StartEdit(Type editActivityType, string analyticsLabel)
		{
			ViewModel.TrackSummaryEdit(analyticsLabel);
			Intent intent = new Intent(this, editActivityType);
			intent.PutExtra("IsEdit", true);
			StartActivity(intent);
		}

		/// <summary>
		/// Adds the Delete and Add another buttons to the base class's enable and disable handling.
		/// </summary>
		protected override void EnableInteractionInternal()
		{
			base.EnableInteractionInternal();

			DeleteButton.Enabled = true;
			AddAnotherButton.Enabled = true;
		}

		protected override void DisableInteraction()
		{
			base.DisableInteraction();
			DeleteButton.Enabled = false;
			AddAnotherButton.Enabled = false;
		}

		/// <summary>
		/// Each read builds a new dialog. Confirming cancels the unsent edit and finishes this
		/// screen, and EnableInteraction is passed as the dialog's last callback.
		/// </summary>
		public AlertDialog CancelEditConfirmation
		{
			get
			{
				return DialogContentHelper
					.Build(ViewModel.CancelEditConfirmationDialog, this, (s, e) =>
					{
						ViewModel.CancelUnsentEdit();
						Finish();
					}, null, EnableInteraction);
			}
		}

		/// <summary>
		/// Each read builds a new dialog. Confirming deletes either the unsent event or the current
		/// one, then clears back to the herd audit or to home, the same way Done ends.
		/// </summary>
		public AlertDialog DeleteConfirmation
		{
			get
			{
				return DialogContentHelper
					.Build(ViewModel.DeleteConfirmationDialog, this, (a, b) =>
						   {
							   if (IsEditingUnsent)
							   {
								   ViewModel.DeleteUnsentEvent();
							   }
							   else
							   {
								   ViewModel.DeleteEvent();
							   }

							   if (ViewModel.IsEventFromHerdAudit)
							   {
								   ClearToHerdAudit();
							   }
							   else
							   {
								   ClearToHome(null, null);
							   }
						   }, null, EnableInteraction);
			}
		}
	}
}
