/*
 * Lets the user build a list of several animals for one event on a single screen. A lookup starts
 * from an ID field's editor action, the add button or an EID scan, and goes through FindAnimal.
 * When the base class saves a found animal, ProceedToAdd updates the event and reloads the page so
 * the next animal can be entered. The list adapter reads ViewModel.Event.AssociatedAnimals through
 * a delegate, so BindAddedAnimals redraws it after every add or remove. Removals go through
 * confirmation dialogs, and EnableOrDisableLookupAndNext recomputes which buttons are enabled
 * after each change.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Views.InputMethods;
using Android.Runtime;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.Orientation)]
    public abstract class ChooseMultipleAnimalsActivity : ChooseMultipleAnimalsActivity<FindMultipleAnimalsViewModel>
    {
        protected ChooseMultipleAnimalsActivity()
        {
        }
    }

    [Activity(Label = "Animal", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.Orientation)]
    public abstract class ChooseMultipleAnimalsActivity<T> : ChooseAnimalActivity<T> where T : FindMultipleAnimalsViewModel
    {
        protected override string TAG
        {
            get
            {
                return $"{MobileAppConstants.TAG} {nameof(ChooseMultipleAnimalsActivity)}";
            }
        }

        /// <summary>
        /// Created in Initialise, so BindAddedAnimals must not run before Initialise.
        /// </summary>
        protected FindAnimalListAdapter _findAnimalAdapter;

        /// <summary>
        /// Each access looks the view up again with FindViewById rather than caching it.
        /// </summary>
        public Button AddAnotherCow
        {
            get
            {
                return FindViewById<Button>(Resource.Id.btnAddAnotherCow);
            }
        }

        public Button RemoveAll
        {
            get
            {
                return FindViewById<Button>(Resource.Id.btnRemoveAll);
            }
        }

        public ListView AddedAnimals
        {
            get
            {
                return FindViewById<ListView>(Resource.Id.lstAddedAnimals);
            }
        }

        protected ChooseMultipleAnimalsActivity() : base(Resource.Layout.MultipleAnimalPage)
        {
        }

        protected override void Initialise()
        {
            // The adapter gets a delegate rather than the list itself, so SetData always reads the
            // event's current AssociatedAnimals.
            AddedAnimals.Adapter = _findAnimalAdapter = new FindAnimalListAdapter(this, () => ViewModel.Event.AssociatedAnimals);

            // Handles only the adapter's RemoveCommand, and ignores it while interaction is
            // disabled so a second dialog cannot open over the first.
            _findAnimalAdapter.CommandInvoked += (object sender, CommandEventArgs<AssociatedCow> a) =>
            {
                if (a.Command != _findAnimalAdapter.RemoveCommand)
                {
                    return;
                }

                if (!InteractionEnabled)
                {
                    return;
                }

                DisableInteraction();

                // On confirm, deletes the animal, then recomputes button states and redraws the
                // list; the last callback turns interaction back on.
                var builder = DialogContentHelper.Build(ViewModel.RemoveAnimalDialog, this, (s, arg) =>
                {
                    ViewModel.DeleteAssociatedCow(a.Item, IsEditingUnsent);

                    EnableOrDisableLookupAndNext();
                    BindAddedAnimals();
                },
                null,
                () => EnableInteraction());

                builder.Show();
            };

            base.Initialise();

            // Submitting any ID field adds the animal, the same as pressing the add button.
            Tag.EditorAction += (s, e) =>
            {
                AddAnimal();
            };

            BirthIdSequence.EditorAction += (s, e) =>
            {
                AddAnimal();
            };

            Eid.EditorAction += (s, e) =>
            {
                AddAnimal();
            };

            AhbIdSequence.EditorAction += (s, e) =>
            {
                AddAnimal();
            };

            AddAnotherCow.Click += (s, e) =>
            {
                AddAnimal();
            };

            RemoveAll.Click += RemoveAll_Click;

            // Tapping or scrolling the list hides the soft keyboard.
            AddedAnimals.ItemClick += (sender, e) =>
            {
                HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            };

            AddedAnimals.ScrollStateChanged += (o, e) =>
            {
                HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            };

            BindAddedAnimals();
        }

        /// <summary>
        /// Disables interaction, then asks for confirmation before clearing every animal, with the
        /// same refresh steps as a single removal.
        /// </summary>
        private void RemoveAll_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            var builder = DialogContentHelper.Build(ViewModel.RemoveAllAnimalsDialog, this, (s, args) =>
            {
                ViewModel.RemoveAll(IsEditingUnsent);

                EnableOrDisableLookupAndNext();
                BindAddedAnimals();
            },
            null,
            () => EnableInteraction());

            builder.Show();
        }

        private void AddAnimal()
        {
            // AddAnotherCow is enabled only when interaction is on and the fields are not empty,
            // so this check blocks lookups on blank input and while busy.
            if (!AddAnotherCow.Enabled)
            {
                return;
            }

            DisableInteraction();
            FindAnimal(false);
        }

        protected override void OnResume()
        {
            // Reloads the animal only when the user has not edited the fields, so typed input
            // survives a resume.
            ViewModel.SetDefaults(true, userEdited);

            if (!userEdited)
            {
                LoadAnimal();
            }

            base.OnResume();
        }

        protected override void EnableOrDisableLookupAndNext()
        {
            base.EnableOrDisableLookupAndNext();

            // For example, with interaction enabled and EmptyFields false, the add button is
            // enabled.
            AddAnotherCow.Enabled = InteractionEnabled && !ViewModel.EmptyFields;
            RemoveAll.Enabled = ViewModel.HasAnimals;

            // When editing, Back needs at least one animal in the event.
            if (IsEdit)
            {
                Back.Enabled = InteractionEnabled && ViewModel.Event.AssociatedAnimals.Any();
            }
        }

        protected virtual void BindAddedAnimals()
        {
            // Marshals onto the UI thread because it is also called from dialog callbacks.
            SafeRunOnUiThread(() =>
            {
                _findAnimalAdapter.SetData();

                RemoveAll.Enabled = ViewModel.HasAnimals;
            });
        }

        protected override void SaveAnimalToEvent()
        {
            // Instead of leaving the screen after a save, resets the page for the next animal.
            base.SaveAnimalToEvent();
            ProceedToAdd();
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            if (!Next.Enabled)
            {
                return;
            }

            DisableInteraction();
            // With blank fields and at least one animal added (say 3), Next moves straight to the
            // next screen with no lookup; otherwise the base class runs its lookup.
            userEdited = false;

            if (ViewModel.EmptyFields && ViewModel.Event.AssociatedAnimals.Count > 0)
            {
                GoToNextScreen();
                return;
            }

            base.NextButton_Click(sender, e);
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            // A scanned EID starts a lookup at once, on the UI thread, and marks it as scanned.
            if (DidPerformScan(e.Eid))
            {
                SafeRunOnUiThread(() =>
                {
                    ViewModel.EidWasScanned = true;
                    FindAnimal(false);
                });
            }
        }

        private void ProceedToAdd()
        {
            ViewModel.UpdateEvent();
            ReloadPage();
        }

        protected void ReloadPage()
        {
            // Order matters: restore the scope and defaults, push them into the UI, then recompute
            // button states, the scope view and the list.
            ViewModel.Scope = ViewModel.LastUsedScope;
            ViewModel.SetDefaults(false, false);
            ResetUIToViewModel();

            EnableOrDisableLookupAndNext();
            UpdateScopeView(TextBoxHasFocus);

            BindAddedAnimals();
        }

        protected override void SetUIState()
        {
            base.SetUIState();
            BindAddedAnimals();
        }

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                List<FindCowResult> alreadyAdded = new List<FindCowResult>
                {
                    FindCowResult.AlreadyAdded
                };

                // AlreadyAdded is appended after the base results, so it comes last in this list.
                return base.PrioritisedErrorResults.Concat(alreadyAdded).ToList();
            }
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            // AlreadyAdded and NotFound give dialogs that cannot be dismissed; HasFlag also
            // matches results that combine these flags with others.
            if (result.HasFlag(FindCowResult.AlreadyAdded)
                || result.HasFlag(FindCowResult.AlreadyAdded)
                || result.HasFlag(FindCowResult.NotFound))
            {
                return false;
            }

            return true;
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();

            // Also disables the two list buttons, which the base class does not cover.
            AddAnotherCow.Enabled = false;
            RemoveAll.Enabled = false;
        }
    }
}
