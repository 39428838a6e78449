/*
 * Shows a summary of a tag event as three rows (date, animal, new tag), with an optional ID line,
 * and lets the user finish, remove or restart the event. Each row opens its step activity with an
 * IsEdit extra, and OnResume rebuilds the row text through SetInputState when the user comes back.
 * Initialise, Done, Back and Remove all branch on the same modes: holding-pen editing first, then
 * unsent editing, then herd audit. Each branch calls the matching view-model update, cancel or
 * delete method and then navigates. Every action disables interaction first, and the dialog
 * callbacks re-enable it.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// ConfigurationChanges tells Android the activity handles orientation changes itself, so
    /// rotating does not recreate it.
    /// </summary>
    [Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class TagEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
    {
        public Button AddAnotherButton { get; private set; }

        public Button RemoveButton { get; private set; }

        protected override bool ShowAnimalHeader => false;

        public TagEventSummaryViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        public TagEventSummaryActivity()
            : base(Resource.Layout.TagEventSummaryActivity)
        {
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;

            // The layout's next button is hidden because this screen ends with the Done button
            // instead.
            FindViewById<Button>(Resource.Id.tagGoNext).Visibility = ViewStates.Gone;

            var doneButton = FindViewById(Resource.Id.buttonDone);
            doneButton.Visibility = ViewStates.Visible;
            doneButton.Click += DoneButton_Click;

            RemoveButton = FindViewById<Button>(Resource.Id.buttonRemove);
            AddAnotherButton = FindViewById<Button>(Resource.Id.buttonAddAnother);

            // The confirmation dialog's trailing callback is what calls EnableInteraction again.
            RemoveButton.Click += (s, e) =>
            {
                DisableInteraction();

                DeleteConfirmation.Show();
            };
            RemoveButton.Text = ViewModel.DeleteLabel;
            AddAnotherButton.Click += (s, e) => SaveAndAddAnother();

            FindViewById(Resource.Id.row1Layout).Click += EditEventDate_Click;
            FindViewById(Resource.Id.row2Layout).Click += EditCowNumber_Click;
            FindViewById(Resource.Id.row3Layout).Click += EditNewTag_Click;

            FindViewById<TextView>(Resource.Id.idLabel).Text = ViewModel.OfficialIdLabel;

            // The holding-pen and herd-audit branches below can hide the Add another button even
            // when this line makes it visible.
            AddAnotherButton.Visibility = IsEditingUnsent ? ViewStates.Gone : ViewStates.Visible;

            // Holding-pen edits are checked before herd audit, and they leave only the date row
            // editable.
            if (IsEditingHoldingPenEvent)
            {
                AddAnotherButton.Visibility = ViewStates.Gone;
                RemoveButton.Visibility = ViewStates.Gone;

                // Invisible rather than Gone keeps the arrow's space, so the rows stay aligned.
                FindViewById(Resource.Id.row2Layout).FindViewById(Resource.Id.arrow).Visibility = ViewStates.Invisible;
                FindViewById(Resource.Id.row3Layout).FindViewById(Resource.Id.arrow).Visibility = ViewStates.Invisible;

                // Removal works because the handlers were attached as method groups, and equal
                // delegates match on target and method; a lambda could not be detached this way.
                FindViewById(Resource.Id.row2Layout).Click -= EditCowNumber_Click;
                FindViewById(Resource.Id.row3Layout).Click -= EditNewTag_Click;
            }
            else if (ViewModel.IsEventFromHerdAudit)
            {
                AddAnotherButton.Visibility = ViewStates.Gone;
            }
        }

        private void EditNewTag_Click(object sender, EventArgs e)
        {
            StartEdit(typeof(TagNewTagActivity), ViewModel.TagLabel);
        }

        private void EditCowNumber_Click(object sender, EventArgs e)
        {
            StartEdit(typeof(TagChooseAnimalActivity), ViewModel.AnimalLabel);
        }

        private void EditEventDate_Click(object sender, EventArgs e)
        {
            StartEdit(typeof(TagPickDateActivity), ViewModel.DateLabel);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // This runs on every resume, so values changed in a step activity appear once that
            // activity finishes back to this one.
            SetInputState();

            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                // The dirty check runs on a worker thread, and the Back label is then set on the
                // UI thread. For example, a dirty event shows "Discard".
                ThreadPool.QueueUserWorkItem(w =>
                {
                    ViewModel.CheckIfUnsentEventIsDirty();
                    SafeRunOnUiThread(() => Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back");
                });
            }
        }

        /// <summary>
        /// The order is fixed: the view model saves first (holding-pen update, unsent update, or
        /// CompleteEvent(false)), and navigation follows.
        /// </summary>
        private void DoneButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
                ExitEventFlowFromSummary();
            }
            else
            {
                if (IsEditingUnsent)
                {
                    ViewModel.UpdateUnsentEvent();
                }
                else
                {
                    ViewModel.CompleteEvent(false);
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
        }


        protected override void BackButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            if (IsEditingUnsent)
            {
                // This reads the same IsEventDirty flag that OnResume reads after its
                // worker-thread check.
                if (ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(() => CancelEditConfirmation.Show());
                }
                else
                {
                    // Clean unsent edits are cancelled and finished without a prompt.
                    ViewModel.CancelUnsentEdit();
                    Finish();
                }
            }
            else if (IsEditingHoldingPenEvent)
            {
                if (ViewModel.IsEventDirty)
                {
                    // This dialog is built inline instead of using CancelEditConfirmation because
                    // confirming here exits the flow rather than cancelling an unsent edit.
                    var dialog = DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (s, evt) =>
                    {
                        ExitEventFlowFromSummary();
                    }, null, () => EnableInteraction());

                    dialog.Show();
                }
                else
                {
                    ExitEventFlowFromSummary();
                }
            }
            else
            {
                ExitEventFlowFromSummary();
            }
        }

        private void SaveAndAddAnother()
        {
            // The guard drops a second tap that arrives after the first one has already disabled
            // interaction.
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            ViewModel.AddAnother();

            Intent tagEventIntent = new Intent(ApplicationContext, typeof(TagChooseAnimalActivity));

            // With ClearTop, if TagChooseAnimalActivity is already in the task, the activities
            // above it are finished and it comes to the front instead of a second copy being
            // stacked.
            tagEventIntent.AddFlags(ActivityFlags.ClearTop);

            StartActivity(tagEventIntent);
        }

        /// <summary>
        /// Shared by the three row handlers: it guards against repeat taps, passes the row label to
        /// TrackSummaryEdit, then launches the step with IsEdit set to true. For example, in
        /// TagNewTagActivity an IsEdit save finishes the activity instead of opening a new summary.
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
            FindViewById<TextView>(Resource.Id.row1).Text = ViewModel.DateLabel;
            FindViewById<TextView>(Resource.Id.row1Value).Text = ViewModel.DateDisplay;

            FindViewById<TextView>(Resource.Id.row2).Text = ViewModel.AnimalLabel;
            FindViewById<TextView>(Resource.Id.row2Value).Text = ViewModel.AnimalDisplay;

            FindViewById<TextView>(Resource.Id.row3).Text = ViewModel.TagLabel;
            FindViewById<TextView>(Resource.Id.row3Value).Text = ViewModel.TagDisplay;

            // The tag value is coloured primary while it shows the tap-to-record placeholder, and
            // secondary once a tag is present.
            if (ViewModel.TagDisplay.Equals(ViewModel.TapToRecordText))
            {
                FindViewById<TextView>(Resource.Id.row3Value).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.primary));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.row3Value).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.secondary_text));
            }

            if (ViewModel.ShouldShowIdRow())
            {
                // This replaces the OfficialIdLabel text that Initialise put in idLabel.
                FindViewById<TextView>(Resource.Id.idLabel).Text = ViewModel.GetDisplayIdentifier();
                FindViewById<TextView>(Resource.Id.idTypeLabel).Text = ViewModel.OfficialIdLabel;

                FindViewById(Resource.Id.idLine).Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById(Resource.Id.idLine).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Disabling overrides DisableInteraction, but enabling overrides
        /// EnableInteractionInternal. Both also toggle Remove and Add another.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            RemoveButton.Enabled = true;
            AddAnotherButton.Enabled = true;
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            RemoveButton.Enabled = false;
            AddAnotherButton.Enabled = false;
        }

        /// <summary>
        /// As an expression-bodied property, each access builds a new dialog. Confirming cancels
        /// the unsent edit and finishes the activity.
        /// </summary>
        public AlertDialog CancelEditConfirmation =>
            DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, (a, b) =>
            {
                ViewModel.CancelUnsentEdit();
                Finish();
            }, null, () => EnableInteraction());

        /// <summary>
        /// Confirming deletes the unsent or completed event, then leaves the same way Done does: to
        /// herd audit or to home.
        /// </summary>
        public AlertDialog DeleteConfirmation =>
            DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this, (a, b) =>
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
            }, null, () => EnableInteraction());
    }
}
