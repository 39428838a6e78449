/*
 * An abstract portrait Android screen that builds a checklist's list of animals. The user enters a
 * tag, birth ID, EID or AHB sequence, or scans an EID, and each successful find is added to the
 * view model's list, which a deletable list adapter shows. Initialise wires the view-model events,
 * the adapter and the buttons. OnResume reloads the animals on a thread-pool thread and subscribes
 * to the download-service sync events, and OnPause unsubscribes them. Removal, finishing and sync
 * notices all go through CurrentDialog. DisableInteraction and EnableInteraction bracket each
 * dialog, and DialogShownIsNotAutoDismissable makes scans be ignored while a removal or sync
 * dialog is open.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animals", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public abstract class GenericChecklistAnimalsActivity<T> : ChooseAnimalActivity<T> where T : GenericChecklistAnimalsViewModel
    {
        /// <summary>
        /// Stays false until the first SetUIState call. Until then ShouldAutofocusInput follows
        /// ShouldAutoFocusOnLoad instead of the focus remembered at pause.
        /// </summary>
        bool _hasInitialisedScopeKeyboard;

        /// <summary>
        /// Assigned in SetUpAnimalAdapter. BindAnimals calls SetData on it, so the adapter must
        /// exist before any binding.
        /// </summary>
        protected MindaListAdapter<ChecklistAnimalModel> _animalsAdapter;
        /// <summary>
        /// Holds the removal, finishing or sync dialog that is showing now. CloseDialog dismisses
        /// it and clears the field.
        /// </summary>
        protected AlertDialog CurrentDialog;

        protected abstract bool ShouldAutoFocusOnLoad { get; }

        protected override string TAG => $"{MobileAppConstants.TAG} {GetType().Name}";
        protected override Tab ApsTab => Tab.Summary;

        public override bool ShowAddFromGroupButton => true;

        protected View RemoveAddLayout => FindViewById(Resource.Id.remove_add_layout);
        protected Button AddAnimalButton => FindViewById<Button>(Resource.Id.lookup_button);
        protected Button RemoveAnimalsButton => FindViewById<Button>(Resource.Id.remove_all_button);
        protected ListView ChecklistAnimals => FindViewById<ListView>(Resource.Id.checklist_animals);

        public GenericChecklistAnimalsActivity() : base(Resource.Layout.ChecklistAnimals) { }

        /// <summary>
        /// Lets subclasses supply another layout. A call with no arguments binds to the
        /// parameterless constructor above, not to this optional parameter.
        /// </summary>
        public GenericChecklistAnimalsActivity(int layout = Resource.Layout.ChecklistAnimals) : base(layout)
        {
        }

        /// <summary>
        /// Captured from TextBoxHasFocus in OnPause, so after returning the input is refocused only
        /// if it had focus before leaving.
        /// </summary>
        private bool _textBoxFocusedBeforeNavigation { get; set; }
        protected override bool ShouldAutofocusInput
        {
            get
            {
                if (!_hasInitialisedScopeKeyboard)
                {
                    return ShouldAutoFocusOnLoad;
                }
                return _textBoxFocusedBeforeNavigation;
            }
        }

        /// <summary>
        /// LookupAnimal sets this to false before opening the animal view, so the reload in
        /// OnResume passes false to LoadAnimals when coming back.
        /// </summary>
        protected bool ShouldClearHistoryOnResume = true;

        public ChecklistSyncResponseViewModel SyncResponseViewModel { get; set; }

        /// <summary>
        /// Read once when the adapter is created; subclasses override it to show check marks on
        /// rows.
        /// </summary>
        protected virtual bool ShouldShowCheckMarks => false;

        protected override void Initialise()
        {
            IsSavedActivity = true;
            // Finish does not end this method, so after the error is logged the rest of Initialise
            // still runs.
            if (Session.CurrentChecklist == null)
            {
                LogHelper.Error(GetType().Name, "No checklist set");
                Finish();
            }

            // BindAnimals marshals its own work through SafeRunOnUiThread, so this handler works
            // whichever thread raises the event.
            ViewModel.AnimalsChanged += (s, e) => BindAnimals();
            ViewModel.ChecklistLoaded += (s, e) => SafeRunOnUiThread(() =>
            {
                FindViewById<TextView>(Resource.Id.checklist_name).Text = ViewModel.ChecklistName;
            });

            SetUpAnimalAdapter();

            UpdateActionButtons();

            base.Initialise();

            // An editor action in any identifier field takes the same guarded add path as the Add
            // button.
            Tag.EditorAction += (s, e) => AddAnimal();
            BirthIdSequence.EditorAction += (s, e) => AddAnimal();
            Eid.EditorAction += (s, e) => AddAnimal();
            AhbIdSequence.EditorAction += (s, e) => AddAnimal();
            Next.Visibility = ViewStates.Gone;

            AddAnimalButton.Click += (s, e) => AddAnimal();
            RemoveAnimalsButton.Click += RemoveAnimalsButton_Click;

            // Scrolling the list hides the soft keyboard.
            ChecklistAnimals.ScrollStateChanged += (s, e) => HideKeyboard(CurrentFocus);

            Done.Visibility = ViewStates.Visible;
            Done.Click += Done_Click;
            Done.Text = ViewModel.DoneText;

            HideKeyboard(CurrentFocus);
            ResetUIToViewModel();

            BindAnimals();
        }

        protected virtual void SetUpAnimalAdapter()
        {
            // The adapter reads the animals through a delegate, so each SetData sees the current
            // ViewModel.Animals rather than a list captured here.
            ChecklistAnimals.Adapter = _animalsAdapter = new ChecklistDeletableAnimalsListAdapter(this, () => this.ViewModel.Animals, ShouldShowCheckMarks);
            _animalsAdapter.CommandInvoked += (sender, e) =>
            {
                var adapter = _animalsAdapter as ChecklistDeletableAnimalsListAdapter;
                // Each row carries a lookup command, which opens the animal view, and a remove
                // command, which asks for confirmation first.
                if (e.Command == adapter.LookupCommand)
                {
                    LookupAnimal(e.Item.AnimalKey);
                }
                else if (e.Command == adapter.RemoveCommand)
                {
                    RemoveAnimal(e.Item);
                }
            };
        }

        /// <summary>
        /// Interaction is disabled and the dialog is marked not auto-dismissable, which makes
        /// FindScannedAnimal ignore scans, until the last callback restores both. Only the first
        /// callback removes the animal and then refreshes the list, the inputs and the UI state.
        /// </summary>
        private void RemoveAnimal(ChecklistAnimalModel animal)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            DialogShownIsNotAutoDismissable = true;
            CurrentDialog = DialogContentHelper.Build(ViewModel.RemoveAnimalDialog, this, (s, e) =>
            {
                ViewModel.RemoveAnimal(animal);
                BindAnimals();
                ResetUIToViewModel();
                SetUIState();
            }, null, () =>
            {
                EnableInteraction();
                DialogShownIsNotAutoDismissable = false;
            });
            CurrentDialog.Show();
        }

        /// <summary>
        /// Follows the same dialog pattern as RemoveAnimal but empties the whole list.
        /// </summary>
        private void RemoveAnimalsButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            DialogShownIsNotAutoDismissable = true;
            CurrentDialog = DialogContentHelper.Build(ViewModel.RemoveAllAnimalsDialog, this, (s, e) =>
            {
                ViewModel.RemoveAll();
                BindAnimals();
                ResetUIToViewModel();
                SetUIState();
            }, null, () =>
            {
                EnableInteraction();
                DialogShownIsNotAutoDismissable = false;
            });
             CurrentDialog.Show();
        }

        /// <summary>
        /// Worked cases: with empty fields, it saves if required and moves on. If the entry finds
        /// with no error, the user is asked about adding it first. If the primary error is
        /// AlreadyAdded, the animal is on the list already, so it finishes anyway. Any other error
        /// reruns FindAnimal so that error is shown, and Done stops.
        /// </summary>
        protected virtual void Done_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            // userEdited is passed to SetDefaults in OnResume, so clearing it here affects how
            // defaults are applied on the next resume.
            userEdited = false;
            if (!ViewModel.EmptyFields)
            {
                FindCowResult result = ViewModel.GetFindAnimalResult();
                FindCowResult? primaryResult = GetPrimaryErrorResult(result);

                if (primaryResult == null)
                {
                    ShowDialogForFinishing();
                    return;
                }
                else if (!FinishAnywayErrorResults.Contains(primaryResult.Value))
                {
                    FindAnimal(false);
                    return;
                }
            }

            if (ViewModel.ShouldSaveChecklist)
            {
                ViewModel.FinishChecklist();
            }

            GoToNextScreen();
        }

        /// <summary>
        /// Removes the three handlers that OnResume adds, so repeated resumes never stack
        /// subscriptions and no sync dialog is raised while paused.
        /// </summary>
        protected override void OnPause()
        {
            MindaApplication.DownloadService.EditedChecklistDownloaded -= UpdateChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload -= EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload -= EditedChecklistCompletedFromDownload;
            _textBoxFocusedBeforeNavigation = TextBoxHasFocus;
            base.OnPause();
        }

        protected override void SetUIState()
        {
            base.SetUIState();
            _hasInitialisedScopeKeyboard = true;
        }

        /// <summary>
        /// Shown when Done is pressed with an entry that finds cleanly. The first callback hides
        /// the keyboard and adds the entry through FindAnimal; the last one finishes the checklist
        /// and leaves the screen.
        /// </summary>
        private void ShowDialogForFinishing()
        {
            CurrentDialog = DialogContentHelper.Build(ViewModel.CheckAddAnimalsDialog, this, (s, e) => {
                HideKeyboard(CurrentFocus);
                FindAnimal(false);
            }, null, () =>
            {
                ViewModel.FinishChecklist();
                GoToNextScreen();
            });
            CurrentDialog.Show();
        }

        /// <summary>
        /// Built fresh on each get. AlreadyAdded is the only result that does not block finishing.
        /// </summary>
        protected List<FindCowResult> FinishAnywayErrorResults
        {
            get
            {
                return new List<FindCowResult>
                {
                    FindCowResult.AlreadyAdded
                };
            }
        }

        public override void ShowKeyboard(View pView)
        {
            // Forwards to the overload with a fixed second argument of 200.
            ShowKeyboard(pView, 200);
        }

        /// <summary>
        /// Passes the key as a string plus the Summary tab index to the animal view, and records a
        /// troubleshooting event before starting it.
        /// </summary>
        protected void LookupAnimal(int animalKey)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            ShouldClearHistoryOnResume = false;

            var result = new Intent(this, typeof(ViewAnimalActivity));
            result.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            result.PutExtra(MobileAppConstants.TAB_INDEX, (int)ApsTab);
            TroubleshootingSupportService.Instance.RecordEvent(
                EventCategory.Checklists,
                "Lookup animal row"
            );
            StartActivity(result);
        }

        /// <summary>
        /// Guarded by the Add button's enabled state, not by InteractionEnabled. Editor actions are
        /// therefore ignored whenever the button could not be pressed, for example while every
        /// identifier field is empty.
        /// </summary>
        private void AddAnimal()
        {
            if (!AddAnimalButton.Enabled)
            {
                return;
            }
            DisableInteraction();
            FindAnimal(false);
        }

        protected override void OnResume()
        {
            // Defaults are applied on the UI thread first. LoadAnimals then runs on a pool thread,
            // and the buttons are refreshed back on the UI thread once it returns.
            ViewModel.SetDefaults(true, userEdited);
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadAnimals(ShouldClearHistoryOnResume);
                SafeRunOnUiThread(() => UpdateActionButtons());
            });

            MindaApplication.DownloadService.EditedChecklistDownloaded += UpdateChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload += EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload += EditedChecklistCompletedFromDownload;
            base.OnResume();
        }

        /// <summary>
        /// Shows a non-cancelable notice at once while the view model merges the download on a pool
        /// thread; the two run concurrently. When the merge ends, the inputs and buttons are
        /// refreshed on the UI thread. Only the last callback is given, and it just clears the
        /// flag.
        /// </summary>
        private void UpdateChecklistFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                DialogShownIsNotAutoDismissable = true;
                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistUpdatedDialog, this, null, null, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                });
                 CurrentDialog.SetCancelable(false);
                 CurrentDialog.SetCanceledOnTouchOutside(false);
                 CurrentDialog.Show();
            });
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                ViewModel.UpdateChecklistFromDownload();
                SafeRunOnUiThread(() =>
                {
                    ResetUIToViewModel();
                    UpdateActionButtons();
                });
            });
        }

        /// <summary>
        /// Cancel and outside touches are disabled, so the user must choose. The first callback
        /// deletes the current checklist by its Id and returns home; the second undeletes it and
        /// stays here.
        /// </summary>
        private void EditedChecklistDeletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard(null);
                DialogShownIsNotAutoDismissable = true;
                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistDeletedDialog, this, (s, e) =>
                {
                    SyncResponseViewModel.DeleteChecklist(Session.CurrentChecklist.Id);
                    ClearToHome();
                }, (s, e) =>
                {
                    SyncResponseViewModel.UndeleteChecklist();
                }, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                });
                 CurrentDialog.SetCancelable(false);
                 CurrentDialog.SetCanceledOnTouchOutside(false);
                 CurrentDialog.Show();
            });
        }

        /// <summary>
        /// Confirming marks the checklist completed and returns home. Declining marks it not
        /// completed and reloads the animals, passing true as the extra argument.
        /// </summary>
        private void EditedChecklistCompletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard(null);
                DialogShownIsNotAutoDismissable = true;
                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistCompletedDialog, this, (s, e) =>
                {
                    SyncResponseViewModel.MarkCompletedChecklistFromSync(true);
                    ClearToHome();
                }, (s, e) =>
                {
                    SyncResponseViewModel.MarkCompletedChecklistFromSync(false);
                    ViewModel.LoadAnimals(ShouldClearHistoryOnResume, true);
                }, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                });
                 CurrentDialog.SetCancelable(false);
                 CurrentDialog.SetCanceledOnTouchOutside(false);
                 CurrentDialog.Show();
            });
        }

        /// <summary>
        /// Also disables Add and Remove all, which the base class does not manage.
        /// </summary>
        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            AddAnimalButton.Enabled = false;
            RemoveAnimalsButton.Enabled = false;
        }

        /// <summary>
        /// Recomputes the button states from the view model instead of simply enabling them.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateActionButtons();
        }

        protected override void EnableOrDisableLookupAndNext()
        {
            base.EnableOrDisableLookupAndNext();
            // Add is enabled only when some identifier is entered and interaction is allowed.
            AddAnimalButton.Enabled = !ViewModel.EmptyFields && InteractionEnabled;
        }

        private void UpdateActionButtons()
        {
            RemoveAnimalsButton.Text = ViewModel.RemoveButtonText;
            // An empty list keeps Remove all disabled even while interaction is enabled.
            RemoveAnimalsButton.Enabled = ViewModel.Animals.Count > 0 && InteractionEnabled;
            AddAnimalButton.Enabled = !ViewModel.EmptyFields && InteractionEnabled;
        }

        /// <summary>
        /// Until HasLoadedAnimals is true, the progress view is shown instead of the content. The
        /// count and the no-animals text are updated in both cases.
        /// </summary>
        private void BindAnimals()
        {
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.HasLoadedAnimals)
                {
                    _animalsAdapter.SetData();

                    FindViewById(Resource.Id.checklist_progress).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.checklist_content).Visibility = ViewStates.Visible;

                    UpdateActionButtons();
                    FindViewById<TextView>(Resource.Id.no_animals_text).Text = ViewModel.NoAnimalsMessage;
                    // The no-animals message is visible only when the list is empty, for example
                    // right after Remove all.
                    FindViewById(Resource.Id.no_animals_text).Visibility = ViewModel.Animals.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                }
                else
                {
                    FindViewById(Resource.Id.checklist_progress).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.checklist_content).Visibility = ViewStates.Gone;
                }

                FindViewById<TextView>(Resource.Id.checklist_count).Text = ViewModel.AnimalCountDisplay;
                FindViewById<TextView>(Resource.Id.no_animals_text).Text = ViewModel.NoAnimalsMessage;
            });
        }

        protected override void EidScanned(object sender, Core.Events.EidScannedEventArgs e)
        {
            // Acts only when DidPerformScan accepts the EID. The lookup is then moved onto the UI
            // thread.
            if (DidPerformScan(e.Eid))
                SafeRunOnUiThread(() => FindScannedAnimal());
        }

        /// <summary>
        /// Appends AlreadyAdded after the base entries, so GetPrimaryErrorResult can report a
        /// duplicate on this screen.
        /// </summary>
        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                var localResults = new List<FindCowResult>
                {
                    FindCowResult.AlreadyAdded,
                };
                return base.PrioritisedErrorResults.Concat(localResults).ToList();
            }
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            // HasFlag matches combined values too, so any result containing AlreadyAdded or
            // NotFound gives a dialog that is not dismissable.
            if (result.HasFlag(FindCowResult.AlreadyAdded) || result.HasFlag(FindCowResult.AlreadyAdded) || result.HasFlag(FindCowResult.NotFound))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Once the base class has saved the find, the animal joins the checklist and the inputs
        /// reset for the next entry.
        /// </summary>
        protected override void SaveAnimalToEvent()
        {
            base.SaveAnimalToEvent();
            ProceedToAdd();
        }

        private void ProceedToAdd()
        {
            ViewModel.Add(ViewModel.Animal);
            // Keeps the last used scope and resets the other fields through SetDefaults(false,
            // false), so consecutive entries share a scope.
            ViewModel.Scope = ViewModel.LastUsedScope;
            ViewModel.SetDefaults(false, false);
            ResetUIToViewModel();
            EnableOrDisableLookupAndNext();
            UpdateScopeView(TextBoxHasFocus);
            BindAnimals();
        }

        protected void CloseDialog()
        {
            // A find-animal dialog takes precedence: when one is set, it replaces CurrentDialog
            // and is the dialog that gets dismissed.
            if (FindAnimalDialog != null)
            {
                CurrentDialog = FindAnimalDialog;
            }

            if (CurrentDialog != null)
            {
                CurrentDialog.Dismiss();
                CurrentDialog = null;
            }
        }

        private void FindScannedAnimal()
        {
            // Scans are ignored while a removal or sync dialog is up. Otherwise EidWasScanned is
            // set before the shared FindAnimal path runs.
            if (DialogShownIsNotAutoDismissable)
            {
                return;
            }

            ViewModel.EidWasScanned = true;
            FindAnimal(false);
        }
    }
}
