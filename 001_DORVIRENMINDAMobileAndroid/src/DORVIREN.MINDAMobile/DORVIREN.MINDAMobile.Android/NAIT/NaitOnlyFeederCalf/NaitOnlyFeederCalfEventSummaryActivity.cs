/*
 * Shows the final summary of a feeder-calf NAIT event and lets the user save it, edit one section
 * or delete it. Initialise wires the handlers once. OnResume re-runs SetInputState so values
 * changed on an edit screen appear on return, and for unsent or holding-pen edits it checks off
 * the UI thread whether the event is dirty. The Delete, Done and section taps each check
 * InteractionEnabled and then disable it, so a repeated tap is ignored until a dialog or a later
 * screen re-enables it. Done checks the sale date and both locations, saves according to the edit
 * mode and returns to the start screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Threading;
using DORVIREN.MINDASuite.Core.Android;

using static DORVIREN.MINDASuite.Core.Android.DialogContentHelper;

namespace DORVIREN.MINDAMobile.Android {
    [Activity(
      Label = "Summary",
      ConfigurationChanges = ConfigChanges.Orientation,
      ScreenOrientation = ScreenOrientation.Portrait
    )]
    public class NaitOnlyFeederCalfEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity {
        /// <summary>
        /// Supplies the title, the labels, the display texts and the actions. The code reads it
        /// directly and also cast to NaitOnlySummaryViewModel.
        /// </summary>
        public NaitOnlyFeederCalfSummaryViewModel ViewModel { get; set; }
        /// <summary>
        /// Declared new, so it hides any inherited DeleteButton. Every reference in this class,
        /// including the interaction overrides below, uses this field.
        /// </summary>
        public new Button DeleteButton { get; private set; }
        protected override string ScreenTitle => ViewModel.Title;
        protected override bool ShowAnimalHeader => false;

        public NaitOnlyFeederCalfEventSummaryActivity() : base(Resource.Layout.activity_nait_event_summary) { }

        protected override void Initialise() {
            // The summary ends the flow, so Next is hidden and Done, which saves the event, takes
            // its place.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += DoneButton_Click;
            DeleteButton = FindViewById<Button>(Resource.Id.delete_btn);
            // Interaction stays disabled while the confirmation is open; the dialog's callback
            // re-enables it.
            DeleteButton.Click += (sender, args) => {
                if (!InteractionEnabled) {
                    return;
                }
                DisableInteraction();
                DeleteConfirmation.Show();
            };
            DeleteButton.Text = ViewModel.DeleteLabel;

            // A normal event gets a tap handler on each section, and each handler opens the
            // matching step in edit mode through StartEdit. A recovered batch gets no section
            // handlers at all.
            if (!ViewModel.IsRecoveredBatch) {
                FindViewById(Resource.Id.section_dateOfBirth).Click += (sender, args) => StartEdit(typeof(NaitOnlyBirthDateActivity), ViewModel.DateLabel);
                FindViewById(Resource.Id.section_animal).Click += (sender, args) => StartEdit(typeof(NaitOnlyFeederCalfAnimalsActivity), ViewModel.AnimalLabel);
                FindViewById(Resource.Id.section_productionType).Click += (sender, args) => StartEdit(typeof(NaitOnlyProductionTypeActivity), ViewModel.ProductionTypeLabel);
                FindViewById(Resource.Id.section_saleOfCare).Click += (sender, args) => StartEdit(typeof(NaitOnlyFeederCalfSaleDateActivity), ViewModel.SaleDateLabel);
                FindViewById(Resource.Id.section_currentLocation).Click += (sender, args) => StartEdit(typeof(NaitOnlyFeederCalfCurrentLocationActivity), ViewModel.NaitOnlyLocationLabel);
                FindViewById(Resource.Id.section_newLocation).Click += (sender, args) => StartEdit(typeof(NaitOnlyFeederCalfDestinationLocationActivity), ViewModel.NaitOnlyDestinationLocationLabel);
            }
            else {
                // For a recovered batch the animal, sale and production type rows are hidden with
                // their dividers. Date and both locations stay visible but cannot be tapped.
                FindViewById(Resource.Id.divider_speciesDisplay).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.layout_animal).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.divider_sales).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.layout_saleOfCare).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.divider_productionType).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.layout_productionType).Visibility = ViewStates.Gone;
            }

            // An event being edited from the holding pen cannot be deleted from here.
            if (IsEditingHoldingPenEvent) {
                DeleteButton.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnResume() {
            base.OnResume();
            // Runs on every resume, not only the first, so a value saved on an edit screen shows
            // when that screen finishes back here.
            SetInputState();

            if (IsEditingUnsent || IsEditingHoldingPenEvent) {
                // The dirty check runs on a pool thread, and only the label update is marshalled
                // back to the UI thread. Until it finishes, Back keeps its previous text.
                ThreadPool.QueueUserWorkItem(
                    (w) => {
                        ((NaitOnlySummaryViewModel)ViewModel).CheckIfUnsentEventIsDirty();
                        SafeRunOnUiThread(() => {
                            // A dirty event shows Discard, because leaving now drops the changes;
                            // a clean one shows Back.
                            Back.Text = ((NaitOnlySummaryViewModel)ViewModel).IsEventDirty ? "Discard" : "Back";
                        } );
                    });
            }
        }

        private void DoneButton_Click(object sender, EventArgs e) {
            if (!InteractionEnabled) {
                return;
            }
            DisableInteraction();

            // Holding-pen edits are saved and left before any missing-value check runs, so those
            // checks never block them.
            if (IsEditingHoldingPenEvent) {
                (ViewModel as NaitOnlySummaryViewModel).UpdateHoldingPenEvent();
                ExitEventFlowFromSummary();
                return;
            }

            // Checks run in the order sale date, current location, destination. Only the first
            // missing one shows its dialog, and the dialog's positive action opens that step to
            // fill it in.
            if (ViewModel.IsSaleDateMissing) {
                SafeRunOnUiThread(() => MissingSaleDateRecoveredBatch.Show());
                return;
            }
            if (((NaitOnlySummaryViewModel)ViewModel).IsFromNaitLocationMissing()) {
                SafeRunOnUiThread(() => MissingNaitLocationRecoveredBatch.Show());
                return;
            }
            if (((NaitOnlySummaryViewModel)ViewModel).IsDestinationNaitLocationMissing()) {
                SafeRunOnUiThread(() => MissingDestinationRecoveredBatch.Show());
                return;
            }

            // An unsent event is updated in place; otherwise the event is completed as new. Both
            // paths then return to the start screen.
            if (IsEditingUnsent) {
                ((NaitOnlySummaryViewModel)ViewModel).UpdateUnsentEvent();
            }
            else {
                ((NaitOnlySummaryViewModel)ViewModel).CompleteEvent();
            }
            BackToStartScreen();
        }

        private void BackToStartScreen() {
            // ClearTop returns to an existing NaitOnlyFeederCalfActivity and closes every flow
            // screen stacked above it, so Back does not reopen the summary.
            Intent intent = new Intent(this, typeof(NaitOnlyFeederCalfActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        protected override void BackButton_Click(object sender, EventArgs e) {
            // Unlike the other handlers, this does not check InteractionEnabled first.
            DisableInteraction();

            // Unsent edit: a dirty event asks before cancelling, and a clean one cancels the edit
            // and goes back at once.
            if(IsEditingUnsent) {
                if (((NaitOnlySummaryViewModel)ViewModel).IsEventDirty) {
                    SafeRunOnUiThread(() => CancelEditConfirmation.Show());
                }
                else {
                    ((NaitOnlySummaryViewModel)ViewModel).CancelUnsentEdit();
                    base.BackButton_Click(sender, e);
                }
            } else if(IsEditingHoldingPenEvent && (ViewModel as NaitOnlySummaryViewModel).IsEventDirty) {
                // A dirty holding-pen edit must be confirmed. Confirming restores the stored event
                // before leaving; the final callback re-enables interaction.
                Build(ViewModel.CancelEditConfirmationDialog, this, (s, evt) => {
                    (ViewModel as NaitOnlySummaryViewModel).RestoreHoldingPenEvent();
                    ExitEventFlowFromSummary();
                }, null, () => EnableInteraction()).Show();
            } 
            else {
                ExitEventFlowFromSummary();
            }
        }

        /// <summary>
        /// Records the section label for analytics, then opens the step with IsEdit set. Edit
        /// screens read that flag; for example, the sale date screen labels its button Done and
        /// finishes back here instead of moving forward.
        /// </summary>
        private void StartEdit(Type editActivityType, string analyticsLabel) {
            if (!InteractionEnabled) {
                return;
            }
            DisableInteraction();

            ((NaitOnlySummaryViewModel)ViewModel).TrackSummaryEdit(analyticsLabel);
            Intent intent = new Intent(this, editActivityType);
            intent.PutExtra("IsEdit", true);
            // Only the birth date screen gets the extra feeder-summary flag.
            if (editActivityType == typeof(NaitOnlyBirthDateActivity)) {
                intent.PutExtra("IsEditFromFeederSummary", true);
            }
            StartActivity(intent);
        }
        protected override void SetInputState() {
            // Each row shows its label and display text. The text is grey while it equals the
            // placeholder and black once a value is recorded.
            FindViewById<TextView>(Resource.Id.date_label).Text = ViewModel.DateLabel;
            FindViewById<TextView>(Resource.Id.date_text).Text = ViewModel.DateDisplay;
            if (ViewModel.DateDisplay == ViewModel.TapToRecordText) {
                FindViewById<TextView>(Resource.Id.date_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey));
            }
            else {
                FindViewById<TextView>(Resource.Id.date_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
            }

            FindViewById<TextView>(Resource.Id.animal_label).Text = ((NaitOnlySummaryViewModel)ViewModel).AnimalLabel;
            FindViewById<TextView>(Resource.Id.animal_text).Text = ((NaitOnlySummaryViewModel)ViewModel).AnimalDisplay;
            if (ViewModel.AnimalDisplay == ViewModel.TapToRecordText) {
                FindViewById<TextView>(Resource.Id.animal_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey));
            }
            else {
                FindViewById<TextView>(Resource.Id.animal_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
            }

            FindViewById<TextView>(Resource.Id.production_type_label).Text = ((NaitOnlySummaryViewModel)ViewModel).ProductionTypeLabel;
            FindViewById<TextView>(Resource.Id.production_type_text).Text = ((NaitOnlySummaryViewModel)ViewModel).ProductionTypeDisplay;
            if (ViewModel.ProductionTypeDisplay == ViewModel.TapToRecordText) {
                FindViewById<TextView>(Resource.Id.production_type_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey));
            }
            else {
                FindViewById<TextView>(Resource.Id.production_type_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
            }

            FindViewById<TextView>(Resource.Id.sale_of_care_label).Text = ViewModel.SaleDateLabel;
            FindViewById<TextView>(Resource.Id.sale_of_care_text).Text = ViewModel.SaleDateDisplay;
            // Sale date and both locations also treat FinishToRecordText as a placeholder. For
            // example, a sale date display equal to FinishToRecordText is shown grey, not black.
            if (ViewModel.SaleDateDisplay == ViewModel.TapToRecordText || 
                ViewModel.SaleDateDisplay == ViewModel.FinishToRecordText) {
                FindViewById<TextView>(Resource.Id.sale_of_care_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey));
            }
            else {
                FindViewById<TextView>(Resource.Id.sale_of_care_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
            }

            FindViewById<TextView>(Resource.Id.current_location_label).Text = ((NaitOnlySummaryViewModel)ViewModel).NaitOnlyLocationLabel;
            FindViewById<TextView>(Resource.Id.current_location_text).Text = ((NaitOnlySummaryViewModel)ViewModel).NaitOnlyLocationDisplay;
            if (((NaitOnlySummaryViewModel)ViewModel).NaitOnlyLocationDisplay == ((NaitOnlySummaryViewModel)ViewModel).TapToRecordText || 
                ViewModel.NaitOnlyLocationDisplay == ViewModel.FinishToRecordText) {
                FindViewById<TextView>(Resource.Id.current_location_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey));
            } else {
                FindViewById<TextView>(Resource.Id.current_location_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
            }
            
            FindViewById<TextView>(Resource.Id.new_location_label).Text = ViewModel.NaitOnlyDestinationLocationLabel;
            FindViewById<TextView>(Resource.Id.new_location_text).Text = ViewModel.NaitOnlyDestinationLocationDisplay;
            if (ViewModel.NaitOnlyDestinationLocationDisplay == ((NaitOnlySummaryViewModel)ViewModel).TapToRecordText ||
                ViewModel.NaitOnlyDestinationLocationDisplay == ViewModel.FinishToRecordText) {
                FindViewById<TextView>(Resource.Id.new_location_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey));
            }
            else {
                FindViewById<TextView>(Resource.Id.new_location_text).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
            }
            FindViewById<TextView>(Resource.Id.nait_message).Text = ((NaitOnlySummaryViewModel)ViewModel).NaitMessage;

            // The PICA section is shown with its message only when the view model asks for it;
            // otherwise it is collapsed.
            if(ViewModel.ShouldShowPICAMessage) {
                FindViewById(Resource.Id.section_pica).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.picaMessage).Text = ViewModel.PICAMessage;
            } else {
                FindViewById(Resource.Id.section_pica).Visibility = ViewStates.Gone;
            }
        }
        protected override void EnableInteractionInternal() {
            // Keeps the delete button's enabled state in step with the rest of the screen's
            // interaction.
            base.EnableInteractionInternal();
            DeleteButton.Enabled = true;
        }
        protected override void DisableInteraction() {
            base.DisableInteraction();
            DeleteButton.Enabled = false;
        }

        /// <summary>
        /// Expression-bodied, so Build runs again on every read. Each Show call builds from the
        /// view model's current dialog content, and the last argument is a callback that re-enables
        /// interaction.
        /// </summary>
        public global::Android.App.AlertDialog CancelEditConfirmation => Build(
          ((NaitOnlySummaryViewModel)ViewModel).CancelEditConfirmationDialog,
          this,
          (a, b) => {
              ((NaitOnlySummaryViewModel)ViewModel).CancelUnsentEdit();
              // Finish closes only this activity, unlike the clean cancel path, which goes through
              // the base Back handler.
              Finish();
          },
          null,
          () => EnableInteraction());

        public global::Android.App.AlertDialog DeleteConfirmation => Build(
            ((NaitOnlySummaryViewModel)ViewModel).DeleteConfirmationDialog,
            this,
            (a, b) => {
                // An unsent event is deleted from the unsent store, and any other event through
                // DeleteEvent. Both then clear back to the start screen.
                if (IsEditingUnsent) {
                    ((NaitOnlySummaryViewModel)ViewModel).DeleteUnsentEvent();
                }
                else {
                    ((NaitOnlySummaryViewModel)ViewModel).DeleteEvent();
                }
                BackToStartScreen();
            },
            null,
            () => EnableInteraction());

        /// <summary>
        /// Carries no positive action, only the re-enable callback.
        /// </summary>
        public global::Android.App.AlertDialog MissingNaitLocation => Build(
            ((NaitOnlySummaryViewModel)ViewModel).MissingNaitLocationDialog,
            this,
            null,
            null,
            () => EnableInteraction());
        public global::Android.App.AlertDialog MissingDestinationNaitLocation => Build(
            ((NaitOnlySummaryViewModel)ViewModel).MissingDestinationNaitLocationDialog,
            this,
            null,
            null,
            () => EnableInteraction());

        public global::Android.App.AlertDialog MissingNaitLocationRecoveredBatch => Build(
            ((NaitOnlySummaryViewModel)ViewModel).MissingNaitLocationRecoveredBatchDialog,
            this,
            (a, b) => {
                // Interaction is re-enabled first because StartEdit returns without doing anything
                // while InteractionEnabled is false. StartEdit then disables it again before
                // opening the location step.
                EnableInteraction();
                StartEdit(typeof(NaitOnlyFeederCalfCurrentLocationActivity), ((NaitOnlySummaryViewModel)ViewModel).NaitOnlyLocationLabel);
            },
            null,
            () => EnableInteraction());
        public global::Android.App.AlertDialog MissingDestinationRecoveredBatch => Build(
            ((NaitOnlySummaryViewModel)ViewModel).MissingNaitDestinationRecoveredBatchDialog,
            this,
            (a, b) => {
                EnableInteraction();
                StartEdit(typeof(NaitOnlyFeederCalfDestinationLocationActivity), ViewModel.NaitOnlyDestinationLocationLabel);
            },
            null,
            () => EnableInteraction());
        public global::Android.App.AlertDialog MissingSaleDateRecoveredBatch => Build(
            ViewModel.MissingSaleDateDialog,
            this,
            (a, b) => {
                EnableInteraction();
                // Opens the sale date step to fill in the missing date, using the same re-enable
                // order as the location dialogs.
                StartEdit(typeof(NaitOnlyFeederCalfSaleDateActivity), ViewModel.SaleDateLabel);
            },
            null,
            () => EnableInteraction());
    }
}
