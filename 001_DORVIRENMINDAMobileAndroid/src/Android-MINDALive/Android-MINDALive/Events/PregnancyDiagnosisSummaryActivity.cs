/*
 * Shows the summary step of a pregnancy diagnosis event and lets the user finish, delete, edit or
 * add another animal to it. The summary has a per-diagnosis breakdown of animal counts and
 * percentages, plus the event date and the assessor. On every resume it saves the session's
 * current event batch, rebuilds the breakdown rows from the view model and rebinds the labels.
 * When an unsent or holding-pen event is being edited, a background check decides whether Back
 * reads "Discard" or "Back". Edits to the date, assessor, animal or diagnosis all go through
 * StartEdit, which adds the edit flags to the intent. Each click handler disables interaction
 * before it acts, and the confirmation dialogs pass EnableInteraction to the dialog builder.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class PregnancyDiagnosisEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
        protected override bool ShowAnimalHeader => false;
        /// <summary>
        /// Only controls how the assessor row looks in BindText. EditAssessor checks
        /// IsEditingUnsent itself, so overriding this does not change whether taps on the row are
        /// accepted.
        /// </summary>
        protected virtual bool CanEditAssessor => !IsEditingUnsent;
	    public PregnancyDiagnosisEventSummaryViewModel ViewModel { get; set; }
        protected override string ScreenTitle => ViewModel.Title;

        public Button DeleteButton { get; private set; }
        public Button AddAnotherButton { get; private set; }

        public PregnancyDiagnosisEventSummaryActivity() : base(Resource.Layout.pregnancy_diagnosis_event_summary)
        { }

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            // The summary ends the flow, so Next is hidden and Done takes its place.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;

            Done.Click += DoneButton_Click;

            // Tapping the animal icon does the same as Add another: it edits the animal when
            // editing, and otherwise finishes back to the launching screen.
            FindViewById(Resource.Id.AnimalNumberIcon).Click += GoBackToAnimalScreen;
            FindViewById(Resource.Id.EditDateButton).Click += EditDate;
            FindViewById(Resource.Id.AssessorLayout).Click += EditAssessor;
            
            DeleteButton = FindViewById<Button>(Resource.Id.DeleteButton);
            // Interaction is disabled before the dialog opens so no other button can act while the
            // delete is pending. Each access to DeleteConfirmation builds a new dialog.
            DeleteButton.Click += (sender, args) =>
            {
                DisableInteraction();
                DeleteConfirmation.Show();
            };
            DeleteButton.Text = ViewModel.DeleteLabel;

            AddAnotherButton = FindViewById<Button>(Resource.Id.AddAnotherButton);
            AddAnotherButton.Click += GoBackToAnimalScreen;
            AddAnotherButton.Text = ViewModel.AddAnotherLabel;

            // A holding-pen edit can neither add animals nor delete the event. A herd-audit event
            // can still be deleted but cannot take more animals.
            if (IsEditingHoldingPenEvent)
            {
                AddAnotherButton.Visibility = ViewStates.Gone;
                DeleteButton.Visibility = ViewStates.Gone;
            }
            else if (ViewModel.IsEventFromHerdAudit)
            {
                AddAnotherButton.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, including returns from the edit screens. The batch is saved
            // before the summary data is reloaded and rebound.
            Session.CurrentEventBatch.SaveBatch(IsEditingHoldingPenEvent);
            LoadBreakdownList();
            BindText();

            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                // The dirty check runs on a thread-pool thread, and only the Back label update is
                // posted back to the UI thread. Until it completes, Back keeps its previous text.
                System.Threading.ThreadPool.QueueUserWorkItem(w =>
                {
                    ViewModel.CheckIfUnsentEventIsDirty();
                    SafeRunOnUiThread(() => Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back");
                });
            }
        }

        /// <summary>
        /// Clears the container before inflating rows, so repeated resumes rebuild the list rather
        /// than append duplicate rows.
        /// </summary>
        private void LoadBreakdownList()
        {
            ViewModel.ReloadSummaryDataFromSession();

            var breakdownList = FindViewById<LinearLayout>(Resource.Id.breakdown_list);
            breakdownList.RemoveAllViews();

            foreach (var item in ViewModel.AggregateList)
            {
                var listItem = LayoutInflater.Inflate(Resource.Layout.pregnancy_diagnosis_breakdown_item, null);

                var countLabel = listItem.FindViewById<TextView>(Resource.Id.AnimalCountLabel);
                // Chooses the singular only for a count of 1, e.g. 1 gives "1 animal" and 3 gives
                // "3 animals".
                countLabel.Text = $"{item.AnimalCount} {(item.AnimalCount > 1 ? "animals" : "animal")}";

                var diagnosisAndPercentageLabel = listItem.FindViewById<TextView>(Resource.Id.DiagnosisLabel);
                diagnosisAndPercentageLabel.Text = $"{item.Diagnosis.Description()}";

                var percentageLabel = listItem.FindViewById<TextView>(Resource.Id.PercentageLabel);
                percentageLabel.Text = $"{item.PercentageOfAnimals}%";

                // With the breakdown-details feature off, the expand arrow is hidden and the row
                // cannot be tapped through.
                if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.BreakdownDetails))
                {
                    var expando = listItem.FindViewById(Resource.Id.ExpandoIcon);
                    // The foreach variable is fresh on each iteration, so each row's handler opens
                    // details for that row's own diagnosis.
                    expando.Click += (s, e) => ShowBreakdownDetails(item.Diagnosis);
                }
                else
                {
                    listItem.FindViewById(Resource.Id.ExpandoLayout).Visibility = ViewStates.Gone;
                }

                breakdownList.AddView(listItem);
            }
        }

        /// <summary>
        /// A null filter starts the breakdown screen with no "BreakdownFilter" extra. When editing
        /// a holding-pen event, the filter is ignored and the diagnosis edit screen opens instead.
        /// </summary>
        protected void ShowBreakdownDetails(PregnancyDiagnosis? filterDiagnosis)
        {
            if (!InteractionEnabled) { return; }
            DisableInteraction();

            if (!IsEditingHoldingPenEvent)
            {
                ViewModel.TrackAnimalBreakdownView(filterDiagnosis);

                var breakdownActivity = new Intent(this, typeof(PregnancyDiagnosisBreakdownActivity));
                if (filterDiagnosis.HasValue)
                {
                    // The enum travels as its int value under the "BreakdownFilter" key.
                    breakdownActivity.PutExtra("BreakdownFilter", (int)filterDiagnosis.Value);
                }
                StartActivity(breakdownActivity);
            }
            else
            {
                StartEdit(typeof(PregnancyDiagnosisChooseDiagnosisActivity), ViewModel.DiagnosisLabel);
            }
        }

        protected virtual void EditDate(object sender, EventArgs args)
        {
            if (!InteractionEnabled) { return; }
            DisableInteraction();
            StartEdit(typeof(PregnancyDiagnosisEventDateActivity), ViewModel.DateLabel);
        }

        /// <summary>
        /// Taps on an unsent event's assessor are dropped silently, without disabling interaction.
        /// </summary>
        protected virtual void EditAssessor(object sender, EventArgs args)
        {
            if (IsEditingUnsent || !InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            StartEdit(typeof(PregnancyDiagnosisEnterAssessorActivity), ViewModel.AssessorLabel);
        }

        protected virtual void BindText()
        {
            var animalCountLabel = FindViewById<TextView>(Resource.Id.AnimalCountLabel);
            animalCountLabel.Text = ViewModel.CountDisplay;
            var animalSingularityLabel = FindViewById<TextView>(Resource.Id.AnimalSingularityLabel);
            animalSingularityLabel.Text = ViewModel.CountLabel;

            var dateLabel = FindViewById<TextView>(Resource.Id.EventDateLabel);
            dateLabel.Text = ViewModel.DateDisplay;

            // A recorded assessor is shown as is. Without one, the prompt text appears only if the
            // assessor can be edited; otherwise the label is blank.
            var assessorDisplay = ViewModel.AssessorDisplay ?? (CanEditAssessor
                ? ViewModel.TapToRecordText
                : string.Empty);
            var assessorLabel = FindViewById<TextView>(Resource.Id.AssessorLabel);
            assessorLabel.Text = assessorDisplay;

            // The colour is chosen by comparing the shown text with the prompt text, so only the
            // "tap to record" prompt is drawn in blue.
            int colourResource = assessorDisplay == ViewModel.TapToRecordText
                ? Resource.Color.info_blue
                : Resource.Color.text_default;
            FindViewById<TextView>(Resource.Id.AssessorLabel)
                .SetTextColor(ApplicationContext.Resources.GetColor(colourResource));

            var assessorLayout = FindViewById(Resource.Id.AssessorLayout);
            // The expand arrow and bordered background mark the row as tappable. A read-only
            // assessor row gets a plain white background instead.
            assessorLayout.FindViewById(Resource.Id.ExpandoLayout).Visibility = CanEditAssessor
                    ? ViewStates.Visible
                    : ViewStates.Gone;

            if (CanEditAssessor)
            {
                assessorLayout.SetBackgroundResource(Resource.Drawable.background_topbottom_line_border);
            }
            else
            {
                assessorLayout.SetBackgroundColor(Color.White);
            }
        }

        /// <summary>
        /// Holding-pen edits are saved and leave the event flow without clearing to home or herd
        /// audit. Unsent edits are updated, and new events are completed; both of these then return
        /// to herd audit or home depending on where the event started.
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
            else if (IsEditingUnsent)
                ViewModel.UpdateUnsentEvent();
            else
                ViewModel.CompleteEvent();

            if (ViewModel.IsEventFromHerdAudit)
            {
                ClearToHerdAudit();
            }
            else
            {
                ClearToHome();
            }
        }

        /// <summary>
        /// Reads IsEventDirty as left by the background check started in OnResume. Unsent dirty
        /// edits ask for confirmation, unsent clean edits are cancelled at once, dirty holding-pen
        /// edits ask before exiting, and everything else exits the flow directly.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            if (IsEditingUnsent)
            {
                if (ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(() =>
                    {
                        CancelEditConfirmation.Show();
                    });
                }
                else
                {
                    ViewModel.CancelUnsentEdit();
                    Finish();
                }
            }
            else
            if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
            {
                // Built inline rather than through CancelEditConfirmation because confirming here
                // only exits the flow; it does not cancel an unsent edit.
                DialogContentHelper.Build(
                    ViewModel.CancelEditConfirmationDialog,
                    this,
                    (s, evt) => { ExitEventFlowFromSummary(); },
                    null,
                    EnableInteraction).Show();
            }
            else
            {
                ExitEventFlowFromSummary();
            }
        }

        protected virtual void GoBackToAnimalScreen(object sender, EventArgs e)
        {
            if (!InteractionEnabled) { return; }
            DisableInteraction();

            if (IsEditingUnsent)
            {
                StartEdit(typeof(PregnancyDiagnosisChooseAnimalActivity), ViewModel.AnimalLabel);
            }
            else if(IsEditingHoldingPenEvent)
            {
                StartEdit(typeof(HoldingPenEditSingleAnimalActivity), ViewModel.AnimalLabel);
            }
            else
            {
                // For a new event this finishes the summary and returns to whichever activity
                // started it.
                Finish();
            }
        }

        /// <summary>
        /// Records the analytics label, then opens the edit screen with IsEdit set to true and the
        /// current IsEditingUnsent value. The date warning is added only when an unsent event's
        /// date is edited.
        /// </summary>
        private void StartEdit(Type editActivityType, string analyticsLabel)
        {
            ViewModel.TrackSummaryEdit(analyticsLabel);

            var editActivity = new Intent(this, editActivityType);
            editActivity.PutExtra("IsEdit", true);
            editActivity.PutExtra("IsEditingUnsent", IsEditingUnsent);
            if (IsEditingUnsent && editActivityType == typeof(PregnancyDiagnosisEventDateActivity))
            {
                editActivity.PutExtra("ExtraWarningMessage", ViewModel.DateWarningMessage);
            }
            StartActivity(editActivity);
        }

        /// <summary>
        /// Keeps the Delete and Add another buttons in step with the base class's interaction
        /// state.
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
        /// Expression-bodied property, so a new dialog is built on each access. Confirming cancels
        /// the unsent edit and closes the summary.
        /// </summary>
        public AlertDialog CancelEditConfirmation
            => DialogContentHelper.Build(
                ViewModel.CancelEditConfirmationDialog,
                this,
                (s, e) =>
                {
                    ViewModel.CancelUnsentEdit();
                    Finish();
                },
                null,
                EnableInteraction);

        /// <summary>
        /// Confirming deletes either the unsent event or the current one, then clears to herd audit
        /// or home the same way Done does.
        /// </summary>
        public AlertDialog DeleteConfirmation
            => DialogContentHelper.Build(
                ViewModel.DeleteConfirmationDialog,
                this,
                (a, b) =>
                {
                    if (IsEditingUnsent)
                        ViewModel.DeleteUnsentEvent();
                    else
                        ViewModel.DeleteEvent();

                    if (ViewModel.IsEventFromHerdAudit)
                    {
                        ClearToHerdAudit();
                    }
                    else
                    {
                        ClearToHome();
                    }
                },
                null,
                EnableInteraction);
    }
}
