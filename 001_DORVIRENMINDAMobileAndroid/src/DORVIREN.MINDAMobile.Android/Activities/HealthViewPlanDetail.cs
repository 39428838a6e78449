/*
 * Shows one health plan. The plan's guid arrives as the "EventID" extra, summary texts are filled
 * from the view model, and a list of planned doses sits above a footer. Each time the screen
 * resumes, planned doses are reloaded and the adapter refreshed; the adapter reads
 * ViewModel.PlannedDoses through a delegate, and the give-another-dose button's visibility follows
 * CanAddDoses. A row's give-dose command opens dose date entry with the dose's id. Next,
 * relabelled Complete, asks for confirmation before completing the plan and clearing back to home.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Plan detail", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HealthViewPlanDetailActivity : WorkflowStepBaseActivity
    {
        private ExpandedDueTreatmentsListAdapter _dueTreatmentsAdapter;
        public HealthPlanDetailsViewModel ViewModel { get; set; }
        public Button GiveAnotherDoseButton { get; private set; }
        protected override string ScreenTitle => ViewModel.Title;

        public HealthViewPlanDetailActivity() : base(Resource.Layout.HealthPlanDetail)
        {

        }

        protected override void Initialise()
        {
            // Guid.Parse throws if the extra is missing or is not a guid.
            var eventId = Guid.Parse(Intent.GetStringExtra("EventID"));

            ViewModel.Initialise(eventId);

            Next.Text = "Complete";

            Next.Click += NextButton_Click;

            FindViewById<TextView>(Resource.Id._health_plan_detail_animal_summary_text_view).Text = ViewModel.AnimalDisplay;
            FindViewById<TextView>(Resource.Id._health_plan_detail_condition_text_view).Text = ViewModel.DiagnosisDisplay;
            FindViewById<TextView>(Resource.Id._health_plan_detail_treatment_text_view).Text = ViewModel.TreatmentDisplay;
            FindViewById<TextView>(Resource.Id._health_plan_detail_dosage_text_view).Text = ViewModel.DosageDisplay;
            FindViewById<TextView>(Resource.Id._health_plan_detail_quarters_text_view).Text = ViewModel.QuartersDisplay;
            FindViewById<TextView>(Resource.Id._health_plan_detail_rtv_text_view).Text = ViewModel.RTVDisplay;

            var dueTreatmentsList = FindViewById<ListView>(Resource.Id._health_plan_detail_doses_list_view);

            var view = LayoutInflater.Inflate(Resource.Layout.HealthPlanFooter, null);

            // The footer is added before the adapter is assigned, which older Android versions
            // require for ListView footers.
            dueTreatmentsList.AddFooterView(view);

            GiveAnotherDoseButton = FindViewById<Button>(Resource.Id._give_another_dose_button);
            GiveAnotherDoseButton.Click += GiveAnotherDose_Click;

            // The delegate lets SetData see the current PlannedDoses after LoadPlannedDoses
            // replaces or changes them.
            dueTreatmentsList.Adapter = _dueTreatmentsAdapter = new ExpandedDueTreatmentsListAdapter(this, () => ViewModel.PlannedDoses);

            _dueTreatmentsAdapter.CommandInvoked += (sender, e) =>
            {
                // Only the give-dose command is handled. The guard and DisableInteraction stop
                // repeated taps from opening the dose screen more than once.
                if (e.Command == _dueTreatmentsAdapter.GiveDoseCommand)
                {
                    if (!InteractionEnabled)
                    {
                        return;
                    }

                    DisableInteraction();

                    var intent = new Intent(this, typeof(EnterDoseDateActivity));
                    // The dose id is passed in string form under the "DoseID" key.
                    intent.PutExtra("DoseID", e.Item.PlannedDoseID.ToString());
                    StartActivity(intent);
                }
            };
        }

        protected override void OnResume()
        {
            base.OnResume();

            // This runs on every resume, including the return from EnterDoseDateActivity, so doses
            // recorded there show up in the list.
            ViewModel.LoadPlannedDoses();

            SafeRunOnUiThread(() =>
            {
                _dueTreatmentsAdapter.SetData();
            });

            GiveAnotherDoseButton.Visibility = ViewModel.CanAddDoses ? ViewStates.Visible : ViewStates.Gone;
        }

        private void GiveAnotherDose_Click(object sender, EventArgs e)
        {
            // The order matters: the dose is added first, then the doses are reloaded so the new
            // one is included, and only then is the adapter refreshed and the button visibility
            // recomputed, because adding may make CanAddDoses false.
            ViewModel.AddAnotherDose();

            ViewModel.LoadPlannedDoses();

            SafeRunOnUiThread(() =>
            {
                _dueTreatmentsAdapter.SetData();
            });

            GiveAnotherDoseButton.Visibility = ViewModel.CanAddDoses ? ViewStates.Visible : ViewStates.Gone;
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // Interaction is disabled while the dialog is open. Confirming completes the plan and
            // leaves the screen; the other callback given re-enables interaction.
            DisableInteraction();

            DialogContentHelper.Build(ViewModel.CompleteConfirmationDialog, this, (a, b) =>
            {
                ViewModel.CompleteHealthPlan();

                ClearToHome(1);
            }, null, () =>
            {
                EnableInteraction();
            }, null).Show();
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            // Both overrides keep GiveAnotherDoseButton in step with the base enable and disable
            // of interaction.
            GiveAnotherDoseButton.Enabled = true;
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();

            GiveAnotherDoseButton.Enabled = false;
        }
    }
}
