/*
 * Shows a mating event's summary, where each recorded field (cow, date, product, semen batch, bull
 * code, bull birth ID) is a tappable row that opens its edit screen, and Done, Back and Delete
 * finish, cancel or remove the event. Initialise wires the handlers and reveals only the rows that
 * suit the event type. OnResume clears the event's saved snapshot, rebinds every text from the
 * view model and, for unsent or holding-pen edits, checks dirtiness on a worker thread to relabel
 * Back. Each action checks and then disables interaction before acting, and EnableInteraction is
 * handed to every confirmation dialog built here.
 */
#region using

using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDASuite.Core.Android;

#endregion

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Portrait is locked and orientation changes are declared as handled, so Android does not
    /// recreate the activity on rotation.
    /// </summary>
    [Activity(Label = "Summary", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class MatingEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
        #region Properties

        protected override string ScreenTitle => ViewModel.Title;

        protected override bool ShowAnimalHeader => false;

        /// <summary>
        /// Looks the button up on every access rather than caching it.
        /// </summary>
        private Button _DeleteButton => FindViewById<Button>(Resource.Id.DeleteMatingButton);

        public Core.ViewModels.MatingEventSummaryViewModel ViewModel { get; set; }

        #endregion

        public MatingEventSummaryActivity() : base(Resource.Layout.activity_mating_event_summary) { }

        #region Event Handlers

        protected override void OnResume()
        {
            base.OnResume();
            // Product_Click snapshots the event with SavePreviousData and SelectProductActivity's
            // Back reverts to that snapshot; clearing it on each return to the summary drops it
            // once the product step is over.
            ViewModel.Event.ClearSavedData();
            BindText();
            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                // The dirty check runs on a thread-pool thread, and only the label change is
                // posted back to the UI thread, because views may only be touched there.
                ThreadPool.QueueUserWorkItem(w =>
                {
                    ViewModel.CheckIfUnsentEventIsDirty();
                    SafeRunOnUiThread(() => Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back");
                });
            }
        }

        #endregion

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            // The summary is the last step, so Next is removed and Done takes its place.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += DoneButton_Click;
            // Same button as _DeleteButton, looked up directly here.
            FindViewById<Button>(Resource.Id.DeleteMatingButton).Click += Remove_Click;
            _DeleteButton.Text = ViewModel.DeleteLabel;

            (FindViewById<TextView>(Resource.Id.MatingCow).Parent as View).Click += FindAnimal_Click;
            (FindViewById<TextView>(Resource.Id.MatingProduct).Parent as View).Click += Product_Click;
            (FindViewById<TextView>(Resource.Id.MatingBatch).Parent as View).Click += SemenBatch_Click;
            (FindViewById<TextView>(Resource.Id.MatingCode).Parent as View).Click += BullCode_Click;
            (FindViewById<TextView>(Resource.Id.MatingDate).Parent as View).Click += Date_Click;
            (FindViewById<TextView>(Resource.Id.MatingBullId).Parent as View).Click += BullBirthID_Click;

            // Only these two event types reveal extra rows; any other type leaves the product,
            // batch, bull code and bull birth ID rows at their layout visibility.
            switch (ViewModel.EventType)
            {
                case EventType.DIYMating:
                    FindViewById<LinearLayout>(Resource.Id.MatingProductRow).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.MatingBatchRow).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.BullCodeRow).Visibility = ViewStates.Visible;
                    break;
                case EventType.NaturalMating:
                    FindViewById<LinearLayout>(Resource.Id.BullBirthIDRow).Visibility = ViewStates.Visible;
                    break;
            }
            // Delete is not offered when editing a holding-pen event.
            if (IsEditingHoldingPenEvent)
            {
                _DeleteButton.Visibility = ViewStates.Gone;
            }
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();
            // DeleteConfirmation builds a new dialog on each read, so nothing is shared between
            // taps.
            SafeRunOnUiThread(() => DeleteConfirmation.Show());
        }

        private void BindText()
        {
            FindViewById<TextView>(Resource.Id.MatingCow).Text = ViewModel.CowDisplay;
            FindViewById<TextView>(Resource.Id.MatingDate).Text = ViewModel.EventDate;
            FindViewById<TextView>(Resource.Id.MatingProduct).Text = ViewModel.ProductDisplay;
            FindViewById<TextView>(Resource.Id.MatingBatch).Text = ViewModel.SemenBatchDisplay;
            // A value equal to the tap-to-record prompt means nothing is recorded yet, so it is
            // shown in light blue; a recorded value is shown in dark grey. The bull code and bull
            // birth ID rows below follow the same rule.
            if (ViewModel.SemenBatchDisplay.Equals(ViewModel.TapToRecordText))
                FindViewById<TextView>(Resource.Id.MatingBatch).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.minda_light_blue));
            else
                FindViewById<TextView>(Resource.Id.MatingBatch).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.dark_grey_text));
            FindViewById<TextView>(Resource.Id.MatingCode).Text = ViewModel.BullCodeDisplay;
            if (ViewModel.BullCodeDisplay.Equals(ViewModel.TapToRecordText))
                FindViewById<TextView>(Resource.Id.MatingCode).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.minda_light_blue));
            else
                FindViewById<TextView>(Resource.Id.MatingCode).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.dark_grey_text));
            FindViewById<TextView>(Resource.Id.MatingBullId).Text = ViewModel.BullBirthIdDisplay;
            if (ViewModel.BullBirthIdDisplay.Equals(ViewModel.TapToRecordText))
                FindViewById<TextView>(Resource.Id.MatingBullId).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.minda_light_blue));
            else
                FindViewById<TextView>(Resource.Id.MatingBullId).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.dark_grey_text));
            // Null or empty warnings hide the warning line entirely, so no blank gap is left.
            if (string.IsNullOrEmpty(ViewModel.Warnings))
            {
                FindViewById<TextView>(Resource.Id.WarningText).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<TextView>(Resource.Id.WarningText).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.WarningText).Text = ViewModel.Warnings;
            }

        }

        private void BullBirthID_Click(object sender, EventArgs e)
        {
            // Shares BullAnalyticsLabel with the bull code row, so both edits are tracked under
            // the same label.
            StartEdit(typeof(EnterBullBirthIDActivity), ViewModel.BullAnalyticsLabel);
        }

        private void Date_Click(object sender, EventArgs e)
        {
            StartEdit(typeof(PickDateActivity), ViewModel.DateAnalyticsLabel);
        }

        private void BullCode_Click(object sender, EventArgs e)
        {
            StartEdit(typeof(EnterBullCodeActivity), ViewModel.BullAnalyticsLabel);
        }

        private void SemenBatch_Click(object sender, EventArgs e)
        {
            StartEdit(typeof(EnterSemenBatchActivity), ViewModel.BatchAnalyticsLabel);
        }

        private void Product_Click(object sender, EventArgs e)
        {
            // Snapshot taken before the product edit so SelectProductActivity's Back can restore
            // it with RevertToSavedData.
            ViewModel.Event.SavePreviousData();
            StartEdit(typeof(SelectProductActivity), ViewModel.ProductAnalyticsLabel);
        }

        private void FindAnimal_Click(object sender, EventArgs e)
        {
            // Holding-pen events use their own single-animal editor instead of the mating animal
            // chooser.
            if (IsEditingHoldingPenEvent)
            {
                StartEdit(typeof(HoldingPenEditSingleAnimalActivity), ViewModel.AnimalAnalyticsLabel);
            }
            else
            {
                StartEdit(typeof(MatingChooseAnimalActivity), ViewModel.AnimalAnalyticsLabel);
            }
        }

        private void DoneButton_Click(object sender, EventArgs e)
        {
            // Done.Enabled acts as the double-tap guard; interaction is not re-enabled on any path
            // here because each one leaves this screen.
            if (!Done.Enabled) return;
            DisableInteraction();
            // Holding-pen edits are saved and leave the flow at once, skipping the herd-audit/home
            // routing below.
            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
                ExitEventFlowFromSummary();
                return;
            }
            
            // An unsent event is updated in place; otherwise the new event is completed.
            if (IsEditingUnsent)
            {
                ViewModel.UpdateUnsentEvent();
            }
            else
            {
                ViewModel.CompleteEvent();
            }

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
        /// Four outcomes: unsent and dirty asks first; unsent and clean cancels the edit and
        /// closes; holding-pen and dirty asks before leaving the flow; anything else leaves the
        /// flow directly. IsEventDirty is the value last set by the OnResume check.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (!Back.Enabled) return;
            DisableInteraction();
            if (IsEditingUnsent)
            {
                if (ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(() => CancelEditConfirmation.Show());
                }
                else
                {
                    ViewModel.CancelUnsentEdit();
                    Finish();
                }
            }
            else
            {
                if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
                {
                    DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this,
                            (s, evt) =>
                            {
                                ExitEventFlowFromSummary();
                            },
                            null,
                            EnableInteraction)
                            .Show();
                }
                else
                {
                    ExitEventFlowFromSummary();
                }
            }
        }

        /// <summary>
        /// Every field edit goes through here: it guards against double taps, records the analytics
        /// label and starts the editor with IsEdit set to true.
        /// </summary>
        private void StartEdit(Type editActivityType, string analyticsLabel)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();
            ViewModel.TrackSummaryEdit(analyticsLabel);
            var intent = new Intent(this, editActivityType);
            intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }

        /// <summary>
        /// The summary has no input fields whose state needs updating.
        /// </summary>
        protected override void SetInputState() { }

        /// <summary>
        /// Confirming drops the unsent edit and closes the summary.
        /// </summary>
        public AlertDialog CancelEditConfirmation
        {
            get
            {
                return DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this,
                    (a, b) =>
                    {
                        ViewModel.CancelUnsentEdit();
                        Finish();
                    },
                    null,
                    EnableInteraction);
            }
        }

        /// <summary>
        /// Confirming deletes the unsent copy or the regular event, then navigates like Done: back
        /// to herd audit when the event came from there, otherwise home.
        /// </summary>
        public AlertDialog DeleteConfirmation
        {
            get
            {
                return DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this,
                    (a, b) =>
                    {
                        if (IsEditingUnsent)
                        {
                            ViewModel.DeleteUnsentEvent();
                        }
                        else
                        {
                            ViewModel.DeleteEvent();
                        }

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
    }
}
