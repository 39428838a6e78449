/*
 * Summary screen for a heat event, working in three modes: a new event, an unsent event being
 * edited (IsEditingUnsent), or a holding-pen event being edited. Tapping the date or animal row
 * records an analytics label and opens an edit activity with "IsEdit" set, and OnResume rebinds
 * the text so the edits show. Done saves according to the mode, then returns to the herd audit or
 * to home depending on where the event came from. Back and Remove go through confirmation dialogs
 * built fresh from view-model content. Disabling and enabling interaction also toggles the Remove
 * button.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Calligraphy;

using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(
		Label = "Summary",
		ConfigurationChanges = ConfigChanges.Orientation,
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class HeatEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
	{
		public HeatEventSummaryActivity()
			: base(Resource.Layout.HeatEventSummary)
		{
		}

		public HeatEventSummaryViewModel ViewModel { get; set; }
		public Button RemoveButton { get; private set; }

		protected override string ScreenTitle
		{
			get { return ViewModel.Title; }
		}

		protected override bool ShowAnimalHeader
		{
			get { return false; }
		}

		protected override void OnResume()
		{
			base.OnResume();
			BindText();
			// The dirty check runs on a pool thread and relabels Back as "Discard" when there are
			// changes. BackButton_Click reads the same IsEventDirty flag, so Back behaves
			// according to the latest completed check.
			if (this.IsEditingUnsent || this.IsEditingHoldingPenEvent)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(w =>
				{
					ViewModel.CheckIfUnsentEventIsDirty();
					this.SafeRunOnUiThread(
						() =>
						((TextView)this.Back).Text = ViewModel.IsEventDirty ? "Discard" : "Back");
				});
			}
		}

		protected override void Initialise()
		{
			this.FindViewById<TextView>(Resource.Id.AnalysisPosition).Text = ViewModel.Title;
			this.RemoveButton = this.FindViewById<Button>(Resource.Id.DeleteButton);

			this.Next.Visibility = ViewStates.Gone;
			this.Done.Visibility = ViewStates.Visible;
			this.Done.Click += DoneButton_Click;

			(this.FindViewById<TextView>(Resource.Id.DateTextView).Parent as View).Click += this.Date_Click;

			// A holding-pen event cannot be removed from this screen, and its animal can be
			// changed only when the event covers a single animal.
			if (this.IsEditingHoldingPenEvent)
			{
				this.RemoveButton.Visibility = ViewStates.Gone;
				if (this.ViewModel.EventHasOneAnimal())
				{
					(this.FindViewById<TextView>(Resource.Id.AnimalTextView).Parent as View).Click += this.FindAnimal_Click;
					this.FindViewById<ImageView>(Resource.Id.AnimalNextIndicator).Visibility = ViewStates.Visible;
				}
				else
				{
					this.FindViewById<ImageView>(Resource.Id.AnimalNextIndicator).Visibility = ViewStates.Gone;
				}
			}
			else
			{
				(this.FindViewById<TextView>(Resource.Id.AnimalTextView).Parent as View).Click += this.FindAnimal_Click;
				this.FindViewById<ImageView>(Resource.Id.AnimalNextIndicator).Visibility = ViewStates.Visible;
				this.RemoveButton.Visibility = ViewStates.Visible;
				// Interaction is disabled before the confirmation is shown, and
				// DeleteConfirmation's onDismiss re-enables it.
				this.RemoveButton.Click += (s, e) =>
				{
					this.DisableInteraction();
					this.DeleteConfirmation.Show();
				};
				this.RemoveButton.Text = ViewModel.DeleteLabel;
			}
		}

		/// <summary>
		/// Left empty because this screen has no input fields whose state needs setting.
		/// </summary>
		protected override void SetInputState()
		{
		}

		private void BindText()
		{
			this.FindViewById<TextView>(Resource.Id.AnimalTextView).Text = ViewModel.AnimalDisplay;
			this.FindViewById<TextView>(Resource.Id.DateTextView).Text = ViewModel.DateDisplay;
			// The warning line is hidden entirely when there are no warnings, so it takes no
			// space.
			if (string.IsNullOrEmpty(ViewModel.Warnings))
			{
				this.FindViewById<TextView>(Resource.Id.WarningText).Visibility = ViewStates.Gone;
			}
			else
			{
				this.FindViewById<TextView>(Resource.Id.WarningText).Visibility = ViewStates.Visible;
				this.FindViewById<TextView>(Resource.Id.WarningText).Text = ViewModel.Warnings;
			}
		}

		private void Date_Click(object sender, System.EventArgs e)
		{
			this.StartEdit(typeof(PickDateActivity), ViewModel.DateLabel);
		}

		private void FindAnimal_Click(object sender, System.EventArgs e)
		{
			if (this.IsEditingHoldingPenEvent)
			{
				this.StartEdit(typeof(HoldingPenEditSingleAnimalActivity), ViewModel.AnimalLabel);
			}
			else
			{
				this.StartEdit(typeof(HeatChooseAnimalActivity), ViewModel.AnimalLabel);
			}
		}

		private void DoneButton_Click(object sender, System.EventArgs e)
		{
			DisableInteraction();
			// Holding-pen edits are saved and leave the event flow. Otherwise the event is updated
			// (unsent edit) or completed (new), and the screen clears back to the herd audit or to
			// home.
			if (this.IsEditingHoldingPenEvent)
			{
				ViewModel.UpdateHoldingPenEvent();
				this.ExitEventFlowFromSummary();
			}
			else
			{
				if (this.IsEditingUnsent)
				{
					ViewModel.UpdateUnsentEvent();
				}
				else
				{
					ViewModel.CompleteEvent();
				}

				if (ViewModel.IsEventFromHerdAudit)
				{
					this.ClearToHerdAudit();
				}
				else
				{
					this.ClearToHome();
				}
			}
		}

		protected override void BackButton_Click(object sender, System.EventArgs e)
		{
			if (this.IsEditingUnsent)
			{
				// With unsaved changes the user must confirm discarding them; without changes the
				// edit is cancelled and the screen closes at once.
				if (ViewModel.IsEventDirty)
				{
					SafeRunOnUiThread(() =>
					{
						DisableInteraction();
						CancelEditConfirmation.Show();
					});
				}
				else
				{
					ViewModel.CancelUnsentEdit();
					this.Finish();
				}
			}
			else if (this.IsEditingHoldingPenEvent && this.ViewModel.IsEventDirty)
			{
				// Confirming this dialog leaves the event flow and drops the holding-pen changes.
				DialogContentHelper.Build(
					this.ViewModel.CancelEditConfirmationDialog,
					this,
					(s, evt) => { this.ExitEventFlowFromSummary(); }).Show();
			}
			else
			{
				this.ExitEventFlowFromSummary();
			}
		}

		private void StartEdit(System.Type editActivityType, string analyticsLabel)
		{
			// This guard stops a double tap from launching two edit activities.
			if (!this.InteractionEnabled)
			{
				return;
			}

			this.DisableInteraction();
			if (this.IsEditingHoldingPenEvent)
			{
				ViewModel.TrackHoldingPenEdit(analyticsLabel);
			}
			else
			{
				ViewModel.TrackSummaryEdit(analyticsLabel);
			}

			var intent = new Intent(this, editActivityType);
			intent.PutExtra("IsEdit", true);
			this.StartActivity(intent);
		}

		protected override void EnableInteractionInternal()
		{
			base.EnableInteractionInternal();
			this.RemoveButton.Enabled = true;
		}

		protected override void DisableInteraction()
		{
			base.DisableInteraction();
			this.RemoveButton.Enabled = false;
		}

		/// <summary>
		/// A new dialog is built on every read, so each Show gets a fresh instance that re-enables
		/// interaction when dismissed.
		/// </summary>
		public AlertDialog CancelEditConfirmation
		{
			get
			{
				return DialogContentHelper.Build(
					this.ViewModel.CancelEditConfirmationDialog,
					this,
					(a, b) =>
					{
						ViewModel.CancelUnsentEdit();
						this.Finish();
					},
					onDismiss: this.EnableInteraction);
			}
		}

		public AlertDialog DeleteConfirmation
		{
			get
			{
				return DialogContentHelper.Build(
					this.ViewModel.DeleteConfirmationDialog,
					this,
					(a, b) =>
					{
						// The delete call matches the mode: an unsent event is removed from the
						// unsent store, and otherwise the current event is deleted.
						if (this.IsEditingUnsent)
						{
							ViewModel.DeleteUnsentEvent();
						}
						else
						{
							ViewModel.DeleteEvent();
						}

						if (ViewModel.IsEventFromHerdAudit)
						{
							this.ClearToHerdAudit();
						}
						else
						{
							this.ClearToHome();
						}
					},
					onDismiss: this.EnableInteraction);
			}
		}
	}
}
