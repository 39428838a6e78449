/*
 * Heat-event animal picker built on the shared multiple-animal chooser. It adds a wearable-button
 * path, a duplicate-event lookup error and a discard prompt on Back. After the animal list
 * changes, BindAddedAnimals refreshes the adapter, the Back label, Remove all and the wearable
 * button. Going forward finishes the screen in edit mode and otherwise opens the heat event
 * summary.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class HeatChooseAnimalActivity : ChooseMultipleAnimalsActivity<HeatFindAnimalsViewModel>
    {
        public override string LookupTrackingLabel => "Heat cow";

        protected override string TAG => $"{MobileAppConstants.TAG} {nameof(HeatChooseAnimalActivity)}";

        protected override Tab ApsTab => Tab.Reproduction;

        public DiscardEventViewModel DiscardViewModel { get; set; }

        /// <summary>
        /// True when the discard view model counts animal events and this is not an edit. Back then
        /// reads "Delete" and asks for confirmation.
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        public override bool ShowAddFromWearableButton => ViewModel.ShouldShowWearableButton;

        /// <summary>
        /// DuplicateEvent is appended after the base list, so it comes last among the prioritised
        /// error results.
        /// </summary>
        protected override List<FindCowResult> PrioritisedErrorResults => base.PrioritisedErrorResults.Concat(new List<FindCowResult> { FindCowResult.DuplicateEvent }).ToList();

        protected override void Initialise()
        {
            base.Initialise();
            AddFromWearableButton.Visibility = ShowAddFromWearableButton ? ViewStates.Visible : ViewStates.Gone;
            SetWearableButton();
        }

        protected void SetWearableButton()
        {
            SafeRunOnUiThread(() =>
            {
                // Visibility is changed here only while the button is Gone. Once it is visible it
                // stays visible even if ShowAddFromWearableButton later turns false, but Enabled
                // follows that flag on every call, so the button is then shown disabled.
                if (AddFromWearableButton.Visibility == ViewStates.Gone)
                {
                    AddFromWearableButton.Visibility = ShowAddFromWearableButton ? ViewStates.Visible : ViewStates.Gone;
                }

                AddFromWearableButton.FindViewById<TextView>(Resource.Id._add_animal_add_from_wearable_text_view).Text = ViewModel.WearableButtonTitle;
                AddFromWearableButton.Enabled = ShowAddFromWearableButton;
            });
        }

        protected override void GoToNextScreen()
        {
            // The base step runs first. In edit mode the screen then finishes and returns to its
            // caller instead of opening the summary.
            base.GoToNextScreen();

            if (IsEdit)
            {
                Finish();
                return;
            }

            var intent = new Intent(this, typeof(HeatEventSummaryActivity));
            StartActivity(intent);
        }

        protected override void BindAddedAnimals()
        {
            SafeRunOnUiThread(() =>
            {
                _findAnimalAdapter.SetData();
                Back.Text = ShowDiscardDialog ? "Delete" : "Back";
                RemoveAll.Enabled = ViewModel.HasAnimals;
                SetWearableButton();
            });
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();

            // With a pending discard, confirming logs the user's delete and finishes the screen;
            // the other callback re-enables interaction. Without one, the base Back handling runs.
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
                    {
                        DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                        Finish();
                    }, null, () => EnableInteraction(), null).Show();
                });

                return;
            }

            base.BackButton_Click(sender, eventArgs);
        }

        protected override void AddFromWearableButton_Click(object sender, EventArgs e)
        {
            // The selected animals are added to the view model first, so the UI reset, the
            // lookup/next state and the list rebind all see the new animals. The keyboard is
            // hidden last.
            ViewModel.AddSelectedAnimals();
            ResetUIToViewModel();
            EnableOrDisableLookupAndNext();
            BindAddedAnimals();
            HideKeyboard();
        }

        protected override void ResetUIToViewModel()
        {
            base.ResetUIToViewModel();
            // Resetting the UI may change the wearable button's state, so it is refreshed after
            // the base reset.
            SetWearableButton();
        }

        protected override bool SkipDefaultLookupInputBoxValueInitialisation()
        {
            return true;
        }
    }
}
