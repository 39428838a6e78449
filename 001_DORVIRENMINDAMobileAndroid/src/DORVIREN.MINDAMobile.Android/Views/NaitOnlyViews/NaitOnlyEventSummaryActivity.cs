/*
 * Summary step that ends the NAIT-only workflow: it shows each recorded value with its label, lets
 * the user reopen an earlier step in edit mode by tapping a row, and finishes, deletes or discards
 * the event. Done either saves a holding-pen event, stops on a missing NAIT location for a
 * recovered batch, or updates or completes the event and returns to the register start screen.
 * Back and Delete go through confirmation dialogs built from view-model dialog content. The Delete
 * button is enabled and disabled together with the base interaction state, and most handlers check
 * InteractionEnabled and disable input before acting.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using ThreadHelper = DORVIREN.MINDAMobile.Core.Utilities.ThreadHelper;

namespace DORVIREN.MINDAMobile.Android;

[Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
public class NaitOnlyEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
{
    protected override bool ShowAnimalHeader => false;

    public NaitOnlySummaryViewModel ViewModel { get; set; }

    protected override string ScreenTitle
    {
        get
        {
            return ViewModel.Title;
        }
    }

    public Button DeleteButton { get; private set; }

    public NaitOnlyEventSummaryActivity() : base(Resource.Layout.NaitOnlyEventSummaryScreen)
    {
    }

    protected override void Initialise()
    {
        // Done takes the place of Next on this final step.
        Next.Visibility = ViewStates.Gone;
        Done.Visibility = ViewStates.Visible;
        Done.Click += DoneButton_Click;
        DeleteButton = FindViewById<Button>(Resource.Id.delete_button);
        DeleteButton.Click += (sender, args) =>
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();

            DeleteConfirmation.Show();
        };
        DeleteButton.Text = ViewModel.DeleteLabel;

        // For a recovered batch no row opens an edit screen, and the animal and production-type
        // rows plus two separators are hidden.
        if (!ViewModel.IsRecoveredBatch)
        {
            FindViewById(Resource.Id.layoutDateSelection).Click += (sender, args) =>
            {
                StartEdit(typeof(NaitOnlyBirthDateActivity), ViewModel.DateLabel);
            };
            FindViewById(Resource.Id.layoutProductionSelection).Click += (sender, args) =>
            {
                StartEdit(typeof(NaitOnlyProductionTypeActivity), ViewModel.ProductionTypeLabel);
            };
            FindViewById(Resource.Id.layoutRegisteredAnimalSelection).Click += (sender, args) =>
            {
                StartEdit(typeof(NaitOnlyRegisterAnimalsActivity), ViewModel.AnimalLabel);
            };
            FindViewById(Resource.Id.layoutNaitOnlyLocationSelection).Click += (sender, args) =>
            {
                StartEdit(typeof(NaitOnlyCurrentLocationActivity), ViewModel.NaitOnlyLocationLabel);
            };
        }
        else
        {
            FindViewById(Resource.Id.changedateSeparator).Visibility = ViewStates.Gone;
            FindViewById(Resource.Id.layoutAnimalSummary).Visibility = ViewStates.Gone;
            FindViewById(Resource.Id.layoutProductionTypeSummary).Visibility = ViewStates.Gone;
            FindViewById(Resource.Id.changeproductionSeparator).Visibility = ViewStates.Gone;
        }

        // A holding-pen event cannot be deleted from this screen.
        if (IsEditingHoldingPenEvent)
            DeleteButton.Visibility = ViewStates.Gone;
    }

    protected override void OnResume()
    {
        base.OnResume();

        // Runs on every resume, so values changed in an edit screen show up on return.
        SetInputState();

        if (IsEditingUnsent || IsEditingHoldingPenEvent)
            // Check IsEventDirty value on separate thread - prevents potential ANR issue
            ThreadPool.QueueUserWorkItem(_ =>
            {
                ViewModel.CheckIfUnsentEventIsDirty();
                SafeRunOnUiThread(() =>
                {
                    // The label is Discard when the event has changes and Back otherwise; it is
                    // set on the UI thread because the check ran on a pool thread.
                    Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back";
                });
            });
    }

    private void DoneButton_Click(object sender, EventArgs e)
    {
        if (!InteractionEnabled)
        {
            return;
        }
        DisableInteraction();

        // Holding-pen events are saved in place and leave the flow without going through
        // completion.
        if (IsEditingHoldingPenEvent)
        {
            ViewModel.UpdateHoldingPenEvent();
            ExitEventFlowFromSummary();
            return;
        }

        // A recovered batch with no NAIT location shows a dialog whose confirm opens the location
        // step instead of completing.
        if (ViewModel.IsFromNaitLocationMissing())
            SafeRunOnUiThread(() =>
            {
                MissingNaitLocationRecoveredBatch.Show();
            });
        else
        {
            // Editing an unsent event updates it; otherwise the new event is completed.
            if (IsEditingUnsent)
                ViewModel.UpdateUnsentEvent();
            else
                ViewModel.CompleteEvent();

            BackToStartScreen();
        }
    }

    private void BackToStartScreen()
    {
        var intent = new Intent(this, typeof(NaitOnlyRegisterActivity));
        // With ClearTop, if a NaitOnlyRegisterActivity is already in the task, every activity
        // above it is closed.
        intent.AddFlags(ActivityFlags.ClearTop);
        StartActivity(intent);
    }

    protected override void BackButton_Click(object sender, EventArgs e)
    {
        DisableInteraction();

        // Four outcomes: a dirty unsent edit asks before discarding; a clean unsent edit cancels
        // the edit and uses the base Back; a dirty holding-pen edit asks and restores the saved
        // copy on confirm; anything else leaves the flow directly.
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
                base.BackButton_Click(sender, e);
            }
        }
        else if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
        {
            DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (evt, args) =>
            {
                ViewModel.RestoreHoldingPenEvent();
                ExitEventFlowFromSummary();
            }, null, EnableInteraction).Show();
        }
        else
            ExitEventFlowFromSummary();
    }

    /// <summary>
    /// Records the tap with the row label for tracking, then opens the step with an IsEdit extra
    /// set to true; the step screens in this document finish back here in edit mode rather than
    /// moving on.
    /// </summary>
    private void StartEdit(Type editActivityType, string analyticsLabel)
    {
        if (!InteractionEnabled)
        {
            return;
        }
        DisableInteraction();

        ViewModel.TrackSummaryEdit(analyticsLabel);

        var intent = new Intent(this, editActivityType);
        intent.PutExtra("IsEdit", true);
        StartActivity(intent);
    }

    protected override void SetInputState()
    {
        FindViewById<TextView>(Resource.Id.lblEventDate).Text = ViewModel.DateLabel;
        FindViewById<TextView>(Resource.Id.txtEventDate).Text = ViewModel.DateDisplay;
        // A value equal to the tap-to-record prompt is drawn in header blue, a recorded value in
        // black.
        if (ViewModel.DateDisplay == ViewModel.TapToRecordText)
            FindViewById<TextView>(Resource.Id.txtEventDate).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.header_blue));
        else
            FindViewById<TextView>(Resource.Id.txtEventDate).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));

        FindViewById<TextView>(Resource.Id.lblProductionType).Text = ViewModel.ProductionTypeLabel;
        FindViewById<TextView>(Resource.Id.txtProductionType).Text = ViewModel.ProductionTypeDisplay;
        if (ViewModel.ProductionTypeDisplay == ViewModel.TapToRecordText)
            FindViewById<TextView>(Resource.Id.txtProductionType).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.header_blue));
        else
            FindViewById<TextView>(Resource.Id.txtProductionType).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));

        FindViewById<TextView>(Resource.Id.lblAnimalSummary).Text = ViewModel.AnimalLabel;
        FindViewById<TextView>(Resource.Id.txtAnimalSummary).Text = ViewModel.AnimalDisplay;
        if (ViewModel.AnimalDisplay == ViewModel.TapToRecordText)
            FindViewById<TextView>(Resource.Id.txtAnimalSummary).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.header_blue));
        else
            FindViewById<TextView>(Resource.Id.txtAnimalSummary).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));

        FindViewById<TextView>(Resource.Id.lblNaitOnlyLocation).Text = ViewModel.NaitOnlyLocationLabel;
        FindViewById<TextView>(Resource.Id.txtNaitOnlyLocation).Text = ViewModel.NaitOnlyLocationDisplay;
        // The location row compares against FinishToRecordText instead of TapToRecordText.
        if (ViewModel.NaitOnlyLocationDisplay == ViewModel.FinishToRecordText)
            FindViewById<TextView>(Resource.Id.txtNaitOnlyLocation).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.header_blue));
        else
            FindViewById<TextView>(Resource.Id.txtNaitOnlyLocation).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black));
        FindViewById<TextView>(Resource.Id.lblNaitMessage).Text = ViewModel.NaitMessage;
    }

    /// <summary>
    /// Keeps the Delete button's enabled state in step with the base interaction state.
    /// </summary>
    protected override void EnableInteractionInternal()
    {
        base.EnableInteractionInternal();
        DeleteButton.Enabled = true;
    }

    protected override void DisableInteraction()
    {
        base.DisableInteraction();
        DeleteButton.Enabled = false;
    }

    /// <summary>
    /// Each of these dialog properties is expression-bodied, so every read builds a new
    /// AlertDialog.
    /// </summary>
    public AlertDialog CancelEditConfirmation => DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (a, b) =>
    {
        ViewModel.CancelUnsentEdit();
        Finish();
    }, null, EnableInteraction);

    /// <summary>
    /// Confirming deletes the unsent or the new event, whichever applies, and returns to the start
    /// screen.
    /// </summary>
    public AlertDialog DeleteConfirmation => DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this, (a, b) =>
    {
        if (IsEditingUnsent)
            ViewModel.DeleteUnsentEvent();
        else
            ViewModel.DeleteEvent();

        BackToStartScreen();
    }, null, EnableInteraction);

    public AlertDialog MissingNaitLocation => DialogContentHelper.Build(ViewModel.MissingNaitLocationDialog, this, null, null, EnableInteraction);

    public AlertDialog MissingNaitLocationRecoveredBatch => DialogContentHelper.Build(ViewModel.MissingNaitLocationRecoveredBatchDialog, this,
        (a, b) =>
        {
            // Interaction is re-enabled first because StartEdit returns without doing anything
            // while interaction is disabled.
            EnableInteraction();
            StartEdit(typeof(NaitOnlyCurrentLocationActivity), ViewModel.NaitOnlyLocationLabel);
        }, null, EnableInteraction);
}
