/*
 * Android screen for choosing the animal that the next EID in a batch will be assigned to, with a
 * list of the batch's recent events that can each be removed. Initialise builds the list adapter
 * over BatchViewModel.RecentEvents and wires remove and scroll handlers, and UpdateBatchList
 * refreshes the list, header and lookup/next state on start and on every resume. FindAnimal runs
 * the lookup: two breeding-info errors get a dialog that can still save the animal and move on,
 * other errors only get an informational dialog, and no error saves and continues to the EID entry
 * screen. When the batch can finish, the Next button clears associated animals and either closes
 * or opens the summary screen.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal", WindowSoftInputMode = SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class AssignEidChooseAnimalActivity : BatchChooseSingleAnimalActivity
    {
        #region Data

        private AssignEidBatchAdapter _eventBatchAdapter;

        public AssignEidBatchViewModel BatchViewModel { get; set; }

        public override string LookupTrackingLabel => "Assign Eid cow";

        #endregion

        #region Properties

        protected override string TAG => $"{MobileAppConstants.TAG} {nameof(AssignEidChooseAnimalActivity)}";

        #endregion

        #region ui references

        protected override Tab ApsTab => Tab.Summary;

        private ListView RecentEventListView => FindViewById<ListView>(Resource.Id.li_teeth_recent);

        #endregion

        #region Lifecycle

        public AssignEidChooseAnimalActivity() : base(Resource.Layout.SuitelibAssignEidChooseAnimal)
        {
        }

        protected override void Initialise()
        {
            base.Initialise();

            // The delegate is evaluated by the adapter later, so it reads whatever RecentEvents
            // holds at that time instead of the list as it is now.
            _eventBatchAdapter = new AssignEidBatchAdapter(this, () => BatchViewModel.RecentEvents);

            RecentEventListView.Adapter = _eventBatchAdapter;
            _eventBatchAdapter.CommandInvoked += (sender, e) =>
            {
                // Only the remove command is handled; any other command from the adapter is
                // ignored.
                if (e.Command != _eventBatchAdapter.RemoveCommand) return;

                //TTS & Speech recognition still active when pressed quickly - disable ui immediately.
                if (!InteractionEnabled) return;
                DisableInteraction();
                // The flag stays set until the second callback clears it.
                DialogShownIsNotAutoDismissable = true;

                // Confirming removes the event by its EventId and refreshes the list;
                // EnableInteraction is passed as the final callback to undo the DisableInteraction
                // above.
                var dialog = DialogContentHelper.Build(ViewModel.DeleteBatchItem, this, (s, be) =>
                {
                    BatchViewModel.RemoveAssignEid(e.Item.EventId);
                    UpdateBatchList();
                }, (s, be) =>
                {
                    DialogShownIsNotAutoDismissable = false;
                }, EnableInteraction);
                dialog.Show();
            };


            RecentEventListView.ScrollStateChanged += (s, e) =>
            {
                // Scrolling the list hides the soft keyboard from whichever view has focus.
                HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            };
            UpdateBatchList();
        }

        public void UpdateBatchList()
        {
            SafeRunOnUiThread(() => _eventBatchAdapter.SetData());

            // The header label is hidden once the batch has events and shown while it is empty.
            FindViewById(Resource.Id.li_teeth_recent_label_header).Visibility = HasEventsInBatch ? ViewStates.Gone : ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.tv_header_count).Text = BatchViewModel.GetAssignedThisSessionLabel(IsEditingUnsent);

            EnableOrDisableLookupAndNext();
        }

        protected override void OnResume()
        {
            base.OnResume();
            UpdateBatchList();
        }

        #endregion

        #region lookup

        /// <summary>
        /// The two breeding-info results are appended after the base list's entries.
        /// </summary>
        protected override List<FindCowResult> PrioritisedErrorResults => base.PrioritisedErrorResults
            .Concat(new List<FindCowResult>
                { FindCowResult.NoBreedingInfoIsKnown, FindCowResult.BreedingInfoIsNotPossibleForThisAnimal }).ToList();

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            // Every error dialog shown from this screen is marked as not auto-dismissable.
            return false;
        }

        protected override void FindAnimal(bool shouldNext = true)
        {
            var findResult = ViewModel.GetFindAnimalResult();
            var errorResult = GetPrimaryErrorResult(findResult);

            if (errorResult.HasValue)
            {
                DialogShownIsNotAutoDismissable = !IsDialogDismissable(errorResult.Value);

                switch (errorResult)
                {
                    case FindCowResult.NoBreedingInfoIsKnown:
                    case FindCowResult.BreedingInfoIsNotPossibleForThisAnimal:

                        // Captured so the final callback can tell whether FindAnimalDialog still
                        // refers to this dialog; if a later lookup replaced it, the newer dialog's
                        // flag is left alone.
                        AlertDialog thisDialog = null;

                        // The first callback lets the user carry on anyway: the animal is saved
                        // and, when shouldNext is true, the next screen opens.
                        FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(errorResult.Value), this,
                            (s, e) =>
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
                                {
                                    DialogShownIsNotAutoDismissable = false;
                                }
                            });
                        // Assigned after Build because the callback runs later and must compare
                        // against the dialog that was actually created.
                        thisDialog = FindAnimalDialog;
                        break;
                    default:
                        AlertDialog thisDialog2 = null;
                        // No action callbacks here, so other errors only inform the user and
                        // nothing is saved.
                        FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(errorResult.Value), this, null, null, () =>
                        {
                            EnableInteraction();
                            if (thisDialog2 == FindAnimalDialog)
                            {
                                DialogShownIsNotAutoDismissable = false;
                            }
                        });
                        thisDialog2 = FindAnimalDialog;

                        break;
                }

                FindAnimalDialog.Show();
            }
            else
            {
                // With no error the animal is saved at once, and the next screen opens only when
                // shouldNext is true.
                SaveAnimalToEvent();
                if (shouldNext)
                {
                    GoToNextScreen();
                }
            }
        }

        #endregion

        #region navigation

        protected override void NextButton_Click(object sender, System.EventArgs e)
        {
            // Interaction is disabled before either branch, including the fall-through to the base
            // handler.
            DisableInteraction();
            if (CanFinish)
            {
                // Associated animals are cleared before leaving, whether the screen closes or
                // moves to the summary.
                BatchViewModel.ClearAssociatedAnimals();
                if (IsEditingUnsent)
                {
                    Finish();
                    return;
                }

                var screenIntent = new Intent(this, typeof(AssignEidEventSummaryActivity));
                StartActivity(screenIntent);
            }
            else
            {
                base.NextButton_Click(sender, e);
            }
        }

        protected override void GoToNextScreen()
        {
            // The base step runs first, then the EID entry screen is started.
            base.GoToNextScreen();
            var screenIntent = new Intent(this, typeof(AssignEidEnterEidActivity));

            StartActivity(screenIntent);
        }

        #endregion
    }
}
