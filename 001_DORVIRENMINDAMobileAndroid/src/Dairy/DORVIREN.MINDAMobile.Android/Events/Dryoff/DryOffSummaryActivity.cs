/*
 * Runs the last, summary step of the dry-off event workflow: a list of rows built by the view
 * model, footer buttons to remove the event or add another treatment, and Done and Back handling.
 * Each resume saves the current batch, refreshes the view model, reloads the rows and tells the
 * nested adapter, which reads ViewModel.SummaryRows directly, to redraw. Tapping an editable row
 * turns off interaction and opens the matching edit screen with an "IsEdit" extra. Done checks the
 * reason and the first dose date before updating or completing the event and clearing back to home
 * or herd audit. Dialogs come from view model definitions and turn interaction back on when
 * dismissed.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using static DORVIREN.MINDAMobile.Android.HomeActivity;
using static DORVIREN.MINDAMobile.Core.ViewModels.DryOffEventSummaryViewModel;
using static System.String;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Summary", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]     
	public class DryOffSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
	{
		public DryOffEventSummaryViewModel ViewModel { get; set; }

		/// <summary>
		/// Returns a warning only when the event has a treatment, an unsent event is being edited
		/// and no batch is being recovered; otherwise null.
		/// </summary>
		protected override string ExtraWarningMessage { get { return ViewModel.HasTreatment && IsEditingUnsent && !IsRecoveringBatch ? ViewModel.GetUnsentWarningMessage(true, false) : null; } }

		DryOffSummaryRowsListAdapter _summaryListAdapter;

		public DryOffSummaryActivity() : base(Resource.Layout.DryOffEventStep6)
		{
		}

		protected override string ScreenTitle { get { return ViewModel.Title; } }
		/// <summary>
		/// The animal header is shown only in edit mode.
		/// </summary>
		protected override bool ShowAnimalHeader { get { return IsEdit; } }

		public Button RemoveButton { get; private set; }
		public Button AddAnotherButton { get; private set; }
		public Button SaveCommonButton { get; private set; }

		protected override void Initialise()
		{
			// Runs first because the footer labels and the adapter both read from the view model.
			ViewModel.Initialise();

			Next.Visibility						= ViewStates.Gone;
			Done.Visibility						= ViewStates.Visible;
			Done.Click                          += DoneButton_Click;

			var listView = FindViewById<ListView>(Resource.Id.DryOffEventSummaryList);
			var footer = LayoutInflater.Inflate(Resource.Layout.ListFooterSingleButton, null);

			// The footer is added before the adapter is set, which older Android list views
			// require.
			listView.AddFooterView(footer);
			RemoveButton = footer.FindViewById<Button>(Resource.Id.DeleteButton);
			AddAnotherButton = footer.FindViewById<Button>(Resource.Id.AddButton);
			SaveCommonButton	   = footer.FindViewById<Button>(Resource.Id.SaveCommonButton);
			// Holding-pen edits hide all three footer buttons and leave their click handlers
			// unwired; SaveCommonButton is hidden in both branches.
			if (IsEditingHoldingPenEvent)
			{
				RemoveButton.Visibility = ViewStates.Gone;
				AddAnotherButton.Visibility = ViewStates.Gone;
				SaveCommonButton.Visibility = ViewStates.Gone;
			}
			else
			{
				RemoveButton.Click += Remove_Click;
				RemoveButton.Text = ViewModel.RemoveDryOffEventLabel;
				AddAnotherButton.Click += AddAnother_Click;
				AddAnotherButton.Text = ViewModel.AddAnotherTreatmentLabel;
				SaveCommonButton.Visibility = ViewStates.Gone;
			}

			// The adapter holds the view model itself rather than a copy of the rows, so each
			// LoadSummary must be followed by NotifyDataSetChanged.
			listView.Adapter                    = _summaryListAdapter = new DryOffSummaryRowsListAdapter(this, ViewModel);			
            listView.ItemClick                  += DryOffSummaryActivity_ItemClick;
		}
			

		protected override void OnResume()
		{
			base.OnResume();

			// Runs on every resume, including the return from an edit screen, so edits made there
			// are saved before the rows are rebuilt.
			Session.CurrentEventBatch.SaveBatch(IsEditingHoldingPenEvent);

			ViewModel.RefreshEventCache();

			if(ViewModel.FirstBatchEvent != null)
				ViewModel.FirstBatchEvent.ClearSavedData();

			ViewModel.LoadSummary();
			SafeRunOnUiThread(() => _summaryListAdapter.NotifyDataSetChanged());

			if (IsEditingUnsent || IsEditingHoldingPenEvent)
			{
				// The dirty check runs on a pool thread, and only the Back text change goes back
				// to the UI thread: "Discard" when the event has changed, otherwise "Back".
				ThreadPool.QueueUserWorkItem(w =>
				{
					ViewModel.CheckIfUnsentEventIsDirty();
					SafeRunOnUiThread(() => Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back");
				});
			}
		}

		void Remove_Click(object sender, System.EventArgs e)
		{
			SafeRunOnUiThread(() =>
			{
				DisableInteraction();
				DeleteConfirmation.Show();
			});
		}

		private void AddAnother_Click(object sender, System.EventArgs e)
		{
			// Interaction is turned off first; if no reason is set, dismissing the dialog turns it
			// back on.
			DisableInteraction();
			if (!ViewModel.BatchEventWithData.Data.Reason.HasValue)
			{
				NoReasonSelected.Show();
				return;
			}

			// The current event is saved before AddAnotherTreatment, then navigation is cleared
			// and treatment entry opens in the Health section on tab 1.
			if (IsEditingUnsent)
				ViewModel.UpdateUnsentEvent();
			else
				ViewModel.CompleteEvent(true);

			ViewModel.AddAnotherTreatment();

			ClearToHome();
			ClearPreviousSettingsForHerdAudit();

			Settings.CurrentSection = MindaSection.Health;
			Session.SelectedFragmentTab = 1;

			var intent = new Intent(ApplicationContext, typeof(EnterTreatmentActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		private void DryOffSummaryActivity_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The footer is a list item too, so a tap on it arrives at position Count; positions
			// at or past the row count are ignored.
			if (e.Position >= ViewModel.SummaryRows.Count) return;

			var item = ViewModel.SummaryRows[e.Position];
			if (!item.Editable)
				return;

			if (!InteractionEnabled)
				return;

			// Turned off before launching so a second tap can't open a second edit screen.
			DisableInteraction();

			switch (item.Identifier)
			{
				case DryOffEventSummaryIdentifier.Date:
					StartEdit(typeof(DryOffEventDateActivity), ViewModel.DateLabel);
					break;
				case DryOffEventSummaryIdentifier.Animals:
					StartEdit(typeof(DryOffChooseAnimalActivity), ViewModel.AnimalLabel);
					break;

				case DryOffEventSummaryIdentifier.Reason:
					StartEdit(typeof(DryOffEnterReasonActivity), ViewModel.ReasonLabel);
					break;

				case DryOffEventSummaryIdentifier.Treatment:
					// The current treatment data is stored before the treatment screen can change
					// it.
					ViewModel.SavePreviousTreatmentData();

					StartEdit(typeof(DryOffEnterTreatmentActivity), ViewModel.TreatmentLabel);
					break;

				case DryOffEventSummaryIdentifier.Dosage:
					StartTreatmentDetailsEdit(ViewModel.DosageLabel, item.Identifier);
					break;

				// These three rows share one analytics label but focus different fields on the
				// details screen.
				case DryOffEventSummaryIdentifier.Schedule:
				case DryOffEventSummaryIdentifier.DoseEndDate:
				case DryOffEventSummaryIdentifier.RecordingType:
					StartTreatmentDetailsEdit(ViewModel.ScheduleLabel, item.Identifier);
					break;

				case DryOffEventSummaryIdentifier.MilkWithholding:
				case DryOffEventSummaryIdentifier.MeatWithholding:
					StartTreatmentDetailsEdit(ViewModel.WitholdingLabel, item.Identifier);
					break;

				case DryOffEventSummaryIdentifier.GivenBy:
					StartEdit(typeof(DryOffEventGivenByActivity), "GivenBy");
					break;

				default:
					// Any identifier not listed above throws rather than being ignored.
					throw new NotSupportedException($"The dryOff summary row '{item.Identifier}' cannot be edited because it is not supported");
			}
		}

		/// <summary>
		/// Order matters: reason check, first dose date check, holding-pen update, then saving the
		/// event, clearing navigation and dropping the session batch.
		/// </summary>
		private void DoneButton_Click(object sender, EventArgs e)
		{
			DisableInteraction();
			if(!ViewModel.BatchEventWithData.Data.Reason.HasValue)
			{
				NoReasonSelected.Show();
				return;
			}

			if (!ViewModel.FirstDoseDateValid())
			{
				// On an invalid first dose date, the doses are recalculated and the list reloaded
				// so the corrected dates show behind the dialog.
				ViewModel.UpdateDoses();
				ViewModel.LoadSummary();
				SafeRunOnUiThread(()  => _summaryListAdapter.NotifyDataSetChanged());
				SafeRunOnUiThread(() => InvalidDatesDialog.Show());
				return;
			}

			// Holding-pen edits are updated and leave here, so CurrentEventBatch is not cleared on
			// this path.
			if (IsEditingHoldingPenEvent)
			{
				ViewModel.UpdateHoldingPenEvent();
				ExitEventFlowFromSummary();
				return;
			}

			if (IsEditingUnsent)
				ViewModel.UpdateUnsentEvent();
			else
				ViewModel.CompleteEvent();

			if (ViewModel.IsEventFromHerdAudit)
				ClearToHerdAudit();
			else
				ClearToHome(resolutionType: ResolutionType.Completed);

			Session.CurrentEventBatch = null;
		}

		protected override void BackButton_Click(object sender, EventArgs e)
		{
			DisableInteraction();

			// Unsent edit: if changed, the confirmation dialog decides; if unchanged, the edit is
			// cancelled and the screen finishes. Holding pen: the same, except leaving the event
			// flow instead of finishing. Otherwise: leave the event flow at once.
			if (IsEditingUnsent)
			{
				if (ViewModel.IsEventDirty)
				{
					SafeRunOnUiThread(() => CancelEditConfirmation.Show());
					return;
				}

				ViewModel.CancelUnsentEdit();
				Finish();
			}
			else if(IsEditingHoldingPenEvent)
			{
				if (ViewModel.IsEventDirty)
				{
					ViewModel.CancelEditConfirmationDialog.Build(this, (s, evt) =>
					{
						ViewModel.CancelUnsentEdit();
						ExitEventFlowFromSummary();
					}, onDismiss: EnableInteraction).Show();
					return;
				}
				ExitEventFlowFromSummary();
			}
			else
				ExitEventFlowFromSummary();
		}

		/// <summary>
		/// Logs the analytics label, then starts editActivityType in edit mode; extraIntentData, if
		/// given, becomes a boolean extra set to true.
		/// </summary>
		void StartEdit(Type editActivityType, string analyticsLabel, string extraIntentData = null, bool clearTop = false)
		{
			ViewModel.TrackSummaryEdit(analyticsLabel);

			var intent = new Intent(this, editActivityType);
			intent.PutExtra("IsEdit", true);

			if (extraIntentData != null)
				intent.PutExtra(extraIntentData, true);
			if (clearTop)
				intent.SetFlags(ActivityFlags.ClearTop);

			// Only the date, reason, treatment and details screens get the unsent warning; its
			// first argument is false only for the reason screen, so the animals and given-by
			// screens get none.
			if (IsEditingUnsent)
			{
				if (editActivityType == typeof(DryOffEventDateActivity) ||
					editActivityType == typeof(DryOffEnterReasonActivity) ||
					editActivityType == typeof(DryOffEnterTreatmentActivity) ||
					editActivityType == typeof(DryOffTreatmentDetailsActivity))
				{
					intent.PutExtra("ExtraWarningMessage", ViewModel.GetUnsentWarningMessage(editActivityType != typeof(DryOffEnterReasonActivity), true));
				}
			}

			StartActivity(intent);
		}

		/// <summary>
		/// Always opens the treatment details screen, passing the view to focus for the tapped row;
		/// for example, MilkWithholding focuses WithdrawToDateSpinner.
		/// </summary>
		void StartTreatmentDetailsEdit(string analyticsLabel, DryOffEventSummaryIdentifier identifier, string extraIntentData = null)
		{
			ViewModel.TrackSummaryEdit(analyticsLabel);

			var intent = new Intent(this, typeof(DryOffTreatmentDetailsActivity));
			intent.PutExtra("IsEdit", true);
			int? focusedViewId = null;
			switch (identifier)
			{
				case DryOffEventSummaryIdentifier.Dosage:
					focusedViewId = Resource.Id.TreatmentRateTextBox;
					break;

				case DryOffEventSummaryIdentifier.Schedule:
					focusedViewId = Resource.Id.FrequencyListView;
					break;

				case DryOffEventSummaryIdentifier.DoseEndDate:
					focusedViewId = Resource.Id.DoseFixedCheckBox;
					break;

				case DryOffEventSummaryIdentifier.MilkWithholding:
					focusedViewId = Resource.Id.WithdrawToDateSpinner;
					break;

				case DryOffEventSummaryIdentifier.MeatWithholding:
					focusedViewId = Resource.Id.WithdrawDateTextBox;
					break;
			}

			// RecordingType matches no case above, so for that row no FocusedView extra is sent.
			if (focusedViewId.HasValue)
				intent.PutExtra("FocusedView", focusedViewId.Value);

			if (extraIntentData != null)
				intent.PutExtra(extraIntentData, true);
			if (IsEditingUnsent)
				intent.PutExtra("ExtraWarningMessage", ViewModel.GetUnsentWarningMessage(true, true));

			StartActivity(intent);
		}

		protected override void EnableInteractionInternal()
		{
			base.EnableInteractionInternal();

			// The footer buttons are enabled here even when they are hidden.
			RemoveButton.Enabled = true;
			AddAnotherButton.Enabled = true;
			SaveCommonButton.Enabled = true;
		}

		protected override void DisableInteraction()
		{
			base.DisableInteraction();

			RemoveButton.Enabled = false;
			AddAnotherButton.Enabled = false;
			SaveCommonButton.Enabled = false;
		}

		bool IsHerdEventOriginallyDryOff()
		{
			// True only when the previous section element is DryOffEvent or DryOffEventSummary.
			if(Settings.PreviousSectionElement == MindaSectionElement.DryOffEvent
				|| Settings.PreviousSectionElement == MindaSectionElement.DryOffEventSummary)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each of these properties builds a new dialog every time it is read; dismissing any of
		/// them turns interaction back on.
		/// </summary>
		public AlertDialog InvalidDatesDialog => ViewModel.InvalidDatesDialog.Build(this, onDismiss: EnableInteraction);

		public AlertDialog NoReasonSelected => ViewModel.NoReasonSelectedDialog.Build(this, onDismiss: EnableInteraction);
		
		public AlertDialog CancelEditConfirmation => ViewModel.CancelEditConfirmationDialog.Build(this, (s, evt) =>
												{
													// Confirming drops the unsent changes and finishes
													// this screen.
													ViewModel.CancelUnsentEdit();
													Finish();
												}, onDismiss: EnableInteraction);

		public AlertDialog DeleteConfirmation => ViewModel.DeleteConfirmationDialog.Build(this, (sender, e) =>
												{
													// Confirming deletes either the unsent copy or the
													// batch event, then clears to herd audit or home
													// with a Deleted result.
													if (IsEditingUnsent)
														ViewModel.DeleteUnsentEvent();
													else
														ViewModel.DeleteEvent();

													if (ViewModel.IsEventFromHerdAudit)
														ClearToHerdAudit();
													else
														ClearToHome(resolutionType: ResolutionType.Deleted);

												}, onDismiss: EnableInteraction);

		/// <summary>
		/// Keeps no rows of its own; each count, indexer and view call reads the view model's
		/// current SummaryRows.
		/// </summary>
		public class DryOffSummaryRowsListAdapter : BaseAdapter<DryOffEventSummaryRowModel>
		{
			DryOffSummaryActivity _context;
			DryOffEventSummaryViewModel _viewModel;

			public DryOffSummaryRowsListAdapter(Activity context, DryOffEventSummaryViewModel viewModel)
			{
				this._viewModel = viewModel;
				// The cast with "as" gives a null context for any activity that is not a
				// DryOffSummaryActivity, and GetView relies on its LayoutInflater.
				this._context = context as DryOffSummaryActivity;
			}

			public override DryOffEventSummaryRowModel this[int position] { get { return _viewModel.SummaryRows[position]; } }

			public override int Count { get { return _viewModel.SummaryRows.Count; } }

			public override long GetItemId(int position)
			{
				// Every row reports item id 0.
				return 0;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Recycled row views are reused, so each row's label, detail, arrow, background
				// and color are set again below.
				var view = convertView;

				if (view == null)
				{
					view = _context.LayoutInflater.Inflate(Resource.Layout.ListItemEventSummaryRow, null);
				}

				var item = _viewModel.SummaryRows[position];

				view.FindViewById<TextView>(Resource.Id.SummaryRowLabel).Text = item.Label;

				var detailTextView = view.FindViewById<TextView>(Resource.Id.SummaryRowDetail);

                detailTextView.Text = item.Detail;

				// The multi-line settings apply only when MaxLines is above 1; a row with MaxLines
				// 3 is fixed at three lines.
				if (item.MaxLines > 1)
				{
					detailTextView.SetRawInputType(global::Android.Text.InputTypes.TextFlagMultiLine);
					detailTextView.SetMaxLines(item.MaxLines);
					detailTextView.SetSingleLine(false);
					detailTextView.SetLines(item.MaxLines);
				}

				if (item.Editable)
				{
					view.FindViewById(Resource.Id.SummaryCellNavigationArrow).Visibility = ViewStates.Visible;
					view.FindViewById(Resource.Id.EventRowSelectableArea).SetBackgroundResource(Resource.Drawable.selected_background);
				}
				else
				{
					view.FindViewById(Resource.Id.SummaryCellNavigationArrow).Visibility = ViewStates.Invisible;
					view.FindViewById(Resource.Id.EventRowSelectableArea).SetBackgroundColor(Color.White);
				}

				// Any detail containing the substring "Tap" is drawn in the error color; every
				// other detail uses the normal text color.
				if (item.Detail.Contains("Tap"))
				{
					detailTextView.SetTextColor(_context.ApplicationContext.Resources.GetColor(Resource.Color.error));
				}
				else
				{
                	detailTextView.SetTextColor(_context.ApplicationContext.Resources.GetColor(Resource.Color.color_text));
				}
				return view;
			}
		}
	}
}
