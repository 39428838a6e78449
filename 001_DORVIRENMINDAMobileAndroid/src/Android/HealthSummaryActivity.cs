/*
 * Drives the final screen of the health event flow. It lists the batch event's summary rows, lets
 * the user reopen one step to edit it, and then finishes, updates or deletes the event. Initialise
 * wires the footer buttons and an adapter that reads the view model's rows directly, so each
 * refresh is LoadSummary followed by NotifyDataSetChanged. OnResume runs again whenever an edit
 * screen returns, and it saves the batch and rebuilds the rows. Each handler first disables
 * interaction, and the dialogs it opens re-enable it on dismiss. The unsent-edit and
 * holding-pen-edit modes change what the buttons and edits do.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;
using System.Threading;
using AndroidViewStates = Android.Views.ViewStates;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The screen is locked to portrait, and orientation changes are declared as handled by the
    /// activity, so a rotation does not recreate it or rerun Initialise.
    /// </summary>
    [Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HealthSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
        /// <summary>
        /// Set only while the holding-pen quarters dialog is open and cleared in its dismiss
        /// callback. The all-quarters click handler reads it to close the dialog.
        /// </summary>
        private AlertDialog _quartersDialog;
        /// <summary>
        /// Kept so OnResume, DoneButton_Click and the quarters dialog can call NotifyDataSetChanged
        /// after the view model reloads its rows.
        /// </summary>
        private HealthSummaryRowsListAdapter _summaryListAdapter;

        protected override bool ShowAnimalHeader
        {
            get { return false; }
        }

        /// <summary>
        /// Assigned from outside this class. Initialise, ScreenTitle and every handler dereference
        /// it, so it must be set before the activity initialises.
        /// </summary>
        public HealthEventSummaryViewModel ViewModel { get; set; }

        public Button DeleteButton { get; private set; }

        public Button AddAnotherButton { get; private set; }

        public Button SaveCommonButton { get; private set; }

        /// <summary>
        /// Used only by the holding-pen quarters dialog, so it must be assigned before a Quarters
        /// row can be tapped in that mode.
        /// </summary>
        public HealthBatchViewModel BatchViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        public HealthSummaryActivity() : base(Resource.Layout.Form_Base_Button_Panel)
        {
        }

        /// <summary>
        /// ViewModel.Initialise must run first because the footer button labels below are read from
        /// it.
        /// </summary>
        protected override void Initialise()
        {
            ViewModel.Initialise();

            // Hide the 'next' button
            Next.Visibility = AndroidViewStates.Gone;
            // Done replaces Next because this screen ends the flow instead of moving to another
            // step.
            Done.Visibility = AndroidViewStates.Visible;

            // attach button events
            Done.Click += DoneButton_Click;

            // Add footer for buttons that aren't part of the cell contents
            var summaryListView = FindViewById<ListView>(Resource.Id.healthSummaryListView);

            // Inflated with no parent because AddFooterView attaches it. The footer scrolls with
            // the list and takes the list position just after the last summary row.
            var footerView = LayoutInflater.Inflate(Resource.Layout.Form_Common_Treatment_Footer, null);

            summaryListView.AddFooterView(footerView);

            // The three footer buttons are looked up in the footer view, not in the activity,
            // because they live only inside the inflated footer.
            DeleteButton = footerView.FindViewById<Button>(Resource.Id.remove);
            AddAnotherButton = footerView.FindViewById<Button>(Resource.Id.add_another_treatment);
            SaveCommonButton = footerView.FindViewById<Button>(Resource.Id.save_common_treatment);

            DeleteButton.Click += Remove_Click;
            DeleteButton.Text = ViewModel.RemoveHealthEventLabel;

            AddAnotherButton.Click += AddTreatment_Click;
            AddAnotherButton.Text = ViewModel.AddAnotherTreatmentLabel;

            SaveCommonButton.Click += SaveCommonTreatment_Click;
            SaveCommonButton.Text = ViewModel.SaveCommonTreatmentLabel;

            // Associate the final event data with the list view
            summaryListView.Adapter = _summaryListAdapter = new HealthSummaryRowsListAdapter(this, ViewModel);

            // Item clicks also fire for the footer, whose position equals SummaryRows.Count.
            // HealthSummaryActivity_ItemClick filters that position out.
            summaryListView.ItemClick += HealthSummaryActivity_ItemClick;
        }

        /// <summary>
        /// Runs on first display and again after every edit screen closes, so the summary always
        /// reflects the data those screens saved.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // now the current event has been finalised, make sure we have nothing lingering for it
            Session.CurrentEventBatch.SaveBatch(this.IsEditingHoldingPenEvent);
            
            ViewModel.RefreshEventCache();

            if (ViewModel.FirstBatchEvent != null)
            {
                ViewModel.FirstBatchEvent.ClearSavedData();
            }

            // Recomputed on every resume because an edit can change whether a common treatment may
            // be saved. The holding-pen block below overrides it.
            SaveCommonButton.Visibility = ViewModel.CanSaveCommonTreatment ? AndroidViewStates.Visible : AndroidViewStates.Gone;
            ViewModel.LoadSummary();
            _summaryListAdapter.NotifyDataSetChanged();

            // The Back/Discard label matters only when an existing event is edited, because only
            // then can the user discard changes.
            if (IsEditingUnsent || this.IsEditingHoldingPenEvent)
            {
                this.UpdateDiscardButton();
            }

            // Holding-pen edits update an event that already exists, so delete, add-another and
            // save-common are hidden and detached. Removing a handler that is not attached does
            // nothing, so later resumes are harmless.
            if (IsEditingHoldingPenEvent)
            {
                DeleteButton.Visibility = AndroidViewStates.Gone;
                DeleteButton.Click -= this.Remove_Click;
                AddAnotherButton.Visibility = AndroidViewStates.Gone;
                AddAnotherButton.Click -= this.AddTreatment_Click;
                SaveCommonButton.Visibility = AndroidViewStates.Gone;
                SaveCommonButton.Click -= this.SaveCommonTreatment_Click;
            }
        }

        /// <summary>
        /// The dirty check runs on a thread-pool thread, and only the label change goes back to the
        /// UI thread. IsEventDirty, which BackButton_Click also reads, is refreshed as a side
        /// effect.
        /// </summary>
        private void UpdateDiscardButton()
        {
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.CheckIfUnsentEventIsDirty();
                SafeRunOnUiThread(() => { Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back"; });
            });
        }

        /// <summary>
        /// Interaction stays disabled while the delete confirmation is open. The dialog's onDismiss
        /// re-enables it.
        /// </summary>
        private void Remove_Click(object sender, EventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                DisableInteraction();
                DeleteConfirmation.Show();
            });
        }

        private void SaveCommonTreatment_Click(object sender, EventArgs e)
        {
            this.DisableInteraction();
            StartActivity(new global::Android.Content.Intent(this, typeof(SaveCommonTreatmentActivity)));
        }

        /// <summary>
        /// The guards run in order: a footer position such as 8 with 8 rows is ignored, then
        /// non-editable rows, then taps made while interaction is already disabled. Only then is
        /// interaction disabled and the matching editor opened.
        /// </summary>
        private void HealthSummaryActivity_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.Position >= ViewModel.SummaryRows.Count) return;

            HealthEventSummaryRowModel summaryRow = ViewModel.SummaryRows[e.Position];

            if (!summaryRow.Editable) return;

            if (!this.InteractionEnabled) return;

            DisableInteraction();

            switch (summaryRow.Identifier)
            {
                case HealthEventSummaryIdentifier.Date:
                    this.StartEdit(typeof(HealthEventDateActivity), "Date");
                    break;
                // Holding-pen edits open a single-animal editor, other edits the animal chooser.
                // The case returns, where the others break, but nothing follows the switch, so the
                // effect is the same.
                case HealthEventSummaryIdentifier.Animals:
                    if (this.IsEditingHoldingPenEvent)
                    {
                        this.StartEdit(typeof(HoldingPenEditSingleAnimalActivity), "Animals");
                    }
                    else
                    {
                        this.StartEdit(typeof(HealthChooseAnimalActivity), "Animals");
                    }
                    return;
                // Quarters are edited in place through a dialog only in holding-pen mode.
                // Otherwise the case just breaks without opening anything.
                case HealthEventSummaryIdentifier.Quarters:
                    if (this.IsEditingHoldingPenEvent)
                    {
                        this.ViewModel.TrackHoldingPenEdit("Quarters");
                        // MakeViewModelForEvent gives the dialog the event's current quarter flags
                        // as its starting state.
                        this.MakeQuartersDialog(HealthBatchViewModel.MakeViewModelForEvent(this.ViewModel.BatchEventWithData), true);
                        return;
                    }
                    break;
                case HealthEventSummaryIdentifier.Diagnosis:
                    this.StartEdit(typeof(EnterDiagnosisActivity), "Diagnosis");
                    break;
                case HealthEventSummaryIdentifier.Treatment:
                    // The previous event data is saved before the treatment editor opens, so the
                    // treatment screen works from a stored copy.
                    this.ViewModel.SavePreviousEventData();
                    this.StartEdit(typeof(EnterTreatmentActivity), "Treatment");
                    break;
                case HealthEventSummaryIdentifier.Dosage:
                    // The detail rows share one editor. The label passed here groups them for
                    // tracking, for example DurationMethod and SpecifiedDays are both tracked as
                    // Schedule.
                    this.StartTreatmentDetailsEdit("Dosage", summaryRow.Identifier);
                    break;
                case HealthEventSummaryIdentifier.Schedule:
                case HealthEventSummaryIdentifier.DurationMethod:
                case HealthEventSummaryIdentifier.SpecifiedDays:
                    this.StartTreatmentDetailsEdit("Schedule", summaryRow.Identifier);
                    break;
                case HealthEventSummaryIdentifier.MilkWithholding:
                case HealthEventSummaryIdentifier.MeatWithholding:
                    this.StartTreatmentDetailsEdit("Withholding", summaryRow.Identifier);
                    break;
                case HealthEventSummaryIdentifier.GivenBy:
                    this.StartEdit(typeof(HealthEventGivenByActivity), "GivenBy");
                    break;
                default:
                    {
                        // Any identifier not listed in the switch throws, so a new editable row
                        // type needs its own case here.
                        throw new NotSupportedException($"The health summary row '{summaryRow.Identifier}' cannot be edited because it is not supported");
                    }
            }

        }

        /// <summary>
        /// The checks run in order. First, an event needs a diagnosis code or a treatment code.
        /// Second, the first dose date must be valid. Only then is the event saved, and each
        /// failure shows a dialog whose dismissal re-enables interaction.
        /// </summary>
        private void DoneButton_Click(object sender, EventArgs e)
        {
            this.DisableInteraction();

            if (this.ViewModel.BatchEventWithData.Data.DiagnosisCode == null && this.ViewModel.BatchEventWithData.Data.TreatmentCode == null)
            {
                this.NoDiagnosisOrTreatmentEntered.Show();
                return;
            }

            // On an invalid first dose date the doses are recalculated and the list is refreshed
            // before the dialog shows, so the user sees the corrected schedule behind it.
            if (!ViewModel.FirstDoseDateValid())
            {
                this.ViewModel.UpdateDoses();
                this.ViewModel.LoadSummary();
                SafeRunOnUiThread(() =>
                {
                    this._summaryListAdapter.NotifyDataSetChanged();
                });
                SafeRunOnUiThread(() => this.InvalidDatesDialog.Show());
                return;
            }

            // if the user is editing an event from inside the holding pen it doesn't get finished, it just gets updated
            // (because it's the holding pen and the event was already created)
            if (this.IsEditingHoldingPenEvent)
            {
                this.ViewModel.UpdateHoldingPenEvent();

                this.ExitEventFlowFromSummary();
                return;
            }

            // An unsent event is updated in place, and a new event is finished. AddTreatment_Click
            // calls FinishEvent with true for its second argument, while this call passes false.
            if (this.IsEditingUnsent)
            {
                ViewModel.UpdateUnsentEvent();
            }
            else
            {
                ViewModel.FinishEvent(true, false);
            }

            if (this.ViewModel.IsEventFromHerdAudit)
            {
                this.ClearToHerdAudit();
            }
            else
            {
                this.ClearToHome(1, HomeActivity.ResolutionType.Completed);
            }

            // The session batch is cleared only after the event is saved and navigation is
            // requested, since the calls above still read it.
            Session.CurrentEventBatch = null;
        }

        /// <summary>
        /// In unsent mode a dirty event needs confirmation, and a clean one is cancelled and closed
        /// at once. In holding-pen mode only a dirty event needs confirmation. Any other case
        /// leaves the flow directly.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            this.DisableInteraction();

            if (this.IsEditingUnsent)
            {
                if (this.ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(()=>this.CancelEditConfirmation.Show());
                }
                else
                {
                    this.ViewModel.CancelUnsentEdit();
                    this.Finish();
                }
                return;
            }

            if (this.IsEditingHoldingPenEvent && this.ViewModel.IsEventDirty)
            {
                // The confirm callback cancels the edit and leaves the flow. Dismissing without
                // confirming re-enables interaction so the user can keep editing.
                DialogContentHelper.Build(this.ViewModel.CancelEditConfirmationDialog,
                    this,
                   (s, evt) =>
                   {
                       this.ViewModel.CancelUnsentEdit();
                       this.ExitEventFlowFromSummary();
                   },
                    onDismiss: this.EnableInteraction)
                    .Show();
                return;
            }

            this.ExitEventFlowFromSummary();
        }

        /// <summary>
        /// Every edit screen gets IsEdit set to true. An optional boolean extra is named by
        /// extraIntentData, and clearTop closes any activities above an existing instance of the
        /// target.
        /// </summary>
        private void StartEdit(Type editActivityType, string analyticsLabel, string extraIntentData = null, bool clearTop = false)
        {
            this.ViewModel.TrackSummaryEdit(analyticsLabel);

            var intent = new global::Android.Content.Intent(this, editActivityType);
            intent.PutExtra("IsEdit", true);

            if (extraIntentData != null)
            {
                intent.PutExtra(extraIntentData, true);
            }

            if (clearTop)
            {
                intent.SetFlags(global::Android.Content.ActivityFlags.ClearTop);
            }

            // In unsent mode the warning goes only to the date, diagnosis, treatment and
            // treatment-details editors, so animal and given-by edits open without it.
            if (this.IsEditingUnsent)
            {
                if (editActivityType == typeof(HealthEventDateActivity)
                    || editActivityType == typeof(EnterDiagnosisActivity)
                    || editActivityType == typeof(EnterTreatmentActivity)
                    || editActivityType == typeof(HealthTreatmentDetailsActivity))
                {
                    intent.PutExtra("ExtraWarningMessage", ViewModel.UpdateUnsentOnlyWarningMessage);
                }
            }

            StartActivity(intent);
        }

        /// <summary>
        /// Opens the treatment-details editor with the resource id of the label to focus. For
        /// example, MeatWithholding sends market_withholding_period_label. An identifier outside
        /// the switch leaves focusedView null, and no FocusedView extra is sent.
        /// </summary>
        private void StartTreatmentDetailsEdit(string analyticsLabel, HealthEventSummaryIdentifier identifier, string extraIntentData = null)
        {
            this.ViewModel.TrackSummaryEdit(analyticsLabel);

            var intent = new global::Android.Content.Intent(this, typeof(HealthTreatmentDetailsActivity));
            intent.PutExtra("IsEdit", true);

            int? focusedView = null;

            switch (identifier)
            {
                case HealthEventSummaryIdentifier.Dosage:
                    focusedView = Resource.Id.health_details_dosage_label;
                    break;
                case HealthEventSummaryIdentifier.Schedule:
                    focusedView = Resource.Id.schedule_label;
                    break;
                case HealthEventSummaryIdentifier.DurationMethod:
                    focusedView = Resource.Id.duration_method_label;
                    break;
                case HealthEventSummaryIdentifier.SpecifiedDays:
                    focusedView = Resource.Id.specify_day_label;
                    break;
                case HealthEventSummaryIdentifier.MilkWithholding:
                    focusedView = Resource.Id.withholding_period_label;
                    break;
                case HealthEventSummaryIdentifier.MeatWithholding:
                    focusedView = Resource.Id.market_withholding_period_label;
                    break;
            }

            if (focusedView != null)
            {
                intent.PutExtra("FocusedView", focusedView.Value);
            }

            if (extraIntentData != null)
            {
                intent.PutExtra(extraIntentData, true);
            }

            // This editor is always HealthTreatmentDetailsActivity, so unsent edits always get the
            // warning, which matches the list in StartEdit.
            if (this.IsEditingUnsent)
            {
                intent.PutExtra("ExtraWarningMessage", ViewModel.UpdateUnsentOnlyWarningMessage);
            }

            StartActivity(intent);
        }

        /// <summary>
        /// Saves the current event first, then starts the next one at the diagnosis or treatment
        /// step. It needs the same diagnosis-or-treatment check as Done.
        /// </summary>
        private void AddTreatment_Click(object sender, EventArgs e)
        {
            this.DisableInteraction();

            if (this.ViewModel.BatchEventWithData.Data.DiagnosisCode == null && this.ViewModel.BatchEventWithData.Data.TreatmentCode == null)
            {
                this.NoDiagnosisOrTreatmentEntered.Show();
                return;
            }

            // Read before the event is updated or finished and before AddAnotherTreatment runs, so
            // the next screen follows the event just completed.
            bool hasDiagnosis = this.ViewModel.BatchEventWithData.IsDiagnosisOnly;

            if (true == IsEditingUnsent)
            {
                ViewModel.UpdateUnsentEvent();
                this.Finish();
            }
            else
            {
                // A Create status becomes CreateSuccesiveEvent before finishing, which marks the
                // next event as following this one. Any other status is left as it is.
                if (Session.AddEventStatus == AddEventStatus.Create)
                {
                    Session.AddEventStatus = AddEventStatus.CreateSuccesiveEvent;
                }

                this.ViewModel.FinishEvent(true, true);
            }

            this.ViewModel.AddAnotherTreatment();

            // The next step is the diagnosis screen when the finished event was diagnosis-only,
            // otherwise the treatment screen. ClearTop closes activities above an existing
            // instance of that screen in the task.
            var type = hasDiagnosis ? typeof(EnterDiagnosisActivity) : typeof(EnterTreatmentActivity);
            var intent = new global::Android.Content.Intent(this.ApplicationContext, type);
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Keeps the footer buttons in step with the base class's interaction state. They sit
        /// outside the base button panel.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            DeleteButton.Enabled = true;
            AddAnotherButton.Enabled = true;
            SaveCommonButton.Enabled = true;
        }

        /// <summary>
        /// Disables the footer buttons together with the base controls, so no second tap can start
        /// another action while one is pending.
        /// </summary>
        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            DeleteButton.Enabled = false;
            AddAnotherButton.Enabled = false;
            SaveCommonButton.Enabled = false;
        }

        /// <summary>
        /// True only when the previous section element is either of the two dry-off health exams.
        /// Delete uses it to pick where to return.
        /// </summary>
        private bool IsHerdEventOriginallyDryOff()
        {
            if ((this.Settings.PreviousSectionElement == MindaSectionElement.DryOff1HealthExam)
            || (this.Settings.PreviousSectionElement == MindaSectionElement.DryOff2HealthExam))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each read builds a new dialog. Its dismissal re-enables the interaction that
        /// DoneButton_Click disabled.
        /// </summary>
        public AlertDialog InvalidDatesDialog
        {
            get
            {
                return DialogContentHelper.Build(ViewModel.InvalidDatesDialog, this,
                  onDismiss: this.EnableInteraction);
            }
        }
        /// <summary>
        /// Confirming cancels the unsent edit and closes this screen. Dismissing re-enables
        /// interaction.
        /// </summary>
        public AlertDialog CancelEditConfirmation
        {
            get
            {
                return DialogContentHelper.Build(this.ViewModel.CancelEditConfirmationDialog, this,
                    (a, b) =>
                    {
                        this.ViewModel.CancelUnsentEdit();
                        this.Finish();
                    },
                    onDismiss: this.EnableInteraction);
            }
        }
        public AlertDialog DeleteConfirmation
        {
            get
            {
                // Confirming deletes the unsent event or the current event, depending on the mode,
                // then picks a destination. A dry-off origin also resets the section, the previous
                // section element and the add-event status before going home.
                return DialogContentHelper.Build(this.ViewModel.DeleteConfirmationDialog, this,
                   (sender, e) =>
                   {
                       if (this.IsEditingUnsent)
                           ViewModel.DeleteUnsentEvent();
                       else
                           this.ViewModel.DeleteEvent();

                       if (this.ViewModel.IsEventFromHerdAudit)
                           this.ClearToHerdAudit();
                       else if (this.IsHerdEventOriginallyDryOff())
                       {
                           this.Settings.CurrentSection = MindaSection.DryOff;
                           this.Settings.PreviousSectionElement = MindaSectionElement.Notes1HealthFawnSexMating;
                           Session.AddEventStatus = AddEventStatus.None;
                           this.ClearToHome(null, HomeActivity.ResolutionType.Deleted);
                       }
                       else
                           this.ClearToHome(null, HomeActivity.ResolutionType.Deleted);
                   },
                    onDismiss: this.EnableInteraction
                    );
            }
        }

        /// <summary>
        /// The positive callback reads the four toggles. toggle1, toggle3, toggle2 and toggle4 map
        /// to left fore, right fore, left hind and right hind, matching the order UpdateQuarters
        /// takes. It then saves them, reloads the rows and rechecks the Back/Discard label.
        /// </summary>
        private void MakeQuartersDialog(HealthEventViewModel initalState, bool startedAutomatically)
        {
            _quartersDialog = DialogContentHelper.BuildWithView(this.BatchViewModel.QuartersDialogContent, Resource.Layout.Dialog_PostMortem_Quarters, this, (s, e) =>
            {
                var toggle1 = ((AlertDialog)s).FindViewById<ToggleButton>(Resource.Id.toggle1);
                bool left_fore = toggle1.Checked;

                var toggle3 = ((AlertDialog)s).FindViewById<ToggleButton>(Resource.Id.toggle3);
                bool right_fore = toggle3.Checked;

                var toggle2 = ((AlertDialog)s).FindViewById<ToggleButton>(Resource.Id.toggle2);
                bool left_hind = toggle2.Checked;

                var toggle4 = ((AlertDialog)s).FindViewById<ToggleButton>(Resource.Id.toggle4);
                bool right_hind = toggle4.Checked;


                this.BatchViewModel.UpdateQuarters(initalState.EventId, left_fore, right_fore, left_hind, right_hind, ViewModel.IsEditingHoldingPen);
                this.ViewModel.LoadSummary();
                this._summaryListAdapter.NotifyDataSetChanged();
                UpdateDiscardButton();
            }, null, () =>
            {
                this.EnableInteraction();
                _quartersDialog = null;
                DORVIREN.MINDAMobile.Core.Services.TroubleshootingSupportService.Instance.RecordEvent(
                        DORVIREN.MINDAMobile.Core.Services.EventCategory.Health,
                        "Quarters edited from holding pen",
                        BatchViewModel.GetQuartersAnalyticsLabel(initalState.EventId));
            });
            // Shown before the toggles are looked up because an AlertDialog builds its content
            // views only when it is shown. Before that, FindViewById returns null.
            this._quartersDialog.Show();

            var toggle1 = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.toggle1);
            var toggle3 = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.toggle3);
            var toggle2 = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.toggle2);
            var toggle4 = _quartersDialog.FindViewById<ToggleButton>(Resource.Id.toggle4);
            var allQuartersButton = _quartersDialog.FindViewById<Button>(Resource.Id.all_quarters_button);

            // The toggles start from the event's current flags, so confirming without changes
            // writes back the same values.
            toggle1.Checked = initalState.IsLFAffected;
            toggle3.Checked = initalState.IsRFAffected;
            toggle2.Checked = initalState.IsLRAffected;
            toggle4.Checked = initalState.IsRRAffected;

            // Marks all four quarters affected, refreshes the list and the Back/Discard label, and
            // closes the dialog without reading the toggles.
            allQuartersButton.Click += (s, e) =>
            {
                this.BatchViewModel.UpdateQuarters(initalState.EventId, true, true, true, true, this.ViewModel.IsEditingHoldingPen);
                this.ViewModel.LoadSummary();
                this._summaryListAdapter.NotifyDataSetChanged();
                _quartersDialog.Dismiss();
                this.UpdateDiscardButton();
            };
        }


        public AlertDialog NoDiagnosisOrTreatmentEntered
        {
            get
            {
                return DialogContentHelper.Build(this.ViewModel.NoDiagnosisOrTreatmentEnteredDialog, this,
                  onDismiss: this.EnableInteraction);
            }
        }

        /// <summary>
        /// Holds no row data of its own. Count, the indexer and GetView read SummaryRows on each
        /// call, so a reload plus notify is enough to update it.
        /// </summary>
        public class HealthSummaryRowsListAdapter : BaseAdapter<HealthEventSummaryRowModel>
        {
            private HealthSummaryActivity _context;
            private HealthEventSummaryViewModel _viewModel;

            public HealthSummaryRowsListAdapter(Activity context, HealthEventSummaryViewModel viewModel)
            {
                this._viewModel = viewModel;
                // The context must be a HealthSummaryActivity. Any other Activity leaves _context
                // null, and GetView would then throw.
                this._context = context as HealthSummaryActivity;
            }

            public override HealthEventSummaryRowModel this[int position] => _viewModel.SummaryRows[position];

            public override int Count => _viewModel.SummaryRows.Count;

            /// <summary>
            /// Every row reports id 0, so row ids cannot tell rows apart.
            /// </summary>
            public override long GetItemId(int position)
            {
                return 0;
            }

            /// <summary>
            /// Reuses convertView when the list supplies one and otherwise inflates a summary cell,
            /// then fills the label and detail from the row at that position.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var row = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.Form_Health_Summary_Cell, null);

                var modelRow = _viewModel.SummaryRows[position];

                var rowLabel = row.FindViewById<TextView>(Resource.Id.cell_label);

                rowLabel.Text = modelRow.Label;

                var rowDetail = row.FindViewById<TextView>(Resource.Id.cell_detail);

                rowDetail.Text = modelRow.Detail;

                // Only rows with MaxLines above 1 switch the detail to multi-line. For example,
                // MaxLines 3 gives a detail exactly three lines tall.
                if(modelRow.MaxLines > 1)
                {
                    rowDetail.SetRawInputType(global::Android.Text.InputTypes.TextFlagMultiLine);
                    rowDetail.SetMaxLines(modelRow.MaxLines);
                    rowDetail.SetSingleLine(false);
                    rowDetail.SetLines(modelRow.MaxLines);
                }

                var chevron = row.FindViewById(Resource.Id.chevron);
                var cellContainer = row.FindViewById(Resource.Id.cell_frame);

                // Editable rows show the chevron and a selector background to mark them as
                // tappable. Other rows hide the chevron but keep its space, since Invisible still
                // takes part in layout, and get a plain white background.
                if (modelRow.Editable)
                {
                    chevron.Visibility = global::Android.Views.ViewStates.Visible;
                    cellContainer.SetBackgroundResource(Resource.Drawable.mob_health_summ_cell_selector);
                }
                else
                {
                    chevron.Visibility = global::Android.Views.ViewStates.Invisible;
                    cellContainer.SetBackgroundColor(Color.White);
                }

                // The match is case-sensitive. Detail text containing "Tap" is drawn dark grey,
                // and all other detail text is black. A null Detail would throw here.
                if (modelRow.Detail.Contains("Tap"))
                {
                    rowDetail.SetTextColor(this._context.ApplicationContext.Resources.GetColor(Resource.Color.dark_grey));
                }
                else
                {
                    rowDetail.SetTextColor(this._context.ApplicationContext.Resources.GetColor(Resource.Color.black));
                }

                return row;
            }
        }
    }
}
