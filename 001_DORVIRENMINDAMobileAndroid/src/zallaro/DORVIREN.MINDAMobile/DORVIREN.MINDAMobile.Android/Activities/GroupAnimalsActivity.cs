/*
 * Screen for viewing and editing the animals in one group. It finds animals by tag, birth ID, EID
 * or AHB ID through the inherited lookup flow and adds them to the view model's list, and it lets
 * the user select animals and remove them. Animals load on a thread-pool thread in OnResume, and
 * the AnimalsChanged and GroupLoaded events bring the results back to the UI thread. Done, Back
 * and Home check for unsaved changes and either discard the group or finish it before leaving.
 * DisableInteraction and UpdateActionButtons together keep the add, remove and select-all controls
 * in step with the view model's selection and input state.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Android.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

#endregion

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Declaring Orientation as a handled configuration change means a rotation does not recreate
    /// the activity, and the screen is locked to portrait in any case.
    /// </summary>
    [Activity(Label = "Group animals", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class GroupAnimalsActivity : ChooseAnimalActivity<ManageGroupAnimalsViewModel>
    {
        /// <summary>
        /// With the format string, the tag is the shared app tag, then one space, then
        /// "GroupAnimalsActivity".
        /// </summary>
        protected override string TAG => string.Format("{0} {1}", MobileAppConstants.TAG, "GroupAnimalsActivity");

        private GroupAnimalsListAdapter _animalsAdapter;
        /// <summary>
        /// Set to true only while UpdateActionButtons writes the checkbox state, so the
        /// CheckedChange handler does not toggle the selection a second time.
        /// </summary>
        private bool _ignoreSelectAllCheckChanged;
        /// <summary>
        /// LookupAnimal sets this to false, so the next OnResume reloads animals without clearing
        /// history; OnResume then resets it to true.
        /// </summary>
        private bool _shouldClearHistory = true;
        /// <summary>
        /// OnPause captures this and the flag below, and SetUIState uses them to put focus back on
        /// the same text box after returning.
        /// </summary>
        private EditText? _lastFocusedTextBox;
        private bool _textBoxFocusedBeforeNavigation;

        protected override Tab ApsTab => Tab.Summary;

        public View RemoveAddLayout => FindViewById(Resource.Id.removeAddLayout);

        public Button? AddAnimalButton => FindViewById<Button>(Resource.Id.addAnimal_button);
        public Button? RemoveAnimalsButton => FindViewById<Button>(Resource.Id.removeButton);
        public LinearLayout? SelectAllView => FindViewById<LinearLayout>(Resource.Id.selectAllAnimalsLayout);
        public TextView? SelectAllText => FindViewById<TextView>(Resource.Id.selectAllAnimalsText);
        public CheckBox? SelectAllCheckbox => FindViewById<CheckBox>(Resource.Id.selectAllCheckBox);
        public ListView? GroupAnimals => FindViewById<ListView>(Resource.Id.grouped_animals_list);

        public GroupAnimalsActivity() : base(Resource.Layout.ChooseGroupOfAnimalsLayout)
        {
        }

        public override string LookupTrackingLabel => "Group animals";

        protected override void Initialise()
        {
            if (ViewModel.GroupId == Guid.Empty)
            {
                LogHelper.Error("GroupAnimalsActivity", "No group id set");
                Finish();
            }
            ViewModel.AnimalsChanged += (s, e) => BindAnimals();
            ViewModel.GroupLoaded += ViewModel_GroupLoaded;

            // The adapter gets a delegate rather than a list, so each SetData call reads the
            // current ViewModel.Animals.
            GroupAnimals!.Adapter = _animalsAdapter = new GroupAnimalsListAdapter(this, () => ViewModel.Animals, ViewModel.IsEditing);
            _animalsAdapter.CommandInvoked += AnimalsAdapter_CommandInvoked;

            // Runs before base.Initialise, so the remove and select-all controls show the view
            // model's state from the start.
            UpdateActionButtons();

            base.Initialise();

            // Pressing the editor action on any identifier field adds the animal; AddAnimal
            // ignores it unless editing is on and the add button is enabled.
            Tag.EditorAction += (s, e) => AddAnimal();
            BirthIdSequence.EditorAction += (s, e) => AddAnimal();
            Eid.EditorAction += (s, e) => AddAnimal();
            AhbIdSequence.EditorAction += (s, e) => AddAnimal();
            Next.Visibility = ViewStates.Gone;

            AddAnimalButton!.Click += (s, e) => AddAnimal();
            RemoveAnimalsButton!.Click += RemoveAnimalsButton_Click;

            SelectAllView!.Click += SelectAll_Click;
            // Both the row click and the checkbox change go to one handler, which toggles from the
            // view model's state rather than from the checkbox value.
            SelectAllCheckbox!.CheckedChange += SelectAll_Click;

            // Scrolling the list hides the soft keyboard.
            GroupAnimals!.ScrollStateChanged += (s, e) => HideKeyboard(CurrentFocus);

            if (ViewModel.IsEditing)
            {
                Done.Visibility = ViewStates.Visible;
                Done.Click += Done_Click;
                Done.Text = ViewModel.DoneText;

                RemoveAddLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                Done.Visibility = ViewStates.Gone;

                RemoveAddLayout.Visibility = ViewStates.Gone;
            }

            // Only in Edit mode is the base home handler swapped for this class's handler, which
            // asks before discarding unsaved changes.
            if (ViewModel.Mode == GroupAnimalScreenMode.Edit)
            {
                HomeNavigationButton.Click -= base.HomeNavigation_Click;
                HomeNavigationButton.Click += this.HomeNavigation_Click;
                HomeNavigationText.Enabled = true;
                HomeNavigationText.Click -= base.HomeNavigation_Click;
                HomeNavigationText.Click += this.HomeNavigation_Click;
            }

            HideKeyboard(CurrentFocus);
            ResetUIToViewModel();
            BindAnimals();
        }

        /// <summary>
        /// May be raised off the UI thread, so the view updates are marshalled with
        /// SafeRunOnUiThread.
        /// </summary>
        private void ViewModel_GroupLoaded(object sender, EventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                this.FindViewById<TextView>(Resource.Id.groupName).Text = ViewModel.GroupName;
                this.FindViewById<ImageView>(Resource.Id.groupImage).SetImageResource(IconHelper.GetImageResource(ViewModel.GroupType));
            });
        }

        private void HomeNavigation_Click(object sender, EventArgs e)
        {
            if (InteractionEnabled && ViewModel.Mode == GroupAnimalScreenMode.Edit)
            {
                // With unsaved changes, confirming discards the changes and clears the session
                // group, and cancelling only re-enables interaction; without changes it leaves at
                // once.
                if (ViewModel.HaveUnsavedChanges)
                {
                    SafeRunOnUiThread(() =>
                    {
                        DialogContentHelper.Build(HomeDiscardViewModel.NavigateHomeDeleteConfirmationDialog, this, (s, a) =>
                        {
                            HomeDiscardViewModel.LogUserConfirmedNavigateHomeDeleteFromDialog("Home Navigation");
                            DisableInteraction();
                            Settings.CurrentSection = MindaSection.Groups;
                            Session.ForceHomeNavigationDiscard = false;
                            if (Session.CurrentGroupId != null)
                            {
                                ViewModel.DiscardChanges();
                                ViewModel.ClearGroupFromSession();
                                Finish();
                            }
                        }, null, () =>
                        {
                            EnableInteraction();
                        }).Show();
                    });
                }
                else
                {
                    Settings.CurrentSection = MindaSection.Groups;
                    Session.ForceHomeNavigationDiscard = false;
                    this.Finish();
                }
            }
        }
        private void AnimalsAdapter_CommandInvoked(object sender, CommandEventArgs<GroupAnimalModel> e)
        {
            // The adapter reports two commands: lookup opens the animal's detail screen, and
            // select only refreshes the button states.
            if (e.Command == _animalsAdapter.LookupCommand)
            {
                LookupAnimal(e.Item.AnimalKey);
            }
            else if (e.Command == _animalsAdapter.SelectCommand)
            {
                UpdateActionButtons();
            }
        }

        protected override void OnPause()
        {
            // Unsubscribes here the download handler that OnResume subscribes, under the same Mode
            // check, so each subscription is matched by one removal.
            if (ViewModel.Mode != GroupAnimalScreenMode.Create)
            {
                MindaApplication.DownloadService.EditedGroupDownloaded -= ViewModel.UpdateGroupFromDownload;
            }
            _textBoxFocusedBeforeNavigation = this.TextBoxHasFocus;
            _lastFocusedTextBox = this.CurrentFocus as EditText;
            base.OnPause();
        }

        private void RemoveAnimalsButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;

            DisableInteraction();

            DialogContentHelper.Build(ViewModel.MakeRemoveAnimalsDialog(), this, (s, e) =>
            {
                ViewModel.DeleteSelected();
                Back.Text = ViewModel.BackText;
                BindAnimals();
                ResetUIToViewModel();
                SetUIState();
            }, null, () => EnableInteraction()).Show();
        }

        private void SelectAll_Click(object sender, EventArgs e)
        {
            if (!_ignoreSelectAllCheckChanged)
            {
                ViewModel.SetAllFilteredAnimalsSelected(!ViewModel.AllFilteredAnimalsSelected);
                UpdateActionButtons();
                _animalsAdapter.SetData();
            }
        }

        private void Done_Click(object sender, EventArgs e)
        {
            // Read before DisableInteraction, which sets this button to disabled; the value tells
            // whether an identifier is still entered.
            var enableAddAnimal = AddAnimalButton.Enabled;
            if (!InteractionEnabled) return;
            DisableInteraction();

            userEdited = false;
            // When an identifier is entered: with no error, ask whether to add it; with an error
            // other than NotFound, run FindAnimal to show that error. NotFound falls through, so
            // an unknown ID is dropped and the group is finished.
            if (enableAddAnimal)
            {
                FindCowResult result = ViewModel.GetFindAnimalResult();
                var errorResult = GetPrimaryErrorResult(result);

                if (errorResult == null || !FinishAnywayErrorResults.Contains(errorResult.Value))
                {
                    if (errorResult == null)
                    {
                        ShowDialogForFinishing();
                    }
                    else
                    {
                        FindAnimal(false);
                    }
                    return;
                }
            }

            GoToNextScreen();
        }

        protected override void GoToNextScreen()
        {
            // ClearTop brings an existing HomeActivity to the front and closes the activities
            // above it.
            ViewModel.FinishGroup();

            Intent intent = new Intent(ApplicationContext, typeof(HomeActivity));

            intent.AddFlags(ActivityFlags.ClearTop);

            this.StartActivity(intent);
        }

        private void ShowDialogForFinishing()
        {
            // The positive button adds the entered animal through FindAnimal(true), the negative
            // button finishes the group without it, and dismissal re-enables interaction.
            DialogContentHelper.Build(ViewModel.CheckAddAnimalsDialog, this,
                (s, e) =>
                {
                    HideKeyboard(CurrentFocus);
                    FindAnimal(true);
                },
                (s, e) => { GoToNextScreen(); },
                () => EnableInteraction()).Show();
        }

        /// <summary>
        /// A new list is built on each access; a primary error found in it does not block finishing
        /// from Done.
        /// </summary>
        protected List<FindCowResult> FinishAnywayErrorResults => new List<FindCowResult>()
        {
            FindCowResult.NotFound
        };


        protected override void BackButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            // With unsaved changes, confirming discards them, clears the session group and closes
            // the screen. Otherwise the session group is cleared in every mode except Create, and
            // base handling follows.
            if (ViewModel.HaveUnsavedChanges)
            {
                DialogContentHelper.Build(ViewModel.DiscardDialog, this, (s, e) =>
                {
                    ViewModel.DiscardChanges();
                    ViewModel.ClearGroupFromSession();
                    Finish();
                }, null, () => EnableInteraction()).Show();
            }
            else
            {
                if (ViewModel.Mode != GroupAnimalScreenMode.Create)
                {
                    ViewModel.ClearGroupFromSession();
                }
                base.BackButton_Click(sender, args);
            }
        }

        protected override void CowIdentifierChanged(object sender, EventArgs e)
        {
            base.CowIdentifierChanged(sender, e);
            // Re-filters the animal list after each change to an identifier field; the filtered
            // set is what select-all acts on.
            ViewModel.Filter(false);
        }

        protected override void ScopeChanged()
        {
            base.ScopeChanged();

            // Resets the input defaults after a scope change and then pushes them into the fields.
            ViewModel.SetDefaults(true, false);
            ResetUIToViewModel();
        }

        public override void ShowKeyboard(View pView)
        {
            // Always goes to the two-argument overload with a fixed 200.
            ShowKeyboard(pView, 200);
        }

        private void LookupAnimal(int animalKey)
        {
            if (!InteractionEnabled) return;

            DisableInteraction();

            // The detail screen is a forward navigation, so the reload on return keeps history
            // (see _shouldClearHistory).
            _shouldClearHistory = false;

            Intent intent = new Intent(this, typeof(ViewAnimalActivity));
            intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)ApsTab);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Lookup animal row");

            StartActivity(intent);
        }

        private void AddAnimal()
        {
            if (!ViewModel.IsEditing || !AddAnimalButton.Enabled) return;
            DisableInteraction();
            FindAnimal(false);
        }

        protected override void OnResume()
        {
            // Copied into a local first, because the field is reset to true below before the
            // queued work item may run; the lambda must see the value from before the reset.
            var shouldClearHistory = _shouldClearHistory;
            ThreadPool.QueueUserWorkItem(w => ViewModel.LoadAnimals(shouldClearHistory));

            if (ViewModel.Mode != GroupAnimalScreenMode.Create)
            {
                // Applies any pending downloaded update once now, then subscribes for later ones;
                // OnPause removes the subscription.
                ViewModel.UpdateGroupFromDownload();
                MindaApplication.DownloadService.EditedGroupDownloaded += ViewModel.UpdateGroupFromDownload;
            }

            _shouldClearHistory = true;

            Back.Text = ViewModel.BackText;

            // Create and Edit modes force the discard option to show, and ViewOnly forces it to
            // hide.
            ForceShowDiscard = Session.CurrentGroupMode == GroupAnimalScreenMode.Create || Session.CurrentGroupMode == GroupAnimalScreenMode.Edit;
            ForceHideDiscard = Session.CurrentGroupMode == GroupAnimalScreenMode.ViewOnly;

            base.OnResume();
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            // On top of the base disabling, the group-specific controls are disabled;
            // EnableInteractionInternal restores them through UpdateActionButtons.
            AddAnimalButton.Enabled = false;
            RemoveAnimalsButton.Enabled = false;
            SelectAllView.Enabled = false;
            SelectAllCheckbox.Enabled = false;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateActionButtons();
        }

        protected override void EnableOrDisableLookupAndNext()
        {
            base.EnableOrDisableLookupAndNext();

            // Adding needs interaction on and at least one filled identifier field.
            AddAnimalButton.Enabled = InteractionEnabled && !ViewModel.EmptyFields;
        }

        private void UpdateActionButtons()
        {
            RemoveAnimalsButton.Text = ViewModel.RemoveButtonText;
            // Remove is enabled only when at least one animal is selected; select-all is enabled
            // only when the list is not empty.
            RemoveAnimalsButton.Enabled = ViewModel.AnimalsSelected > 0;

            SelectAllCheckbox.Enabled = ViewModel.Animals.Count > 0;

            var selectAllTextColorResource = ViewModel.Animals.Count > 0 ? Resource.Color.black : Resource.Color.dark_grey;

            SelectAllText.Text = ViewModel.SelectAllText;
            SelectAllText.SetTextColor(this.Resources.GetColor(selectAllTextColorResource));

            // Guards the programmatic Checked assignment so SelectAll_Click does not treat it as a
            // user toggle.
            _ignoreSelectAllCheckChanged = true;
            SelectAllCheckbox.Checked = ViewModel.AllFilteredAnimalsSelected;
            _ignoreSelectAllCheckChanged = false;
        }

        private void BindAnimals()
        {
            // Marshalled to the UI thread because AnimalsChanged can be raised by LoadAnimals on
            // the thread pool.
            SafeRunOnUiThread(() =>
            {
                // The spinner stays until the view model reports the animals loaded; after that
                // the list is shown, and the "no animals" text appears only when the list is
                // empty.
                if (ViewModel.HasLoadedAnimals)
                {
                    _animalsAdapter.SetData();

                    FindViewById(Resource.Id.animals_loading_spinner).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.animals_list_layout).Visibility = ViewStates.Visible;

                    UpdateActionButtons();

                    this.FindViewById<TextView>(Resource.Id.no_animals_text).Text = ViewModel.NoAnimalsMessage;
                    FindViewById(Resource.Id.no_animals_text).Visibility = ViewModel.Animals.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                }
                else
                {
                    FindViewById(Resource.Id.animals_loading_spinner).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.animals_list_layout).Visibility = ViewStates.Gone;
                }
                // The count and message update in both branches, including while loading.
                this.FindViewById<TextView>(Resource.Id.numberOfAnimals).Text = ViewModel.AnimalCountDisplay;
                this.FindViewById<TextView>(Resource.Id.no_animals_text).Text = ViewModel.NoAnimalsMessage;
            });
        }

        protected override void SetUIState()
        {
            base.SetUIState();
            if (_textBoxFocusedBeforeNavigation)
            {
                FocusTextbox(this._lastFocusedTextBox);
            }
        }

        protected override void EidScanned(object sender, Core.Events.EidScannedEventArgs e)
        {
            // Outside editing the scan is handled by the base lookup behaviour; while editing, a
            // scan that DidPerformScan accepts starts a find-and-add on the UI thread.
            if (!ViewModel.IsEditing)
            {
                base.EidScanned(sender, e);
                return;
            }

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
                // Appends NotFound after the base list, giving this screen one more error result
                // to rank.
                List<FindCowResult> groupErrors = new List<FindCowResult>() { FindCowResult.NotFound };
                return base.PrioritisedErrorResults.Concat(groupErrors).ToList();
            }
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            if (result.HasFlag(FindCowResult.AlreadyAdded) ||
                result.HasFlag(FindCowResult.AlreadyAdded) ||
                result.HasFlag(FindCowResult.AlreadyAdded))
            {
                return false;
            }

            return true;
        }

        protected override void SaveAnimalToEvent()
        {
            // After base saving, the found animal goes into the group and the inputs are reset for
            // the next entry.
            base.SaveAnimalToEvent();

            ProceedToAdd();
        }

        private void ProceedToAdd()
        {
            ViewModel.Add(ViewModel.Animal);
            // Returns to the last used scope and clears the inputs, then refreshes the fields, the
            // add button, the scope view (keeping focus state) and the list.
            ViewModel.Scope = ViewModel.LastUsedScope;
            ViewModel.SetDefaults(false, false);
            ResetUIToViewModel();
            EnableOrDisableLookupAndNext();
            UpdateScopeView(this.TextBoxHasFocus);

            BindAnimals();

            Back.Text = ViewModel.BackText;
        }

        /// <summary>
        /// Only a new group focuses the input automatically; inputs are never reloaded on resume,
        /// so entered text survives navigation.
        /// </summary>
        protected override bool ShouldAutofocusInput => ViewModel.Mode == GroupAnimalScreenMode.Create;

        protected override bool ShouldReloadInputsOnResume => false;
    }
}
