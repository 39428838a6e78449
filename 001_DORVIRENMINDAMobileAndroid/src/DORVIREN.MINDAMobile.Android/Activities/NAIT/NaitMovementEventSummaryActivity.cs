/*
 * Shows the summary screen for a NAIT movement event, covering date, movement type, animals,
 * current location and destination, and lets the user jump back into any step to edit it. Each row
 * click goes through StartEdit, which opens that step's activity with an "IsEdit" extra. The step
 * activities finish on that flag, so control returns here and OnResume refreshes the rows through
 * SetInputState. Done, Back and Delete each disable interaction first, then route through the view
 * model. The outcome depends on whether a holding-pen event, an unsent event or a new event is
 * being handled, and ends by exiting the flow or clearing to herd audit or home.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Android.Adapters;
using Byte = System.Byte;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NaitMovementEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
	    /// <summary>
	    /// The header is hidden because this screen summarises the whole event rather than one
	    /// animal.
	    /// </summary>
	    protected override bool ShowAnimalHeader {get {return false;}}
		public NaitMovementEventSummaryViewModel ViewModel {get;set;}
		protected override string ScreenTitle {get{return ViewModel.Title;}}
		public Button DeleteButton {get; private set;}

		public NaitMovementEventSummaryActivity() : base(Resource.Layout.MovementActivity) {}

		protected override void Initialise()
		{
			// Done replaces Next because this is the last step of the flow.
			Next.Visibility = ViewStates.Gone;
			Done.Visibility = ViewStates.Visible;
			Done.Click += DoneButton_Click;
			DeleteButton = FindViewById<Button>(Resource.Id.summary_delete_btn);
			// Interaction is disabled before the confirmation shows, so a second tap cannot open
			// another dialog or start an edit underneath it.
			DeleteButton.Click += (sender, args) => {
				DisableInteraction();
				DeleteConfirmation.Show();
			};
			DeleteButton.Text = ViewModel.DeleteLabel;

			FindViewById(Resource.Id.summary_date_layout).Click += (sender, args) => StartEdit(typeof(NaitMovementPickDateActivity), ViewModel.DateLabel);
			FindViewById(Resource.Id.summary_movement_type_layout).Click += (sender, args) => StartEdit(typeof(NaitMovementTypeActivity), ViewModel.MovementTypeLabel);
			FindViewById(Resource.Id.summary_animal_layout).Click += (sender, args) =>
			{
				// When editing a holding-pen event, the animal row ignores taps, so the chosen
				// animals cannot be changed.
				if (!IsEditingHoldingPenEvent) StartEdit(typeof(NaitMovementChooseAnimalsActivity), ViewModel.AnimalLabel);
			};
			FindViewById(Resource.Id.summary_NAIT_destination_layout).Click += (sender, args) => StartEdit(typeof(NaitMovementDestinationActivity), ViewModel.NaitDestinationLabel);
			FindViewById(Resource.Id.summary_NAIT_current_location_layout).Click += (sender, args) => StartEdit(typeof(NaitCurrentLocationActivity), ViewModel.NaitCurrentLocationLabel);
			// Invisible rather than Gone keeps the row's space in the layout while hiding it for
			// holding-pen edits.
			FindViewById(Resource.Id.summary_PIC_destination_location_layout).Visibility = IsEditingHoldingPenEvent ? ViewStates.Invisible : ViewStates.Visible;
			if (IsEditingHoldingPenEvent) DeleteButton.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// SetInputState runs on every resume, not only in Initialise, so values changed in an edit
		/// screen show up as soon as it finishes and this screen comes back.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			SetInputState();
			if (IsEditingUnsent || IsEditingHoldingPenEvent)
			{
				// The dirty check runs on a thread-pool thread, and only the Back label update is
				// posted back to the UI thread. Until it finishes, Back keeps whatever text it
				// had.
				System.Threading.ThreadPool.QueueUserWorkItem(w =>
				{
					ViewModel.CheckIfUnsentEventIsDirty();
					SafeRunOnUiThread(() =>
					{
						Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back";
					});
				});
			}
		}

		void DoneButton_Click (object sender, EventArgs e)
		{
			DisableInteraction();
			// Holding-pen edits save and leave the flow directly, skipping the herd-audit or home
			// routing used by the other cases.
			if (IsEditingHoldingPenEvent)
			{
				ViewModel.UpdateHoldingPenEvent();
				ExitEventFlowFromSummary();
				return;
			}
			// An unsent event is updated in place; any other event is completed as a new record.
			if (IsEditingUnsent)
				ViewModel.UpdateUnsentEvent();
			else
				ViewModel.CompleteEvent();
			if (ViewModel.IsEventFromHerdAudit)
				ClearToHerdAudit();
			else
				ClearToHome();
		}

	    protected override void BackButton_Click(object sender, EventArgs e)
	    {
	        DisableInteraction();
            // For unsent edits, a dirty event asks before discarding. A clean one cancels the edit
            // on the view model before the normal back navigation runs.
            if (IsEditingUnsent)
            {
                if (ViewModel.IsEventDirty)
                {
                    // show discard dialog
                    SafeRunOnUiThread(() => CancelEditConfirmation.Show());
                }
                else
                {
                    ViewModel.CancelUnsentEdit();
                    base.BackButton_Click(sender, e);
                }
            }
            else if (IsEditingHoldingPenEvent)
            {
                // For holding-pen edits, confirming the discard dialog just exits the flow, with
                // no cancel call on the view model. EnableInteraction is handed to the builder
                // alongside it.
                if (ViewModel.IsEventDirty)
                {
                    // show discard dialog
                    DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (evt, s) => ExitEventFlowFromSummary(), null, EnableInteraction).Show();
                }
                else
                    ExitEventFlowFromSummary();
            }
            else
            {
                ExitEventFlowFromSummary();
            }
	    }

		/// <summary>
		/// This shared launcher is used by every editable row. The InteractionEnabled check drops
		/// taps that arrive while another action is in progress, so two edit screens cannot be
		/// stacked.
		/// </summary>
		void StartEdit(Type editActivityType, string analyticsLabel)
		{
			if (!InteractionEnabled) return;
			DisableInteraction();
			ViewModel.TrackSummaryEdit(analyticsLabel);
			var editPageIntent = new Intent(this, editActivityType);
			// The step activities read this flag to finish back to the summary instead of moving
			// on to the next step.
			editPageIntent.PutExtra("IsEdit", true);
			StartActivity(editPageIntent);
		}

		protected override void SetInputState()
		{
			FindViewById<TextView>(Resource.Id.SummaryDateTextView).Text = ViewModel.DateLabel;
			FindViewById<TextView>(Resource.Id.SummaryDateDataTextView).Text = ViewModel.DateDisplay;
			FindViewById<TextView>(Resource.Id.SummaryMovementTypeTextView).Text = ViewModel.MovementTypeLabel;
			FindViewById<TextView>(Resource.Id.SummaryMovementTypeDataTextView).Text = ViewModel.MovementTypeDisplay;
			// A row still showing the "tap to record" placeholder is drawn in the dull colour.
			// Once a value is chosen, it goes back to the normal text colour on the next refresh.
			if (ViewModel.MovementTypeDisplay == ViewModel.TapToRecordText)
			{
				FindViewById<TextView>(Resource.Id.SummaryMovementTypeDataTextView)
					.SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.color_text_dull));
			}
			else
			{
				FindViewById<TextView>(Resource.Id.SummaryMovementTypeDataTextView)
					.SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.color_text));
			}

			FindViewById<TextView>(Resource.Id.SummaryAnimalTextView).Text = ViewModel.AnimalLabel;
			FindViewById<TextView>(Resource.Id.SummaryAnimalDataTextView).Text = ViewModel.AnimalDisplay;
			FindViewById<TextView>(Resource.Id.SummaryNAITCurrentLocationTextView).Text = ViewModel.NaitCurrentLocationLabel;
			FindViewById<TextView>(Resource.Id.SummaryNAITCurrentLocationDataTextView).Text = ViewModel.NaitCurrentLocationDisplay;
			if (ViewModel.NaitCurrentLocationDisplay == ViewModel.TapToRecordText)
			{
				FindViewById<TextView>(Resource.Id.SummaryNAITCurrentLocationDataTextView)
					.SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.color_text_dull));
			}
			else
			{
				FindViewById<TextView>(Resource.Id.SummaryNAITCurrentLocationDataTextView)
					.SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.color_text));
			}
			FindViewById<TextView>(Resource.Id.SummaryNAITDestinationTextView).Text = ViewModel.NaitDestinationLabel;
			FindViewById<TextView>(Resource.Id.SummaryNAITDestinationDataTextView).Text = ViewModel.NaitDestinationDisplay;

			FindViewById<TextView>(Resource.Id.SummaryNAITDestinationDataMessageTextView).Text = ViewModel.NaitMessage;

            // The PICA message block is shown only when the view model asks for it. Otherwise it
            // is removed from the layout entirely.
            if(ViewModel.ShouldShowPICAMessage)
            {
                FindViewById(Resource.Id.SummaryPICDestinationLocationLayout).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.SummaryPICDestinationTextViewMessageTextView).Text = ViewModel.PICAMessage;

            } else
                FindViewById(Resource.Id.SummaryPICDestinationLocationLayout).Visibility = ViewStates.Gone;
		}

		protected override void EnableInteractionInternal()
		{
			base.EnableInteractionInternal();
			DeleteButton.Enabled = true;
		}

		/// <summary>
		/// DeleteButton is not handled by the base class, so it is disabled here and re-enabled in
		/// EnableInteractionInternal to stay in step with the other buttons.
		/// </summary>
		protected override void DisableInteraction()
		{
			base.DisableInteraction();
			DeleteButton.Enabled = false;
		}

	    /// <summary>
	    /// This expression-bodied property builds a new dialog on every read. Confirming cancels
	    /// the unsent edit and closes this screen.
	    /// </summary>
	    public AlertDialog CancelEditConfirmation => DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this,
		    (a, b) =>
		    {
			    ViewModel.CancelUnsentEdit();
			    Finish();
		    }, null, EnableInteraction);

	    /// <summary>
	    /// Confirming deletes the unsent copy when editing one, otherwise the event itself. It then
	    /// clears to herd audit or home, using the same rule as Done.
	    /// </summary>
	    public AlertDialog DeleteConfirmation => DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this,
		    (a, b) =>
		    {
			    if (IsEditingUnsent)
				    ViewModel.DeleteUnsentEvent();
			    else
				    ViewModel.DeleteEvent();
			    if (ViewModel.IsEventFromHerdAudit)
				    ClearToHerdAudit();
			    else
				    ClearToHome();
		    }, null, EnableInteraction);
    }
}
