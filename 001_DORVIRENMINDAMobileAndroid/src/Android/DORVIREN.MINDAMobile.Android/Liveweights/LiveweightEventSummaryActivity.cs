/*
 * Summary and final step of a liveweight event, showing date, weight, average and animal count.
 * Done updates a holding-pen event, updates an unsent event or completes a new one, then clears to
 * herd audit or home; a holding-pen update exits the flow instead. Which rows and buttons can be
 * used depends on whether the user is editing an unsent event, editing a holding-pen event, or
 * working on an event from herd audit. Each action disables interaction first, and the
 * confirmation dialogs re-enable it through their final callback. Each resume saves the batch, and
 * for edits a background check sets whether Back reads Discard.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.Threading;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Summary"
        , ConfigurationChanges = ConfigChanges.Orientation
        , ScreenOrientation = ScreenOrientation.Portrait)]
    public class LiveweightEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
        protected override bool ShowAnimalHeader => false;

        public LiveweightEventSummaryViewModel ViewModel { get; set; }
        protected override string ScreenTitle => ViewModel.Title;

        public Button AddAnotherButton { get; private set; }
        public Button DeleteButton { get; private set; }

        public LiveweightEventSummaryActivity() : base(Resource.Layout.layout_liveweight_event_summary) { }

        protected override void Initialise()
        {
            // Set at the start of Initialise, before the views are configured.
            ForceShowDiscard = true;

            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += DoneButton_Click;

            FindViewById(Resource.Id.summaryDate).Click += EventDate_Click;
            FindViewById(Resource.Id.summaryAnimal).Click += Count_Click;

            // Invisible rather than gone, so the row keeps its layout; only holding-pen edits show
            // the pointer and make the weight row clickable.
            FindViewById(Resource.Id.weightSummaryLayout).FindViewById(Resource.Id.editPointer).Visibility = ViewStates.Invisible;
            AddAnotherButton = FindViewById<Button>(Resource.Id.addAnotherButton);
            // For a new batch this finishes back to the animal chooser beneath; when editing an
            // unsent event it opens the chooser in edit mode.
            AddAnotherButton.Click += GoBackToAnimalScreen;
            AddAnotherButton.Text = ViewModel.AddAnotherLabel;
            
            DeleteButton = FindViewById<Button>(Resource.Id.batchEventDeleteButton);
            DeleteButton.Click += (sender, args) =>
            {
                DisableInteraction();
                // DeleteConfirmation builds a new dialog on each access, and its final callback
                // re-enables interaction if the user backs out.
                DeleteConfirmation.Show();
            };
            DeleteButton.Text = ViewModel.DeleteLabel;

            // Holding-pen edits cannot add or delete animals, but can edit the weight. Events from
            // herd audit only lose add-another.
            if (IsEditingHoldingPenEvent)
            {
                AddAnotherButton.Visibility = ViewStates.Gone;
                DeleteButton.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.weightSummaryLayout).FindViewById(Resource.Id.editPointer).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.weightSummaryLayout).Click += Weight_Click;
            }
            else if (ViewModel.IsEventFromHerdAudit)
            {
                AddAnotherButton.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The batch is saved on every return to this screen, before the text is bound, passing
            // whether a holding-pen event is being edited.
            Session.CurrentEventBatch.SaveBatch(IsEditingHoldingPenEvent);

            BindText();

            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                // The dirty check runs on a thread-pool thread, and only the Back label update
                // goes back to the UI thread. Until it completes, Back keeps its previous text.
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

        void Weight_Click(object? sender, EventArgs e)
        {
            StartEdit(typeof(LiveweightEnterWeightActivity), ViewModel.WeightLabelDisplay);
        }

        protected virtual void EventDate_Click(object? sender, EventArgs args)
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            ViewModel.TrackSummaryEdit(ViewModel.DateLabel);

            var intent = new Intent(this, typeof(LiveweightEventDateActivity));
            // The date screen checks IsEdit to return through its base step rather than opening
            // the animal chooser, and to keep Back from reading Delete.
            intent.PutExtra("IsEdit", true);
            intent.PutExtra("IsEditingUnsent", IsEditingUnsent);
            // The warning message is added only for unsent edits.
            if (IsEditingUnsent)
                intent.PutExtra("ExtraWarningMessage", ViewModel.DateWarningMessage);
            StartActivity(intent);
        }

        protected virtual void Count_Click(object? sender, EventArgs args)
        {
            // Holding-pen edits open the single-animal holding-pen editor; every other case goes
            // through GoBackToAnimalScreen.
            if (IsEditingHoldingPenEvent)
                StartEdit(typeof(HoldingPenEditSingleAnimalActivity), ViewModel.AnimalLabel);
            else
                GoBackToAnimalScreen(sender, args); //edit animal for everything else
        }

        void StartEdit(Type editActivityType, string analyticsLabel)
        {
            // Same guard as the other row taps, so repeated taps start only one edit activity.
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            ViewModel.TrackSummaryEdit(analyticsLabel);

            // Go to edit activity
            var intent = new Intent(this, editActivityType);
            intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }

        void BindText()
        {
            FindViewById<TextView>(Resource.Id.dateSummaryLabel).Text = ViewModel.DateDisplay;
            FindViewById<TextView>(Resource.Id.weightSummaryLabel).Text = ViewModel.WeightLabelDisplay;
            FindViewById<TextView>(Resource.Id.summaryAverage).Text = ViewModel.AverageDisplay;
            FindViewById<TextView>(Resource.Id.animalCountSummaryLabel).Text = ViewModel.CountDisplay;
        }

        void DoneButton_Click(object? sender, EventArgs e)
        {
            DisableInteraction();

            // A holding-pen update leaves the flow here, and skips the herd audit or home clearing
            // below.
            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
                ExitEventFlowFromSummary();
                return;
            }
            else if (IsEditingUnsent)
            {
                ViewModel.UpdateUnsentEvent();
            }
            else
            {
                ViewModel.CompleteEvent();
            }

            // The destination depends only on where the event came from, whatever kind of save
            // happened above.
            if (ViewModel.IsEventFromHerdAudit)
                ClearToHerdAudit();
            else
                ClearToHome();
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            if (IsEditingUnsent)
            {
                // An unsent edit with changes needs confirmation; with no changes the edit is
                // cancelled and the screen finishes at once.
                if (ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(() =>
                        CancelEditConfirmation.Show());
                    return;
                }

                ViewModel.CancelUnsentEdit();
                Finish();
            }
            else if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
            {
                DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (s, evt) => ExitEventFlowFromSummary(), null, EnableInteraction)
                .Show();
            }
            else
            {
                ExitEventFlowFromSummary();
            }
        }

        void GoBackToAnimalScreen(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            // An unsent edit reopens the chooser in edit mode. In a new batch the chooser started
            // this screen, so finishing returns to it.
            if (IsEditingUnsent)
            {
                ViewModel.TrackSummaryEdit(ViewModel.AnimalLabel);

                var intent = new Intent(this, typeof(LiveweightChooseAnimalActivity));
                intent.PutExtra("IsEdit", true);
                intent.PutExtra("IsEditingUnsent", IsEditingUnsent);
                StartActivity(intent);
            }
            else
            {
                Finish();
            }
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            // Interaction toggles are overridden so the two extra buttons follow the shared
            // enabled state.
            AddAnotherButton.Enabled = true;
            DeleteButton.Enabled = true;
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            AddAnotherButton.Enabled = false;
            DeleteButton.Enabled = false;
        }

        /// <summary>
        /// A computed property, so each access builds a new dialog. Confirming cancels the unsent
        /// edit and finishes; dismissing re-enables interaction.
        /// </summary>
        public AlertDialog CancelEditConfirmation =>
            DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (s, e) =>
            {
                ViewModel.CancelUnsentEdit();
                Finish();
            },
            null, EnableInteraction);

        public AlertDialog DeleteConfirmation =>
            DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this, (a, b) => {
                // Unsent events and new events are deleted through different view-model calls;
                // both then clear to herd audit or home, like Done.
                if (IsEditingUnsent)
                    ViewModel.DeleteUnsentEvent();
                else
                    ViewModel.DeleteEvent();

                if (ViewModel.IsEventFromHerdAudit)
                    ClearToHerdAudit();
                else
                    ClearToHome();
            }, null, EnableInteraction);
    }
}
