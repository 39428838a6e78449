/*
 * Shows the summary screen of a NAIT-only removal event, which is either a died event or a
 * movement, and lets the user edit its parts, finish it, discard changes or delete it. Each
 * tappable row opens its edit activity through StartEdit, which sets the "IsEdit" extra. OnResume
 * redraws every value through SetInputState so edits made on those screens show up. When an unsent
 * or holding-pen event is being edited, OnResume also checks in the background whether it has
 * changed and relabels Back. Each handler checks InteractionEnabled and then calls
 * DisableInteraction, so only one action runs at a time. Dialogs and the dismiss listener hand
 * EnableInteraction back so input can resume.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Collections.Generic;
using System;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
  [Activity(Label = "Summary", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard)]
  public class NaitOnlyRemovalEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
  {
    public NaitOnlyRemovalSummaryViewModel ViewModel { get; set; }
    public NaitOnlyRemovalDiedTypeViewModel DiedViewModel { get; set; }

    protected override bool ShowAnimalHeader { get { return false; } }
    protected override string ScreenTitle { get { return ViewModel.Title; } }
    public Button DeleteButton { get; private set; }
    /// <summary>
    /// Holds the open died-type dialog so CloseDialog can dismiss it before another one is shown.
    /// </summary>
    protected AlertDialog CurrentDialog;

    public NaitOnlyRemovalEventSummaryActivity() : base(2131427554)
    {
    }

    protected override void Initialise()
    {
      // The died-type dialog reads DiedViewModel.OptionsList, so DiedViewModel has to be
      // initialised before the dialog can be opened.
      DiedViewModel.Initialise();

      // Summary is the last step, so Done takes the place of Next.
      Next.Visibility = ViewStates.Gone;
      Done.Visibility = ViewStates.Visible;
      Done.Click += DoneButton_Click;

      DeleteButton = FindViewById<Button>(Resource.Id.delete);
      // DeleteConfirmation builds a new dialog on every read, and it is given EnableInteraction as
      // the callback that brings input back.
      DeleteButton.Click += delegate { if (!InteractionEnabled) { return; } DisableInteraction(); DeleteConfirmation.Show(); };
      DeleteButton.Text = ViewModel.DeleteLabel;

      // For a recovered batch, the date, animal and current-location rows are hidden and cannot be
      // edited.
      if (!ViewModel.IsRecoveredBatch)
      {
        FindViewById(Resource.Id.date_row).Click += delegate { StartEdit(typeof(NaitOnlyRemovalDateActivity), ViewModel.DateLabel); };
        FindViewById(Resource.Id.animal_row).Click += delegate { StartEdit(typeof(NaitOnlyRemovalAnimalsActivity), ViewModel.AnimalLabel); };
        FindViewById(Resource.Id.current_row).Click += delegate { StartEdit(typeof(NaitOnlyRemovalCurrentLocationActivity), ViewModel.NaitOnlyLocationLabel); };
      }
      else
      {
        FindViewById(Resource.Id.date_row).Visibility = ViewStates.Gone;
        FindViewById(Resource.Id.animal_row).Visibility = ViewStates.Gone;
        FindViewById(Resource.Id.current_row).Visibility = ViewStates.Gone;
      }

      var movementToSection = FindViewById<LinearLayout>(Resource.Id.moved_to_section);
      var diedSection = FindViewById<LinearLayout>(Resource.Id.died_section);
      var picaImageButton = FindViewById<ImageView>(Resource.Id.pica_image_button);
      // Only one of the two sections is visible: the disposal section for a died event, or the
      // destination section for a movement.
      if (ViewModel.IsDiedEvent)
      {
        if (!ViewModel.IsRecoveredBatch)
        {
          diedSection.Click += delegate { StartEdit(typeof(NaitOnlyRemovalDiedDisposalMethodActivity), ViewModel.DisposalLabel); };
        }
        else
        {
          FindViewById(Resource.Id.died_row).Visibility = ViewStates.Gone;
        }

        diedSection.Visibility = ViewStates.Visible;
        movementToSection.Visibility = ViewStates.Gone;
      }
      else
      {
        if (!ViewModel.IsRecoveredBatch)
        {
          movementToSection.Click += delegate { StartEdit(typeof(NaitOnlyRemovalDestinationLocationActivity), ViewModel.NaitOnlyDestinationLocationLabel); };
        }
        else
        {
          FindViewById(Resource.Id.moved_to_row).Visibility = ViewStates.Gone;
        }

        movementToSection.Visibility = ViewStates.Visible;
        diedSection.Visibility = ViewStates.Gone;
      }

      if (IsEditingHoldingPenEvent)
      {
        DeleteButton.Visibility = ViewStates.Gone;
      }

      // The PICA image button appears exactly when the died-type row is tappable.
      if (ViewModel.CanEditDiedType)
      {
        FindViewById(Resource.Id.died_type).Click += delegate { PresentDiedTypeDialog(); };
        picaImageButton.Visibility = ViewStates.Visible;
      }
      else
      {
        picaImageButton.Visibility = ViewStates.Gone;
      }
    }

    protected override void OnResume()
    {
      base.OnResume();
      // Called on every resume so values changed on edit screens appear when the user comes back.
      SetInputState();

      if (IsEditingUnsent || IsEditingHoldingPenEvent)
      {
        // The dirty check runs on a thread-pool worker, and only the Back text change is sent back
        // to the UI thread.
        void QueryUnsentData(object w)
        {
          ViewModel.CheckIfUnsentEventIsDirty();
          SafeRunOnUiThread(() => { Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back"; });
        }

        System.Threading.ThreadPool.QueueUserWorkItem(QueryUnsentData);
      }
    }

    void DoneButton_Click(object sender, EventArgs e)
    {
      if (!InteractionEnabled)
      {
        return;
      }
      DisableInteraction();

      // A holding-pen edit is saved and closed here, before the missing-location checks run.
      if (IsEditingHoldingPenEvent)
      {
        ViewModel.UpdateHoldingPenEvent();
        ExitEventFlowFromSummary();
        return;
      }

      // When either location is missing the event is not saved, and input stays disabled until the
      // dialog gives it back.
      if (ViewModel.IsFromNaitLocationMissing())
      {
        SafeRunOnUiThread(() => MissingNaitLocationRecoveredBatch.Show());
        return;
      }

      if (ViewModel.IsDestinationNaitLocationMissing())
      {
        SafeRunOnUiThread(() => MissingDestinationRecoveredBatch.Show());
        return;
      }

      // An unsent event that is being edited is updated in place; otherwise a new event is
      // completed.
      if (IsEditingUnsent)
      {
        ViewModel.UpdateUnsentEvent();
      }
      else
      {
        ViewModel.CompleteEvent();
      }

      BackToStartScreen();
    }

    void BackToStartScreen()
    {
      var intent = new Intent(this, typeof(NaitOnlyRemovalActivity));
      // ClearTop returns to the NaitOnlyRemovalActivity already on the stack and drops the
      // workflow screens above it.
      intent.AddFlags(ActivityFlags.ClearTop);
      StartActivity(intent);
    }

    protected override void BackButton_Click(object sender, EventArgs e)
    {
      if (!InteractionEnabled)
      {
        return;
      }
      DisableInteraction();

      // Unsent edit: if there are changes, the user confirms discarding them first; with no
      // changes, the edit is cancelled and the normal back behaviour runs.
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
        return;
      }

      if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
      {
        // The Func is built and called at once just to get the dialog; confirming restores the
        // holding-pen event and then leaves the flow.
        new Func<AlertDialog>(() => DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (s, evt) =>
      {
        ViewModel.RestoreHoldingPenEvent();
        ExitEventFlowFromSummary();
      }, null, EnableInteraction, null))().Show();
        return;
      }

      ExitEventFlowFromSummary();
    }

    /// <summary>
    /// Every summary row opens its edit screen through this method, so the same gate, the analytics
    /// label and the "IsEdit" extra apply to all of them.
    /// </summary>
    void StartEdit(Type editActivityType, string analyticsLabel)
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

    /// <summary>
    /// Each row shows a label and a value. A value equal to the placeholder TapToRecordText is
    /// drawn in the light colour, as is FinishToRecordText for the location rows; any other value
    /// is drawn dark.
    /// </summary>
    protected override void SetInputState()
    {
      //set type
      FindViewById<TextView>(Resource.Id.typeLabel).Text = ViewModel.TypeLabel;
      FindViewById<TextView>(Resource.Id.typeText).Text = ViewModel.TypeDisplay;
      if (ViewModel.TypeDisplay == ViewModel.TapToRecordText)
      {
        FindViewById<TextView>(Resource.Id.typeText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.lightText));
      }
      else
      {
        FindViewById<TextView>(Resource.Id.typeText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.darkText));
      }

      //set date
      FindViewById<TextView>(Resource.Id.dateLabel).Text = ViewModel.DateLabel;
      FindViewById<TextView>(Resource.Id.dateText).Text = ViewModel.DateDisplay;
      if (ViewModel.DateDisplay == ViewModel.TapToRecordText)
      {
        FindViewById<TextView>(Resource.Id.dateText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.lightText));
      }
      else
      {
        FindViewById<TextView>(Resource.Id.dateText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.darkText));
      }

      //set animal
      FindViewById<TextView>(Resource.Id.animalLabel).Text = ViewModel.AnimalLabel;
      FindViewById<TextView>(Resource.Id.animalText).Text = ViewModel.AnimalDisplay;
      if (ViewModel.AnimalDisplay == ViewModel.TapToRecordText)
      {
        FindViewById<TextView>(Resource.Id.animalText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.lightText));
      }
      else
      {
        FindViewById<TextView>(Resource.Id.animalText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.darkText));
      }

      //set nait location
      FindViewById<TextView>(Resource.Id.currentLabel).Text = ViewModel.NaitOnlyLocationLabel;
      FindViewById<TextView>(Resource.Id.currentText).Text = ViewModel.NaitOnlyLocationDisplay;
      if (ViewModel.NaitOnlyLocationDisplay == ViewModel.TapToRecordText || ViewModel.NaitOnlyLocationDisplay == ViewModel.FinishToRecordText)
      {
        FindViewById<TextView>(Resource.Id.currentText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.lightText));
      }
      else
      {
        FindViewById<TextView>(Resource.Id.currentText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.darkText));
      }

      // Fills only the died row or the moved-to row, matching which section Initialise made
      // visible.
      if (ViewModel.IsDiedEvent)
      {
        FindViewById<TextView>(Resource.Id.diedLabel).Text = ViewModel.DisposalLabel;
        FindViewById<TextView>(Resource.Id.diedText).Text = ViewModel.DisposalDisplay;
        if (ViewModel.DisposalDisplay == ViewModel.TapToRecordText)
        {
          FindViewById<TextView>(Resource.Id.diedText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.lightText));
        }
        else
        {
          FindViewById<TextView>(Resource.Id.diedText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.darkText));
        }
      }
      else
      {
        FindViewById<TextView>(Resource.Id.movedToLabel).Text = ViewModel.NaitOnlyDestinationLocationLabel;
        FindViewById<TextView>(Resource.Id.movedToText).Text = ViewModel.NaitOnlyDestinationLocationDisplay;
        if (ViewModel.NaitOnlyDestinationLocationDisplay == ViewModel.TapToRecordText || ViewModel.NaitOnlyDestinationLocationDisplay == ViewModel.FinishToRecordText)
        {
          FindViewById<TextView>(Resource.Id.movedToText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.lightText));
        }
        else
        {
          FindViewById<TextView>(Resource.Id.movedToText).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.darkText));
        }
      }

      FindViewById<TextView>(Resource.Id.nait_message).Text = ViewModel.NaitMessage;
      // The PICA notice section is shown only when the view model asks for it, and its text is set
      // only in that case.
      if (ViewModel.ShouldShowPICAMessage)
      {
        FindViewById(Resource.Id.pica_notice_section).Visibility = ViewStates.Visible;
        FindViewById<TextView>(Resource.Id.pica_notice_message).Text = ViewModel.PICAMessage;
      }
      else
      {
        FindViewById(Resource.Id.pica_notice_section).Visibility = ViewStates.Gone;
      }
    }

    /// <summary>
    /// These overrides make the gate cover DeleteButton as well as the buttons the base class
    /// handles.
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

    private void PresentDiedTypeDialog()
    {
      if (!InteractionEnabled)
      {
        return;
      }
      DisableInteraction();

      // Any dialog still open is closed and the keyboard is hidden before the died-type list
      // appears.
      SafeRunOnUiThread(() =>
      {
        CloseDialog();
        HideKeyboard();
        ShowDiedTypeDialog();
      });
    }

    private void ShowDiedTypeDialog()
    {
      // The stored died type is taken before the user picks, so the click handler can tell whether
      // the choice changed.
      var oldValue = ViewModel.NaitRemovalEvent.Data.DiedType.Value;
      var diedTypes = DiedViewModel.OptionsList;
      var options = new List<string>();
      // Options are added in the order of diedTypes, so the clicked index e.Which maps straight
      // back to diedTypes.
      for (int i = 0; i < diedTypes.Count; i++)
      {
        options.Add(diedTypes[i].Description.HumanReadableString());
      }

      var builder = new AlertDialog.Builder(this);
      builder.SetTitle(DiedViewModel.SlaughteredDialog.Message);
      builder.SetItems(options.ToArray(), (s, e) =>
      {
        DiedViewModel.SelectDiedType(diedTypes[e.Which]);
        // Only a changed type sends the user to pick a disposal method again, with Back hidden.
        // Picking the stored type again only records it and closes the dialog without moving on.
        if (diedTypes[e.Which].Value != oldValue)
        {
          ViewModel.TrackSummaryEdit(ViewModel.DisposalLabel + " from slaughtered dialog");
          var intent = new Intent(this, typeof(NaitOnlyRemovalDiedDisposalMethodActivity));
          intent.PutExtra("IsEdit", true);
          intent.PutExtra("BackDisabled", true);
          StartActivity(intent);
        }
      });
      // Choosing an item from a SetItems list also dismisses the dialog, so this listener gives
      // input back both after a pick and after a cancel.
      builder.SetOnDismissListener(new OnDismissListener(EnableInteraction));
      CurrentDialog = builder.Create();
      CurrentDialog.Show();
    }

    protected void CloseDialog()
    {
      if (CurrentDialog != null)
      {
        CurrentDialog.Dismiss();
        CurrentDialog = null;
      }
    }

    /// <summary>
    /// Confirming drops the unsent edit and finishes this screen.
    /// </summary>
    public AlertDialog CancelEditConfirmation => DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (a, b) => { ViewModel.CancelUnsentEdit(); Finish(); }, null, EnableInteraction, null);
    public AlertDialog DeleteConfirmation
    {
      get
      {
        // The delete call depends on whether the event is unsent or not; either way the app then
        // returns to the start screen.
        return DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this,
          (a, b) => { if (IsEditingUnsent) { ViewModel.DeleteUnsentEvent(); } else { ViewModel.DeleteEvent(); } BackToStartScreen(); }, null, EnableInteraction, null);
      }
    }

    public AlertDialog MissingNaitLocation => DialogContentHelper.Build(ViewModel.MissingNaitLocationDialog, this, null, null, EnableInteraction, null);
    public AlertDialog MissingDestinationNaitLocation => DialogContentHelper.Build(ViewModel.MissingDestinationNaitLocationDialog, this, null, null, EnableInteraction, null);

    public AlertDialog MissingNaitLocationRecoveredBatch
    {
      get
      {
        // EnableInteraction is called before StartEdit because StartEdit returns at once while
        // input is disabled.
        return DialogContentHelper.Build(ViewModel.MissingNaitLocationRecoveredBatchDialog, this,
          (a, b) => { EnableInteraction(); StartEdit(typeof(NaitOnlyCurrentLocationActivity), ViewModel.NaitOnlyLocationLabel); }, null, EnableInteraction, null);
      }
    }

    public AlertDialog MissingDestinationRecoveredBatch
    {
      get
      {
        return DialogContentHelper.Build(ViewModel.MissingNaitDestinationRecoveredBatchDialog, this,
          (a, b) => { EnableInteraction(); StartEdit(typeof(NaitOnlyRemovalDestinationLocationActivity), ViewModel.NaitOnlyLocationLabel); }, null, EnableInteraction, null);
      }
    }
  }
}
