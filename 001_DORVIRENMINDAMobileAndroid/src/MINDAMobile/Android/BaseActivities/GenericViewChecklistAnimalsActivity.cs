/*
 * Base Android screen for viewing a checklist's animals, filtering them and checking or unchecking
 * them by EID scan. Initialise wires view-model events to BindAnimals and the header, asks the
 * subclass to build the adapter, then hooks up the search box and the show-checked switch.
 * OnResume loads animals and subscribes to the download service's checklist events, which OnPause
 * unsubscribes. Each scan goes through the view model, and the ScanResult picks either a dialog or
 * a direct toggle. CurrentDialog holds the open dialog, DialogShownIsNotAutoDismissable blocks
 * scans while some dialogs await an answer, and ListScrollItem carries the row to scroll back to
 * after a rebind.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using Environment = System.Environment;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Orientation changes are declared handled and the screen is fixed to portrait, so rotation
    /// does not recreate the activity; AdjustNothing stops the soft keyboard from resizing the
    /// layout.
    /// </summary>
    [Activity(Label = "View checklist", WindowSoftInputMode = SoftInput.AdjustNothing, ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public abstract class GenericViewChecklistAnimalsActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Supplied by the subclass; used in TAG and as the log area when no checklist is set.
        /// </summary>
        protected abstract string Area { get; }

        protected readonly ApplicationSession _session = IoC.Get<ApplicationSession>();

        public GenericViewChecklistAnimalsActivity(int layout) : base(layout) { }

        /// <summary>
        /// Declared with new, so code typed as the base activity still reads the base TAG; only
        /// code typed as this class gets the Area-suffixed tag.
        /// </summary>
        protected new virtual string TAG => $"{MobileAppConstants.TAG} {Area}";

        protected override Tab ApsTab => Tab.Summary;

        public ListView ChecklistAnimals => FindViewById<ListView>(Resource.Id._MainMenu_ChecklistAnimals);

        public TextView Title => FindViewById<TextView>(Resource.Id.TItle);

        protected EditText SearchBox => base.FindViewById<EditText>(Resource.Id._viewChecklistAnimalsSearchBox);

        protected Switch ShowCheckedSwitch => base.FindViewById<Switch>(Resource.Id._viewChecklistAnimalsShowCheckedSwitch);

        protected View ShowCheckedSwitchButton => FindViewById(Resource.Id.ShowCheckedLayout);

        protected override string ScreenTitle => ViewModel.Title;

        protected override bool ShowAnimalHeader => false;

        protected override bool ShowWandStatusBanner => true;

        /// <summary>
        /// Row to restore after the next BindAnimals. ScrollToSelectedRow clears it only once the
        /// animal is found in the shown list, so it stays pending otherwise.
        /// </summary>
        protected ChecklistAnimalModel ListScrollItem;

        protected MindaListAdapter<ChecklistAnimalModel> _animalsAdapter;

        /// <summary>
        /// Set in OnPause so OnResume can refocus the search box and reopen the keyboard after
        /// returning from another screen.
        /// </summary>
        private bool _textBoxFocusedBeforeNavigation;

        /// <summary>
        /// Only one dialog is tracked; CloseDialog dismisses and nulls it before each new dialog is
        /// assigned here.
        /// </summary>
        protected AlertDialog CurrentDialog;

        /// <summary>
        /// While true, EidScanned drops scans. It is set when a dialog needing an explicit answer
        /// is shown and cleared by that dialog's final callback.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; set; }

        protected abstract void SetupExtraNavigationButtons();

        protected abstract void SetupAnimalsAdapter();

        /// <summary>
        /// Subclass returns the adapter position of the top visible row; GetListScrollPosition
        /// turns it into a model.
        /// </summary>
        protected abstract int GetTopViewAdapterPosition();

        /// <summary>
        /// Prefix for troubleshooting events, taken from the current checklist's type description.
        /// </summary>
        private string AnalyticsPrefix { get { return _session.CurrentChecklist.Type.Description(); } }

        public GenericViewChecklistAnimalsViewModel ViewModel { get; protected set; }
        public ChecklistSyncResponseViewModel SyncResponseViewModel { get; set; }

        protected bool ShouldAutofocusInput { get { return true; } }

        protected bool CanNext { get { return ViewModel.CanNext; } }

        protected bool ShouldReloadInputsOnResume { get { return false; } }

        protected override void Initialise()
        {
            // With no checklist in the session, the error is logged and Finish is called.
            if (Session.CurrentChecklist == null)
            {
                LogHelper.Error(Area, "No checklist set");
                Finish();
            }

            base.Initialise();

            // AnimalsChanged rebinds the whole list, while ChecksChanged only refreshes the
            // empty-list message.
            ViewModel.AnimalsChanged += (s, e) => BindAnimals();
            ViewModel.ChecksChanged += delegate { UpdateNoAnimalsText(); };

            // Header updates are marshalled to the UI thread. An empty description hides the
            // description view; otherwise it is shown with the text.
            ViewModel.ChecklistLoaded += (s, e) => SafeRunOnUiThread(() =>
            {
                if (ViewModel.ChecklistDescription == string.Empty)
                {
                    FindViewById<TextView>(Resource.Id._viewChecklistAnimalsTitle).Text = ViewModel.ChecklistName;
                    FindViewById<TextView>(Resource.Id._viewChecklistAnimalsDescription).Visibility = ViewStates.Gone;
                }
                else
                {
                    FindViewById<TextView>(Resource.Id._viewChecklistAnimalsTitle).Text = ViewModel.ChecklistName;
                    FindViewById<TextView>(Resource.Id._viewChecklistAnimalsDescription).Visibility = ViewStates.Visible;
                    FindViewById<TextView>(Resource.Id._viewChecklistAnimalsDescription).Text = ViewModel.ChecklistDescription;
                }
            });

            // The adapter must exist before BindAnimals at the end of this method and before
            // GetListScrollPosition reads its Count.
            SetupAnimalsAdapter();
            ChecklistAnimals.ScrollStateChanged += (s, e) =>
            {
                // Always dismiss the keyboard on scroll change
                HideKeyboard(CurrentFocus);
            };

            // Next is hidden and Done shown instead; Done's handler comes from the subclass.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += Done_Click;
            Done.Text = ViewModel.DoneText;

            UpdateActionButtons();

            SetupExtraNavigationButtons();

            SearchBox.TextChanged += Search_TextChanged;

            // Wrapping the hint in two small tags makes Html.FromHtml render it at a reduced size.
            SearchBox.HintFormatted = Html.FromHtml("<small><small> Search animals </small></small>");

            // The checked state is restored before CheckedChange is subscribed, so setting it here
            // does not trigger a rebind.
            ShowCheckedSwitch.Checked = ViewModel.IsShowCheckedSwitchOn;
            // Tapping the surrounding layout toggles the switch, which raises CheckedChange just
            // like tapping the switch itself.
            ShowCheckedSwitchButton.Click += ShowCheckedSwitchButton_Click;
            ShowCheckedSwitch.CheckedChange += ShowCheckedSwitch_CheckedChange;

            HideKeyboard(CurrentFocus);

            BindAnimals();
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change copies the box text into the view model and reruns its filter.
            ViewModel.FilterText = SearchBox.Text;
            ViewModel.Filter(false, false);
        }

        private void ShowCheckedSwitchButton_Click(object sender, EventArgs e)
        {
            ShowCheckedSwitch.Toggle();
        }

        private void ShowCheckedSwitch_CheckedChange(object sender, EventArgs e)
        {
            // The top row is captured before the switch changes the list, so BindAnimals can
            // scroll back to that animal.
            GetListScrollPosition();

            ViewModel.IsShowCheckedSwitchOn = ShowCheckedSwitch.Checked;

            BindAnimals();
        }

        protected void GetListScrollPosition()
        {
            // Skipped on an empty adapter, where there is no top row to resolve.
            if (_animalsAdapter.Count > 0)
                ListScrollItem = ViewModel.GetListScrollPosition(GetTopViewAdapterPosition());
        }

        protected virtual void UpdateActionButtons()
        {
            FindViewById<TextView>(Resource.Id._viewChecklistAnimalsChecklistCount).Text = ViewModel.AnimalCountDisplay;
        }

        protected override void OnResume()
        {
            // LookupAnimal disables interaction before starting ViewAnimalActivity, so returning
            // to this screen must re-enable it here.
            ChangingActivity = false;
            EnableInteraction();

            // Until the first load completes, the spinner shows; BindAnimals hides it once
            // HasLoadedAnimals is true.
            if (!ViewModel.HasLoadedAnimals)
            {
                FindViewById(Resource.Id._ChecklistAnimals_Progress).Visibility = ViewStates.Visible;
            }

            LoadAnimals();

            if (_textBoxFocusedBeforeNavigation) FocusTextbox(SearchBox);

            // Subscribed only while resumed and removed in OnPause, so sync events arriving while
            // paused do not reach this screen. The three pairs must stay matched.
            MindaApplication.DownloadService.EditedChecklistDownloaded += UpdateUseChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload += EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload += EditedChecklistCompletedFromDownload;

            base.OnResume();
        }

        protected abstract void LoadAnimals();

        protected override void OnPause()
        {
            MindaApplication.DownloadService.EditedChecklistDownloaded -= UpdateUseChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload -= EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload -= EditedChecklistCompletedFromDownload;

            // Focus is recorded before HideKeyboard runs.
            _textBoxFocusedBeforeNavigation = TextBoxHasFocus;
            HideKeyboard(CurrentFocus);
            base.OnPause();
        }

        private void UpdateUseChecklistFromDownload()
        {
            // Shows the non-cancelable "updated" dialog on the UI thread. Separately, the
            // checklist is reloaded on a thread-pool thread and the count label is refreshed
            // afterwards; the two run independently.
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                DialogShownIsNotAutoDismissable = true;
                CurrentDialog = SyncResponseViewModel.ChecklistUpdatedDialog.Build(this, null, null, () => { DialogShownIsNotAutoDismissable = false; });
                // Back and outside taps cannot dismiss it, so only the dialog's own final callback
                // clears the scan-blocking flag.
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });

            ThreadPool.QueueUserWorkItem(_ =>
            {
                ViewModel.UpdateUseChecklistFromDownload();

                SafeRunOnUiThread(() =>
                {
                    UpdateActionButtons();
                });
            });
        }

        private void EditedChecklistCompletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard();
                DialogShownIsNotAutoDismissable = true;
                // Yes marks the checklist completed from sync and goes home; No marks it not
                // completed and reloads the checklist from the download.
                CurrentDialog = SyncResponseViewModel.ChecklistCompletedDialog.Build(this,
                    (s, e) =>
                    {
                        SyncResponseViewModel.MarkCompletedChecklistFromSync(true);
                        GoHome();
                    },
                    (s, e) =>
                    {
                        SyncResponseViewModel.MarkCompletedChecklistFromSync(false);
                        ViewModel.UpdateUseChecklistFromDownload();
                    },
                    () => { DialogShownIsNotAutoDismissable = false; });
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });
        }

        private void EditedChecklistDeletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                CloseDialog();
                HideKeyboard();
                DialogShownIsNotAutoDismissable = true;
                // Confirming deletes the current checklist by Id and goes home; the other answer
                // undeletes it.
                CurrentDialog = SyncResponseViewModel.ChecklistDeletedDialog.Build(this,
                    (s, e) =>
                    {
                        SyncResponseViewModel.DeleteChecklist(Session.CurrentChecklist.Id);
                        GoHome();
                    },
                    (s, e) => { SyncResponseViewModel.UndeleteChecklist(); },
                    () => { DialogShownIsNotAutoDismissable = false; });
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });
        }

        protected void GoHome()
        {
            // Clears the session checklist before clearing the activity stack back to home.
            ViewModel.ClearChecklistFromSession();
            ClearToHome();
        }

        protected virtual void LookupAnimal(int animalKey)
        {
            // The InteractionEnabled guard stops repeated taps from starting several lookups;
            // OnResume re-enables interaction.
            if (!InteractionEnabled) { return; }
            DisableInteraction();

            var intent = new Intent(this, typeof(ViewAnimalActivity));
            // Passes the key as a string and the Summary tab as an int index.
            intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)ApsTab);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, $"{AnalyticsPrefix}: Lookup animal row");

            StartActivity(intent);
        }

        protected void EnableOrDisableLookupAndNext()
        {
            // Next stays hidden after Initialise, so this only sets its enabled state.
            Next.Enabled = InteractionEnabled && CanNext;
        }

        protected void BindAnimals()
        {
            // Runs on the UI thread because it is called from view-model events and from
            // Initialise. Before loading finishes, it shows the spinner and hides the content.
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.HasLoadedAnimals)
                {
                    _animalsAdapter.SetData();                   

                    FindViewById(Resource.Id._ChecklistAnimals_Progress).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id._ChecklistAnimals_Content).Visibility = ViewStates.Visible;

                    UpdateNoAnimalsText();

                    FindViewById<TextView>(Resource.Id._viewChecklistAnimalsChecklistCount).Text = ViewModel.AnimalCountDisplay;

                    // Runs after the adapter is refreshed, so positions match the rebound list.
                    ScrollToSelectedRow();
                }
                else
                {
                    FindViewById(Resource.Id._ChecklistAnimals_Progress).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id._ChecklistAnimals_Content).Visibility = ViewStates.Gone;
                }
            });
        }

        protected void ScrollToSelectedRow()
        {           
            // Looks in SwitchedAnimals, the list currently shown; for example, if the saved animal
            // is at index 2, SetSelection(2) brings it into view.
            if (ListScrollItem != null)
            {
                var position = ViewModel.SwitchedAnimals.IndexOf(ListScrollItem);
                if (position != -1)
                {
                    ChecklistAnimals.SetSelection(position);

                    ListScrollItem = null;
                }
            }
        }

        private void UpdateNoAnimalsText()
        {
            var noAnimalsMessage = FindViewById<TextView>(Resource.Id._ChecklistAnimals_NoAnimals);
            noAnimalsMessage.Text = ViewModel.NoAnimalsMessage;

            // The message shows only when SwitchedAnimals is empty.
            noAnimalsMessage.Visibility = ViewModel.SwitchedAnimals.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        protected void FocusTextbox(EditText view)
        {
            // The view is made focusable first, because RequestFocus does not take focus on views
            // that are not focusable in touch mode.
            view.FocusableInTouchMode = true;
            view.Focusable = true;
            view.RequestFocus();

            // Move to text to end - this puts the cursor after the query change that we just made.
            view.SetSelection(view.Text.Length);

            ShowKeyboard(view);
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                // Scans are dropped while a dialog that must be answered is open; otherwise
                // interaction is disabled until the result handler re-enables it.
                if (DialogShownIsNotAutoDismissable)
                    return;

                DisableInteraction();
                var result = ViewModel.ScanToEid(e.Eid);
                RespondToScanResult(result, e.Eid);
            });
        }

        protected virtual void RespondToScanResult(ScanResult result, string eid)
        {
            // Any result but Ignore first closes the open dialog. Ignore falls to default and just
            // re-enables interaction.
            if (result != ScanResult.Ignore) CloseDialog();
            switch (result)
            {
                case ScanResult.NotInHerd:
                    // Blocks further scans until this dialog is dismissed, where interaction is
                    // also re-enabled.
                    DialogShownIsNotAutoDismissable = true;
                    CurrentDialog = ViewModel.EidAnimalNotFoundDialog(eid).Build(this, null, null,
                        () =>
                        {
                            EnableInteraction();
                            DialogShownIsNotAutoDismissable = false;
                        });
                    CurrentDialog.Show();
                    break;

                case ScanResult.NotInChecklist:
                    CurrentDialog = ViewModel.EidNotInChecklistDialog.Build(this, null, null, EnableInteraction);
                    CurrentDialog.Show();
                    break;

                case ScanResult.Checked:
                case ScanResult.DuplicateChecked:
                    // An already checked animal is unchecked only after confirmation. On yes, the
                    // animal is toggled and kept as the scroll target, and a duplicate scan is
                    // logged; the dismiss callback re-enables interaction.
                    CurrentDialog = ViewModel.EidUncheckDialog.Build(this,
                        (s, evt) =>
                             {
                                 var animalData = ViewModel.SearchScannedEid(eid);

                                 ViewModel.ToggleEidSelection(animalData);
                                 ListScrollItem = animalData;

                                 if (result == ScanResult.DuplicateChecked)
                                 {
                                     ViewModel.LogScannedAnimalRetoggled();
                                 }
                                 UpdateActionButtons();
                                 BindAnimals();
                             },
                        null,  // Say No
                        EnableInteraction);
                    CurrentDialog.Show();
                    break;

                case ScanResult.Unchecked:
                case ScanResult.DuplicateUnchecked:
                    // Unchecked animals are toggled at once, with no dialog.
                    EnableInteraction();

                    var animalModel = ViewModel.SearchScannedEid(eid);

                    ViewModel.ToggleEidSelection(animalModel);
                    if (result == ScanResult.DuplicateUnchecked)
                        ViewModel.LogScannedAnimalRetoggled();
                    UpdateActionButtons();

                    // With show-checked on, the scanned animal becomes the scroll target;
                    // otherwise the current top row is kept instead.
                    if (ViewModel.IsShowCheckedSwitchOn) ListScrollItem = animalModel;
                    else GetListScrollPosition();

                    BindAnimals();
                    break;

                default:
                    EnableInteraction();
                    break;
            }
        }

        protected void CloseDialog()
        {
            // Does nothing when no dialog is open.
            if (CurrentDialog != null)
            {
                CurrentDialog.Dismiss();
                CurrentDialog = null;
            }
        }

        /// <summary>
        /// Subclass supplies the handler attached to Done in Initialise.
        /// </summary>
        protected abstract void Done_Click(object sender, EventArgs e);
    }
}
