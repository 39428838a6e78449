/*
 * Batch screen for choosing the next cow to pregnancy-test, with the diagnoses recorded this
 * session listed below the animal lookup. FindAnimal checks the lookup result against the
 * prioritised error list. With no error, or after the user confirms one of the two typed-id
 * dialogs, it saves the animal to the event and opens PregnancyDiagnosisChooseDiagnosisActivity.
 * When CanFinish holds, the Next button clears the associated animals and then either closes (when
 * editing unsent events) or opens the event summary. Removing a batch entry needs confirmation in
 * a dialog, after which the list is refreshed.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Res = DORVIREN.MINDAMobile.Android.Resource;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class PregnancyDiagnosisChooseAnimalActivity : BatchChooseSingleAnimalActivity
    {
        public PregnancyDiagnosisChooseAnimalActivity() : base(Res.Layout.PregnancyDiagnosisChooseAnimalActivity) { }

        public PregnancyDiagnosisBatchViewModel BatchViewModel { get; set; }

        protected override Core.ViewModels.Tab ApsTab => Core.ViewModels.Tab.Reproduction;

        public override string LookupTrackingLabel => "Pregnancy diagnosis cow";

        protected override string TAG => string.Format("{0} {1}", MobileAppConstants.TAG, nameof(PregnancyDiagnosisChooseAnimalActivity));

        /// <summary>
        /// Looked up again on every access rather than cached.
        /// </summary>
        ListView RecentEventsListView => FindViewById<ListView>(Resource.Id.event_recent_list_view);
        PregnancyDiagnosisBatchAdapter _eventBatchAdapter;

        protected override void Initialise()
        {
            // Set before base.Initialise so the flag is in place while the base setup runs.
            ForceShowDiscard = true;
            base.Initialise();

            // The adapter receives a delegate rather than a list, so each SetData reads
            // BatchViewModel.RecentEvents afresh and removals show up.
            _eventBatchAdapter = new PregnancyDiagnosisBatchAdapter(this, () => BatchViewModel.RecentEvents);
            RecentEventsListView.Adapter = _eventBatchAdapter;

            _eventBatchAdapter.CommandInvoked += (sender, e) =>
            {
                // Only the remove command is handled, and only while interaction is enabled, so a
                // second tap cannot open another confirmation dialog.
                if (e.Command != _eventBatchAdapter.RemoveCommand) { return; }
                if (!InteractionEnabled) { return; }

                DisableInteraction();
                // Confirming removes the entry by its EventId and refreshes the list. The last
                // callback, EnableInteraction, restores the interaction disabled just above.
                DialogContentHelper.Build(ViewModel.DeleteBatchItem, this, (s, be) =>
                {
                    BatchViewModel.RemovePregnancyDiagnosis(e.Item.EventId);
                    UpdateBatchList();
                }, null, EnableInteraction).Show();
            };

            // Scrolling the recent list hides the keyboard of whichever view has focus.
            RecentEventsListView.ScrollStateChanged += (o, e) =>
            {
                HideKeyboard(CurrentFocus, 0);
            };

            UpdateBatchList();
        }

        /// <summary>
        /// Only the adapter refresh is posted to the UI thread; the visibility and label updates
        /// below run on the calling thread. The empty-list label and the list itself are shown in
        /// turn depending on HasEventsInBatch, and the lookup and next controls are re-evaluated
        /// afterwards.
        /// </summary>
        public void UpdateBatchList()
        {
            SafeRunOnUiThread(() =>
            {
                _eventBatchAdapter.SetData();
            });
            FindViewById(Resource.Id.recent_list_label).Visibility = HasEventsInBatch ? ViewStates.Gone : ViewStates.Visible;
            FindViewById(Resource.Id.event_recent_cows_list_view).Visibility = HasEventsInBatch ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.diagnosed_this_session_label).Text = BatchViewModel.GetDiagnosedThisSessionLabel(IsEditingUnsent);

            EnableOrDisableLookupAndNext();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The list is refreshed on every resume, so entries added or removed while other
            // screens were on top appear here.
            ShowKeyboard(CurrentFocus);
            UpdateBatchList();
        }

        /// <summary>
        /// The three manual-input dialog results are appended after the base class's prioritised
        /// results.
        /// </summary>
        protected override List<FindCowResult> PrioritisedErrorResults => base.PrioritisedErrorResults.Concat(new List<FindCowResult>()
        {
            FindCowResult.ManuallyInputWhyChooseDifferentEidOrManualEidDialog,
            FindCowResult.ManuallyInputWhyChooseTypedNLISDiallog,
            FindCowResult.ManuallyInputWhyChooseTypedOtherIdDiallog,
        }).ToList();

        /// <summary>
        /// A primary error shows a dialog and returns without going on. With no error, the animal
        /// is saved straight away. A false shouldNext keeps the user on this screen after saving.
        /// </summary>
        protected override void FindAnimal(bool shouldNext = true)
        {
            var animal = ViewModel.GetFindAnimalResult();
            var primaryError = GetPrimaryErrorResult(animal);

            if (primaryError != null)
            {
                // While dialog is shown, prevent cancel button from proceeding
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(primaryError.Value);
                // For the two typed-id results the dialog has a confirming action that saves and
                // moves on as if there were no error. For every other error the dialog only
                // informs and nothing is saved.
                if (primaryError == FindCowResult.ManuallyInputWhyChooseTypedNLISDiallog || primaryError == FindCowResult.ManuallyInputWhyChooseTypedOtherIdDiallog)
                {
                    // The closing callback compares thisDialog with FindAnimalDialog, so the
                    // not-dismissable flag is cleared only when this dialog is still the current
                    // one. thisDialog is assigned after Build because Build returns the dialog.
                    AlertDialog thisDialog = null;
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(primaryError.Value), this, (s, e) =>
                    {
                        SaveAnimalToEvent();

                        if (shouldNext)
                        {
                            GoToNextScreen();
                        }
                    }, null, () =>
                    {
                        EnableInteraction();
                        if (thisDialog == FindAnimalDialog)
                            DialogShownIsNotAutoDismissable = false;
                    }, null);
                    thisDialog = FindAnimalDialog;
                }
                else
                {
                    AlertDialog thisDialog = null;
                    FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(primaryError.Value), this, null, null, () =>
                    {
                        EnableInteraction();
                        if (thisDialog == FindAnimalDialog)
                            DialogShownIsNotAutoDismissable = false;
                    }, null);
                    thisDialog = FindAnimalDialog;
                }

                FindAnimalDialog.Show();
                return;
            }

            SaveAnimalToEvent();

            if (shouldNext)
            {
                GoToNextScreen();
            }
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();
            if (CanFinish)
            {
                // Associated animals are cleared before either leaving path.
                BatchViewModel.ClearAssociatedAnimals();

                if (IsEditingUnsent)
                {
                    Finish();
                    return;
                }

                var intent = new global::Android.Content.Intent(this, typeof(PregnancyDiagnosisEventSummaryActivity));
                StartActivity(intent);
            }
            else
            {
                base.NextButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Runs the base step first, then opens the diagnosis choice for the animal just saved.
        /// </summary>
        protected override void GoToNextScreen()
        {
            base.GoToNextScreen();

            var intent = new global::Android.Content.Intent(this, typeof(PregnancyDiagnosisChooseDiagnosisActivity));
            StartActivity(intent);
        }
    }
}
