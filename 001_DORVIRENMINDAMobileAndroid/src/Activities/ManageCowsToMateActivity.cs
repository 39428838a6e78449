/*
 * Runs the screen where the user builds up a list of cows to mate, one at a time, by typing an ID
 * into one of four input fields or scanning an EID. Initialise connects the list adapter to
 * ViewModel.CowsToMate and then hooks up the keyboard actions, the buttons and scans. Every
 * successful lookup reaches SaveAnimalToEvent, which adds the cow, resets the inputs and rebinds
 * the list. The CowsToMateChanged event and explicit rebinds keep both the list and the Clear list
 * button in step with the collection. Done closes the screen instead of moving on to another step.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Manage animals to mate", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ManageCowsToMateActivity : ChooseAnimalActivity<ManageCowsToMateViewModel>
    {
        protected override bool ShowAnimalHeader => false;

        CowsToMateListAdapter _cowsAdapter;

        protected override string TAG => $"{MobileAppConstants.TAG} {nameof(ManageCowsToMateActivity)}";

        protected override Tab ApsTab => Tab.Reproduction;

        public Button AddAnotherCow => FindViewById<Button>(Resource.Id.AddAnotherCow);
        public Button ClearList => FindViewById<Button>(Resource.Id.ClearList);
        public ListView AddedAnimals => FindViewById<ListView>(Resource.Id.animals_listView);

        public override string LookupTrackingLabel => "Cow to mate";

        public ManageCowsToMateActivity() : base(Resource.Layout.activity_choose_cows_to_mate)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;

            // The adapter gets a delegate that returns ViewModel.CowsToMate rather than the list
            // itself; SetData is called after each change so that the rows are refreshed.
            AddedAnimals.Adapter = _cowsAdapter = new CowsToMateListAdapter(this, () => ViewModel.CowsToMate);

            _cowsAdapter.CommandInvoked += (sender, e) =>
            {
                // Only the adapter's remove command is acted on, and every other command is
                // ignored; after the delete, SetData redraws the rows.
                if (e.Command != _cowsAdapter.RemoveCommand)
                    return;

                ViewModel.Delete(e.Item);
                _cowsAdapter.SetData();
            };

            // The button's starting state follows the collection, so zero cows gives Enabled =
            // false.
            EnableOrDisableClearListButton();

            base.Initialise();

            // These handlers are attached after base.Initialise. A keyboard action in any of the
            // four ID fields takes the same add path as the Add another cow button.
            Tag.EditorAction += (s, e) => { AddAnimal(); };
            BirthIdSequence.EditorAction += (s, e) => { AddAnimal(); };
            Eid.EditorAction += (s, e) => { AddAnimal(); };
            AhbIdSequence.EditorAction += (s, e) => { AddAnimal(); };

            // Deletes every cow from the view model and redraws the rows that are already shown.
            ClearList.Click += (s, e) =>
            {
                ViewModel.DeleteAll();
                AddedAnimals.InvalidateViews();
            };

            //Mating Screens Look Different
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += (s, e) =>
            {
                // Clears userEdited before closing, so the flag is false the next time OnResume
                // passes it to SetDefaults.
                userEdited = false;
                Finish();
            };

            AddAnotherCow.Click += (s, e) => AddAnimal();

            AddedAnimals.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                // Tapping or scrolling the list hides the soft keyboard for the view that
                // currently has focus.
                HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            };

            AddedAnimals.ScrollStateChanged += (s, e) =>
            {
                HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            };

            // Any change the view model reports rebinds the list and re-checks the Clear list
            // button.
            ViewModel.CowsToMateChanged += (s, e) => BindAddedAnimals();
        }

        void AddAnimal()
        {
            // The Add button's Enabled state also gates the keyboard actions, so nothing happens
            // while fields are empty or interaction is off. Interaction is disabled before the
            // lookup starts, so a second press cannot start a parallel one.
            if (!AddAnotherCow.Enabled)
                return;

            DisableInteraction();
            
                FindAnimal(false);
        }

        protected override void OnResume()
        {
            ViewModel.SetDefaults(true, userEdited, "");
            base.OnResume();
        }

        protected override void EnableOrDisableLookupAndNext()
        {
            base.EnableOrDisableLookupAndNext();
            // The button is enabled only when interaction is on and the view model reports no
            // empty fields.
            AddAnotherCow.Enabled = InteractionEnabled && !ViewModel.EmptyFields;
        }

        void EnableOrDisableClearListButton()
        {
            //Show enabled disabled button based on if list is empty
            ClearList.Enabled = ViewModel.CowsToMate.Count > 0;
        }

        void BindAddedAnimals()
        {
            // This can run from the CowsToMateChanged handler, so the adapter refresh is posted
            // through SafeRunOnUiThread. The Clear list update that follows is not posted.
            SafeRunOnUiThread(() =>
            {
                _cowsAdapter.SetData();
            });

            EnableOrDisableClearListButton();
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            // A lookup starts only when DidPerformScan accepts the EID. EidWasScanned is set on
            // the UI thread before FindAnimal runs.
            if (DidPerformScan(e.Eid))
            {
                SafeRunOnUiThread(() =>
                {
                    ViewModel.EidWasScanned = true;
                    FindAnimal(false);
                });
            }
        }

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                var myList = new List<FindCowResult>();
                myList.Add(FindCowResult.CowIsDead);
                myList.Add(FindCowResult.IsMale);
                // Appends the dead and male results after the base class's entries.
                return base.PrioritisedErrorResults.Concat(myList).ToList();
            }
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            // HasFlag means a combined result that contains already added, not found or duplicate
            // event gives a dialog that cannot be dismissed. Every other result returns true.
            if (result.HasFlag(FindCowResult.AlreadyAdded) || result.HasFlag(FindCowResult.NotFound) ||
                result.HasFlag(FindCowResult.DuplicateEvent))
            {
                return false;
            }
            return true;
        }

        protected override void SaveAnimalToEvent()
        {
            base.SaveAnimalToEvent(); // In case error dialog was displayed
            ProceedToAdd();
        }

        void ProceedToAdd()
        {
            // Adds the current animal and resets defaults with userEdited false. The inputs,
            // buttons, scope view and list are then re-synced in that order, so the Add button
            // reflects the fields that were just cleared.
            ViewModel.Add(ViewModel.Animal);
            ViewModel.SetDefaults(false, false, "");
            
            
            ResetUIToViewModel();
            EnableOrDisableLookupAndNext();

            UpdateScopeView(TextBoxHasFocus);
            BindAddedAnimals();
        }

        protected override void SetUIState()
        {
            base.SetUIState();

            // Each UI state refresh also resets the title and rebinds the list.
            Title.Text = ViewModel.Title;
            BindAddedAnimals();
        }
    }
}
