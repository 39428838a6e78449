/*
 * Picks the animal for a liveweight batch and lists the animals already weighed this session
 * beneath the lookup. The list adapter reads BatchViewModel.RecentLiveweightEvents; its remove
 * command asks for confirmation, removes the event and redraws the list, empty state and title. A
 * found animal is checked for a primary error first; for duplicate or already-in-batch the user
 * may still continue, while other errors only show a dialog. Without an error the animal is saved
 * and the weight entry screen is opened, which adds the event and finishes back here, where
 * OnResume refreshes the list.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal"
        , WindowSoftInputMode = SoftInput.AdjustResize
        , ConfigurationChanges = ConfigChanges.Orientation
        , ScreenOrientation = ScreenOrientation.Portrait)]
    public class LiveweightChooseAnimalActivity : BatchChooseSingleAnimalActivity
    {
        /// <summary>
        /// Given a delegate rather than the list itself, so the adapter can read
        /// BatchViewModel.RecentLiveweightEvents at the time it calls the delegate, not when the
        /// adapter is built.
        /// </summary>
        LiveweightBatchAdapter _eventBatchAdapter;

        public LiveweightBatchViewModel BatchViewModel { get; set; }
        public override string LookupTrackingLabel => "Liveweight";

        public LiveweightChooseAnimalActivity() : base(Resource.Layout.layout_liveweight_choose_animal) { }

        protected override string TAG => $"{MobileAppConstants.TAG} {nameof(LiveweightChooseAnimalActivity)}";

        protected override Tab ApsTab => Tab.Weight;

        ListView RecentLiveweightListView => FindViewById<ListView>(Resource.Id.liveweightRecentListView);


        protected override void Initialise()
        {
            ForceShowDiscard = true;
            base.Initialise();

            _eventBatchAdapter = new LiveweightBatchAdapter(this, () => BatchViewModel.RecentLiveweightEvents);
            _eventBatchAdapter.CommandInvoked += (sender, e) =>
            {
                // The adapter can raise several commands; this handler reacts only to its remove
                // command.
                if (e.Command != _eventBatchAdapter.RemoveCommand)
                    return;

                // Can get multiple remove buttons being spammed, so maintain one guard for the whole list
                if (!InteractionEnabled)
                    return;
                // EnableInteraction is passed to the dialog builder as its final callback, so the
                // whole list stays locked until the delete dialog has finished.
                DisableInteraction();

                DialogContentHelper.Build(ViewModel.DeleteBatchItem, this, (s, be) =>
                {
                    // The event id comes from the row that raised the command. The list is redrawn
                    // so the empty state, title and lookup/next state reflect the smaller batch.
                    BatchViewModel.RemoveLiveweight(e.Item.EventId);
                    UpdateBatchList();
                },
                null, EnableInteraction)
                .Show();
            };
            RecentLiveweightListView.Adapter = _eventBatchAdapter;
            // Hides the soft keyboard whenever the recent list is scrolled.
            RecentLiveweightListView.ScrollStateChanged += (o, e) => HideKeyboard(CurrentFocus);

            UpdateBatchList();
        }

        protected override void SetDefaults()
        {
            // Stays empty unless the autofill setting is on and the batch has a first event with
            // an animal display. With no recent events, for example, nothing is prefilled.
            var defaultBirthYear = "";
            if (Settings.AutofillBirthIdPrefix)
            {
                var firstAnimalDisplay = BatchViewModel.RecentLiveweightEvents?.FirstOrDefault()?.AnimalDisplay;
                if (firstAnimalDisplay != null)
                    defaultBirthYear = DomainHelper.BirthYearFromBirthId(firstAnimalDisplay);
            }
            ViewModel.SetDefaults(true, userEdited, defaultBirthYear);
        }

        public void UpdateBatchList()
        {
            // Only the adapter refresh is posted to the UI thread; the visibility, title and
            // button updates below run straight away on the calling thread.
            SafeRunOnUiThread(() =>
            {
                _eventBatchAdapter.SetData();
            });

            var hasEvents = HasEventsInBatch;
            // Exactly one of the empty-state view and the list layout is visible, chosen by
            // HasEventsInBatch.
            FindViewById(Resource.Id.recentEmptyState).Visibility = hasEvents ? ViewStates.Gone : ViewStates.Visible;
            FindViewById(Resource.Id.liveweightRecentListLayout).Visibility = hasEvents ? ViewStates.Visible : ViewStates.Gone;

            // Update title
            FindViewById<TextView>(Resource.Id.recentTitle).Text = BatchViewModel.GetWeighedThisSessionLabel(IsEditingUnsent);

            // Called last so the lookup and next buttons reflect the batch contents just drawn.
            EnableOrDisableLookupAndNext();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Refreshes on every return to this screen, for example after the weight screen has
            // added an event to the batch and finished.
            UpdateBatchList();
        }

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get 
            {
                var thisErrors = new List<FindCowResult>()
                {
                    FindCowResult.DuplicateEvent,
                    FindCowResult.AlreadyInBatch
                };
                // The two liveweight-specific results are appended after all of the base list's
                // entries.
                return base.PrioritisedErrorResults.Concat(thisErrors).ToList();
            }
        }

        protected override void FindAnimal(bool shouldNext = true)
        {
            var findAnimalResult = ViewModel.GetFindAnimalResult();
            var primaryError = GetPrimaryErrorResult(findAnimalResult);

            if (primaryError != null)
            {
                // Records whether the dialog about to be shown may be dismissed automatically,
                // based on the primary error.
                DialogShownIsNotAutoDismissable = !IsDialogDismissable((FindCowResult)primaryError);

                // For these two results the dialog's positive action still saves the animal and,
                // if shouldNext, moves on. For any other error the dialog only offers dismissal.
                if (primaryError == FindCowResult.DuplicateEvent || primaryError == FindCowResult.AlreadyInBatch)
                {
                    // Nothing additional. Only allow back to goto next screen
                    AlertDialog? thisDialog = null;
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor((FindCowResult)primaryError), this, (s, e) =>
                   {
                        SaveAnimalToEvent();
                        if (shouldNext)
                            GoToNextScreen();
                    }, 
                    null,
                    () =>
                    {
                        EnableInteraction();
                        if (thisDialog == FindAnimalDialog)
                            DialogShownIsNotAutoDismissable = false;
                    });

                    // Assigned after Build returns; the callback reads it only later, at dismiss
                    // time, so it then sees this dialog.
                    thisDialog = FindAnimalDialog;
                }
                else
                {
                    AlertDialog? thisDialog = null;
                    // Nothing additional, and back will not goto next screen
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor((FindCowResult)primaryError), this, null, null, () =>
                    {
                        EnableInteraction();
                        if (thisDialog == FindAnimalDialog)
                            DialogShownIsNotAutoDismissable = false;
                    });
                    thisDialog = FindAnimalDialog;
                }

                FindAnimalDialog.Show();
            }
            else
            {
                // No error result, so the animal is saved and the flow continues without asking.
                SaveAnimalToEvent();
                if (shouldNext)
                    GoToNextScreen();
            }
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            // Prevent this being triggered when clicking back button
            DisableInteraction();

            if (CanFinish)
            {
                // Runs before either exit, so both the unsent edit and the new-batch path leave
                // with no associated animals.
                BatchViewModel.ClearAssociatedAnimals();
                // We are simply adding an animal
                if (IsEditingUnsent)
                {
                    Finish();
                }
                else
                {
                    // Go back to summary
                    var intent = new Intent(this, typeof(LiveweightEventSummaryActivity));
                    StartActivity(intent);
                }
            }
            else
            {
                // The batch cannot finish yet, so the base handling of Next for the entered animal
                // applies.
                base.NextButton_Click(sender, e);
            }
        }

        protected override void GoToNextScreen()
        {
            // The base step runs first, then the weight entry screen is opened on top of this one.
            base.GoToNextScreen();

            var intent = new Intent(this, typeof(LiveweightEnterWeightActivity));
            StartActivity(intent);
        }
    }
}
