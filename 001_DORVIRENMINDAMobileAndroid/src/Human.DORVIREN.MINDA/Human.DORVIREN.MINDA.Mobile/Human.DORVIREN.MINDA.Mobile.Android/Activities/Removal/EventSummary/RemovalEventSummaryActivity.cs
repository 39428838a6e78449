/*
 * Shows a removal event's summary as tappable rows, opens the matching edit screen for a row, and
 * saves, deletes or abandons the event. Row text and visibility come from the view model in
 * SetInputState, which runs on every resume so changes made in edit screens appear on return. New
 * events are completed and unsent ones updated, after which the user lands on herd audit or home;
 * holding-pen edits are updated and leave through ExitEventFlowFromSummary. Most actions check
 * InteractionEnabled and disable interaction first, and the dialogs are built with
 * EnableInteraction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class RemovalEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
        public Button DeleteButton { get; private set; }

        /// <summary>
        /// Holds the died-type dialog currently shown, so CloseDialog can dismiss it before a new
        /// one opens.
        /// </summary>
        protected AlertDialog CurrentDialog;

        protected override bool ShowAnimalHeader => false;

        public RemovalEventSummaryViewModel ViewModel { get; set; }

        public RemovalDiedTypeViewModel DiedViewModel { get; set; }

        public RemovalEventSummaryActivity()
            : base(Resource.Layout.removalEventSummaryLayout)
        { }

        protected override string ScreenTitle => ViewModel.Title;

        protected override void Initialise()
        {
            // Prepared first because its OptionsList and dialog text feed the died-type picker.
            DiedViewModel.Initialise();

            // Done replaces Next because the summary is the last step and Done is what saves the
            // event.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;

            Done.Click += DoneButton_Click;

            DeleteButton = FindViewById<Button>(Resource.Id.DeleteButton);
            // Holding-pen edits get no delete: the button is made invisible, keeping its space in
            // the layout, and no click handler or label is attached.
            if (IsEditingHoldingPenEvent)
            {
                DeleteButton.Visibility = ViewStates.Invisible;
            }
            else
            {
                DeleteButton.Visibility = ViewStates.Visible;
                DeleteButton.Click += (sender, args) =>
                {
                    // Disabled before the confirmation opens so repeated taps can't stack dialogs.
                    DisableInteraction();
                    DeleteConfirmation.Show();
                };
                DeleteButton.Text = ViewModel.DeleteLabel;
            }

            FindViewById(Resource.Id.DateLayout).Click += (sender, args) =>
                StartEdit(typeof(RemovalPickDateActivity), ViewModel.DateLabel);

            // The animal row opens a different editor for holding-pen events than for other
            // removal events.
            FindViewById(Resource.Id.AnimalLayout).Click += (sender, args) =>
            {
                if (IsEditingHoldingPenEvent)
                {
                    StartEdit(typeof(HoldingPenEditSingleAnimalActivity), ViewModel.AnimalLabel);
                }
                else
                {
                    StartEdit(typeof(RemovalChooseAnimalsActivity), ViewModel.AnimalLabel);
                }
            };

            FindViewById(Resource.Id.ReasonLayout).Click += (sender, args) =>
                StartEdit(typeof(RemovalReasonActivity), ViewModel.ReasonLabel);

            FindViewById(Resource.Id.BuyerDetailsLayout).Click += (sender, args) =>
                StartEdit(typeof(RemovalBuyerDetailsActivity), ViewModel.BuyerDetailsLabel);

            FindViewById(Resource.Id.NaitDestinationLayout).Click += (sender, args) =>
                StartEdit(typeof(RemovalNaitDestinationActivity), "Destination");

            FindViewById(Resource.Id.CurrentLocationLayout).Click += (sender, args) =>
                StartEdit(typeof(CurrentLocationActivity), "From");

            FindViewById(Resource.Id.DisposalMethodLayout).Click += (sender, args) =>
                StartEdit(typeof(DiedDisposalMethodActivity), ViewModel.DisposalMethodLabel);

            // The died-type row gets a tap handler and its divider is shown only when the view
            // model allows changing the died type.
            if (ViewModel.CanEditDiedType)
            {
                FindViewById(Resource.Id.DiedTypeLayout).Click += (sender, args) => { PresentDiedTypeDialog(); };
                FindViewById(Resource.Id.RemovalTypeDivider).Visibility = ViewStates.Visible;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetInputState();

            // Only unsent or holding-pen edits are checked for changes. The check runs on a pool
            // thread, and the Back label is then set on the UI thread, reading Discard once the
            // view model reports the event as dirty.
            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    ViewModel.CheckIfUnsentEventIsDirty();
                    SafeRunOnUiThread(() =>
                    {
                        Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back";
                    });
                });
            }
        }

        void DoneButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // Holding-pen edits are saved with their own update and skip the herd-audit and home
            // routing below.
            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
                ExitEventFlowFromSummary();
                return;
            }

            // An unsent event is updated; any other event is completed.
            if (IsEditingUnsent)
            {
                ViewModel.UpdateUnsentEvent();
            }
            else
            {
                ViewModel.CompleteEvent();
            }

            // Events started from herd audit return there; all others clear back to home.
            if(ViewModel.IsEventFromHerdAudit)
            {
                ClearToHerdAudit();
                return;
            }

            ClearToHome();
        }

        /// <summary>
        /// Every row uses this. It ignores taps while interaction is off, records the row label for
        /// analytics and opens the editor with an IsEdit extra. The animal and reason editors check
        /// IsEdit and finish instead of advancing, which returns the user here, where OnResume
        /// refreshes the rows.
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

        /// <summary>
        /// Refills every label and value from the view model and recomputes which rows are visible.
        /// OnResume calls it, so the result of an edit screen appears on return.
        /// </summary>
        protected override void SetInputState()
        {
            FindViewById<TextView>(Resource.Id.TypeLabel).Text = ViewModel.TypeLabel;
            FindViewById<TextView>(Resource.Id.TypeDisplayLabel).Text = ViewModel.TypeDisplay;

            FindViewById<TextView>(Resource.Id.DateLabel).Text = ViewModel.DateLabel;
            FindViewById<TextView>(Resource.Id.DateDisplay).Text = ViewModel.DateDisplay;

            FindViewById<TextView>(Resource.Id.AnimalLabel).Text = ViewModel.AnimalLabel;
            FindViewById<TextView>(Resource.Id.AnimalDisplay).Text = ViewModel.AnimalDisplay;

            FindViewById<TextView>(Resource.Id.ReasonLabel).Text = ViewModel.ReasonLabel;
            FindViewById<TextView>(Resource.Id.ReasonDisplay).Text = ViewModel.ReasonDisplay;

            FindViewById<TextView>(Resource.Id.BuyerDetailsLabel).Text = ViewModel.BuyerDetailsLabel;
            FindViewById<TextView>(Resource.Id.BuyerDetailsDisplay).Text = ViewModel.BuyerDetailsDisplay;
            // A placeholder prompt gets the title colour and a recorded value gets the
            // selected-cell colour, so unfilled rows stand out. The same rule repeats for current
            // location and disposal method.
            if (ViewModel.BuyerDetailsDisplay.Equals(ViewModel.TapToRecordText))
            {
                FindViewById<TextView>(Resource.Id.BuyerDetailsDisplay).SetTextColor(
                    ApplicationContext.Resources.GetColor(Resource.Color.title_text));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.BuyerDetailsDisplay).SetTextColor(
                    ApplicationContext.Resources.GetColor(Resource.Color.selected_cell_text)
                );
            }

            FindViewById<TextView>(Resource.Id.NaitDestinationLabel).Text = ViewModel.NaitDestinationLabel;
            FindViewById<TextView>(Resource.Id.NaitDestinationDisplay).Text = ViewModel.NaitDestinationDisplay;

            FindViewById<TextView>(Resource.Id.CurrentLocationLabel).Text = ViewModel.CurrentLocationLabel;
            FindViewById<TextView>(Resource.Id.CurrentLocationDisplay).Text = ViewModel.CurrentLocationDisplay;
            if (ViewModel.CurrentLocationDisplay.Equals(ViewModel.TapToRecordText))
            {
                FindViewById<TextView>(Resource.Id.CurrentLocationDisplay).SetTextColor(
                    ApplicationContext.Resources.GetColor(Resource.Color.title_text));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.CurrentLocationDisplay).SetTextColor(
                    ApplicationContext.Resources.GetColor(Resource.Color.selected_cell_text)
                );
            }

            FindViewById<TextView>(Resource.Id.DisposalMethodLabel).Text = ViewModel.DisposalMethodLabel;
            FindViewById<TextView>(Resource.Id.DisposalMethodDisplay).Text = ViewModel.DisposalMethodDisplay;
            if (ViewModel.DisposalMethodDisplay.Equals(ViewModel.TapToRecordText))
            {
                FindViewById<TextView>(Resource.Id.DisposalMethodDisplay).SetTextColor(
                    ApplicationContext.Resources.GetColor(Resource.Color.title_text));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.DisposalMethodDisplay).SetTextColor(
                    ApplicationContext.Resources.GetColor(Resource.Color.selected_cell_text)
                );
            }

            // Which rows appear depends on the removal type. Died shows disposal method only with
            // NAIT enrollment, Culled shows destination, and Sold shows buyer details and
            // destination. Any other type leaves these rows as they were.
            switch (ViewModel.Event.Data.RemovalType)
            {
                case RemovalType.Died:
                    FindViewById(Resource.Id.BuyerDetailsLayout).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.NaitDestinationLayout).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.DisposalMethodLayout).Visibility = ViewModel.EnrolledInNait ? ViewStates.Visible : ViewStates.Gone;
                    break;

                case RemovalType.Culled:
                    FindViewById(Resource.Id.BuyerDetailsLayout).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.NaitDestinationLayout).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.DisposalMethodLayout).Visibility = ViewStates.Gone;
                    break;

                case RemovalType.Sold:
                    FindViewById(Resource.Id.BuyerDetailsLayout).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.NaitDestinationLayout).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.DisposalMethodLayout).Visibility = ViewStates.Gone;
                    break;
            }

            // Runs after the switch and overrides it: without NAIT enrollment, destination,
            // current location and disposal method are hidden whatever the type, so a Sold event
            // keeps only buyer details.
            if (!ViewModel.EnrolledInNait)
            {
                FindViewById(Resource.Id.NaitDestinationLayout).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.CurrentLocationLayout).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.DisposalMethodLayout).Visibility = ViewStates.Gone;
            }

            var naitEnrolledMessageLayout = FindViewById<LinearLayout>(Resource.Id.NaitEnrolledMessageLayout);
            var naitEnrolledMessageDivider = FindViewById(Resource.Id.NaitEnrolledMessageDivider);
            var naitEnrolledMessageText = FindViewById<TextView>(Resource.Id.NaitEnrolledMessageText);
            // The three message views are updated only when all of them are found in the inflated
            // layout.
            if (naitEnrolledMessageLayout != null && naitEnrolledMessageDivider != null && naitEnrolledMessageText != null)
            {
                // A chained assignment gives the layout and its divider the same visibility: shown
                // for a non-empty message, hidden for null or empty.
                naitEnrolledMessageLayout.Visibility = naitEnrolledMessageDivider.Visibility = (ViewModel.NaitEnrolledMessage != null && ViewModel.NaitEnrolledMessage.Length != 0) ? ViewStates.Visible : ViewStates.Gone;
                naitEnrolledMessageText.Text = ViewModel.NaitEnrolledMessage;
            }

            if (ViewModel.ShouldShowPICAMessage)
            {
                FindViewById(Resource.Id.ErrorMessageLayout).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.ErrorMessageText).Text = ViewModel.PICAMessage;
            }
            else
            {
                FindViewById(Resource.Id.ErrorMessageLayout).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Unsent edits stop here: dirty ones ask for confirmation, clean ones cancel the edit and
        /// go back through the base handler. Dirty holding-pen edits confirm before leaving, and
        /// everything else exits the flow directly.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            if (IsEditingUnsent)
            {
                if (ViewModel.IsEventDirty)
                {
                    // Interaction stays disabled while the dialog is up; the dialog is built with
                    // EnableInteraction.
                    SafeRunOnUiThread(() => CancelEditConfirmation.Show());
                }
                else
                {
                    ViewModel.CancelUnsentEdit();
                    base.BackButton_Click(sender, e);
                }

                return;
            }

            if (IsEditingHoldingPenEvent)
            {
                if (ViewModel.IsEventDirty)
                {
                    DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (sndr, evt) =>
                    {
                        ViewModel.CancelUnsentEdit();

                        ExitEventFlowFromSummary();
                    }, null, EnableInteraction).Show();
                    return;
                }
            }

            ExitEventFlowFromSummary();
        }

        /// <summary>
        /// Each read builds a new dialog. Confirming cancels the unsent edit and finishes this
        /// screen.
        /// </summary>
        public AlertDialog CancelEditConfirmation =>
            DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (s, args) =>
            {
                ViewModel.CancelUnsentEdit();
                Finish();
            }, null, EnableInteraction);

        /// <summary>
        /// Each read builds a new dialog. Confirming calls DeleteUnsentEvent when editing an unsent
        /// event and DeleteEvent otherwise, then routes to herd audit or home the same way Done
        /// does.
        /// </summary>
        public AlertDialog DeleteConfirmation =>
            DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this, (s, args) =>
            {
                if (IsEditingUnsent)
                {
                    ViewModel.DeleteUnsentEvent();
                }
                else
                {
                    ViewModel.DeleteEvent();
                }

                if(ViewModel.IsEventFromHerdAudit)
                {
                    ClearToHerdAudit();
                    return;
                }

                ClearToHome();
            }, null, EnableInteraction);

        /// <summary>
        /// Keeps the delete button's enabled state in step with the base interaction state;
        /// DisableInteraction below does the reverse.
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
            // Any earlier died-type dialog is dismissed and the keyboard hidden before the new
            // dialog is shown on the UI thread.
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard();
                ShowDiedTypeDialog();
            });
        }

        private void ShowDiedTypeDialog()
        {
            // Captured before the dialog opens so that a selection can be compared with the value
            // the event had.
            int currentDiedTypeValue = ViewModel.Event.Data.DiedType.Value;

            var diedOptions = DiedViewModel.OptionsList;

            var options = new List<string>();
            for (var i = 0; i < diedOptions.Count; i++)
            {
                // Item positions match OptionsList indexes, which lets the click handler map
                // e.Which straight back to an option.
                options.Add(diedOptions[i].Description.HumanReadableString());
            }

            var builder = new AlertDialog.Builder(this);

            builder.SetTitle(DiedViewModel.SlaughteredDialog.Message);

            builder.SetItems(options.ToArray(), (s, e) =>
            {
                DiedViewModel.SelectDiedType(diedOptions[e.Which]);

                // Only a changed died type opens the disposal-method editor, with the IsEdit and
                // BackDisabled extras. Picking the current value just reselects it, so current
                // value 2 and picked value 2 opens nothing.
                if (diedOptions[e.Which].Value != currentDiedTypeValue)
                {
                    ViewModel.TrackSummaryEdit(ViewModel.DisposalMethodLabel + " from slaughtered dialog");

                    var intent = new Intent(this, typeof(DiedDisposalMethodActivity));
                    intent.PutExtra("IsEdit", true);
                    intent.PutExtra("BackDisabled", true);
                    StartActivity(intent);
                }
            });

            // Choosing an item also dismisses an item-list AlertDialog, so this listener
            // re-enables interaction after a selection as well as after a cancel.
            builder.SetOnDismissListener(new OnDismissListener(EnableInteraction));
            CurrentDialog = builder.Create();
            CurrentDialog.Show();
        }

        /// <summary>
        /// Dismisses the tracked dialog and clears the reference; it does nothing when no dialog is
        /// open.
        /// </summary>
        protected void CloseDialog()
        {
            if (CurrentDialog != null)
            {
                CurrentDialog.Dismiss();
                CurrentDialog = null;
            }
        }
    }
}
