/*
 * Lets the user choose the cows for a mating event, building on the multiple-animal chooser. A
 * natural mating with bull recording turned off counts as the first screen of the flow. On that
 * screen, once animals have been added and the event is not being edited, Back becomes Delete and
 * asks for confirmation through DiscardViewModel. On resume the screen restores the scope defaults
 * and rebinds the list. After Next it closes when editing, or otherwise opens the mating event
 * summary.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MatingChooseAnimalActivity : ChooseMultipleAnimalsActivity
    {
        private bool isNavigationFromSelectAnimalsScreen;

        public override string LookupTrackingLabel => "Mating cow";

        public override bool ShowAddFromGroupButton => true;
        protected override string TAG => $"{MobileAppConstants.TAG} {nameof(MatingChooseAnimalActivity)}";
        protected override Tab ApsTab => Tab.Reproduction;

        public DiscardEventViewModel DiscardViewModel { get; set; }

        /// <summary>
        /// True only for a natural mating with bull recording turned off; any other event type, or
        /// the setting turned on, gives false.
        /// </summary>
        private bool _isFirstScreen => ViewModel.Event.EventType == EventType.NaturalMating && !Settings.RecordBullsForNaturalMatings;

        /// <summary>
        /// Also needs at least one counted animal event and no edit in progress. For example, a
        /// natural mating, setting off, count 2 and not editing gives true, so Back reads "Delete".
        /// </summary>
        protected bool ShowDiscardDialog => _isFirstScreen && DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                var myList = new List<FindCowResult>();
                myList.Add(FindCowResult.CowIsDead);
                // Appends CowIsDead after the base class's entries.
                return base.PrioritisedErrorResults.Concat(myList).ToList();
            }
        }

        protected override void Initialise()
        {
            // When bulls are recorded, discard is forced on before base.Initialise runs.
            if (Settings.RecordBullsForNaturalMatings)
            {
                ForceShowDiscard = true;
            }
            base.Initialise();
            // Read after base initialisation; it defaults to false when the extra is absent.
            isNavigationFromSelectAnimalsScreen = Intent.GetBooleanExtra("IsNavigationFromSelectAnimalsScreen", false);
        }

        protected override void GoToNextScreen()
        {
            // The base step runs first. When editing, the screen only finishes instead of opening
            // the summary.
            base.GoToNextScreen();

            if (IsEdit)
            {
                Finish();
                return;
            }

            var nextActivity = new Intent(this, typeof(MatingEventSummaryActivity));

            StartActivity(nextActivity);
        }

        protected override void OnResume()
        {
            // Defaults and the list rebind run before base.OnResume.
            SetDefaults();

            BindAddedAnimals();

            base.OnResume();
        }

        protected virtual void SetDefaults()
        {
            // The scope reverts to the last used one unless the screen was reached from a lookup.
            // The flag is then cleared, so the lookup's scope is kept for one resume only.
            if (!ViewModel.HasComeFromLookup)
            {
                ViewModel.Scope = ViewModel.LastUsedScope;
            }
            ViewModel.HasComeFromLookup = false;

            ViewModel.SetDefaults(true, userEdited, "");
        }

        protected override void BindAddedAnimals()
        {
            SafeRunOnUiThread(() =>
            {
                _findAnimalAdapter.SetData();
                // The label is recomputed on every bind because ShowDiscardDialog depends on the
                // current event count.
                Back.Text = ShowDiscardDialog ? "Delete" : "Back";
            });
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            // Interaction is disabled first. EnableInteraction is passed to the dialog builder as
            // its last callback, and confirming logs the deletion and then finishes the screen.
            DisableInteraction();

            if (ShowDiscardDialog)
            {

                SafeRunOnUiThread(() =>
                {
                    var backDeleteDialog = DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this, (s, e) =>
                    {
                        DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                        Finish();
                    }, null, EnableInteraction);
                    backDeleteDialog.Show();
                });
            }
            else
            {
                base.BackButton_Click(sender, eventArgs);
            }
        }

        protected override bool IsNavigationFromSelectAnimalsScreen()
        {
            return isNavigationFromSelectAnimalsScreen;
        }

        protected override bool SkipDefaultLookupInputBoxValueInitialisation()
        {
            // Always true, which opts out of the base class's default setup of the lookup input
            // box.
            return true;
        }
    }
}
