/*
 * Shows the detail screen for a holding-pen event: summary label/value rows, collapsible error and
 * warning lists, and Approve, Delete and Edit actions whose availability follows the banner and
 * view-model state. Initialise wires adapters, click handlers and dialog-view-model events once.
 * OnResume subscribes to sync, connectivity, upload, banner and view-model events, loads data and
 * may start a pending edit upload, and OnPause removes those same subscriptions. Approve and
 * Delete open confirmation dialogs through DialogViewModel, and the dismissal state decides
 * whether the screen finishes, returns home with a refresh, or just redraws. Approve, Delete, Edit
 * and row taps are gated by InteractionEnabled, and a dismissed dialog turns interaction back on.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

#nullable disable

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Locked to portrait, and orientation is declared as a handled configuration change, so the
    /// system does not restart the activity when the device rotates.
    /// </summary>
    [Activity(Label = "Event details", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class HoldingPenViewEventDetailActivity : WorkflowStepBaseActivity
    {
        protected AlertDialog CurrentDialog;

        /// <summary>
        /// These three view models must be assigned before Initialise and OnResume run, because
        /// both dereference them without checks.
        /// </summary>
        public HoldingPenEventDetailViewModel ViewModel { get; set; }
        public HoldingPenBannerViewModel BannerViewModel { get; set; }
        public HoldingPenDialogViewModel DialogViewModel { get; set; }

        /// <summary>
        /// Turns off the animal header for this screen.
        /// </summary>
        protected override bool ShowAnimalHeader => false;

        /// <summary>
        /// Each access calls FindViewById, so the button is looked up in the inflated layout every
        /// time rather than cached.
        /// </summary>
        private Button _approveButton => FindViewById<Button>(Resource.Id.approveButton);

        private Button _deleteButton => FindViewById<Button>(Resource.Id.deleteButton);
        private ListView _errorListView => FindViewById<ListView>(Resource.Id.lv_error_list);
        private ListView _warningListView => FindViewById<ListView>(Resource.Id.lv_warning_list);
        private ListView _listView => FindViewById<ListView>(Resource.Id.listView);

        private HoldingPenDetailTabListAdapter _errorListAdapter { get; set; }
        private HoldingPenDetailTabListAdapter _warningListAdapter { get; set; }
        private HoldingPenSummaryRowsListAdapter _listViewAdapter { get; set; }

        /// <summary>
        /// The title comes from the view model, so ViewModel must be set before the base class
        /// reads this property.
        /// </summary>
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// Actionable decides whether the action buttons are enabled at all; see
        /// RefreshUIComponents.
        /// </summary>
        private bool _isActionable { get => BannerViewModel.IsActionable; }
        private bool _isEditable { get => BannerViewModel.IsApprovable && !ViewModel.IsProcessing; }
        /// <summary>
        /// Worked case: IsApprovable true, IsProcessing false and ErrorCount 2 gives _isEditable
        /// true but _isApprovable false, so Edit is enabled and Approve stays disabled.
        /// </summary>
        private bool _isApprovable { get => BannerViewModel.IsApprovable && !ViewModel.IsProcessing && !(ViewModel.ErrorCount > 0); }

        /// <summary>
        /// Passes the layout resource to the base activity, which inflates it; every view id looked
        /// up below must exist in that layout.
        /// </summary>
        public HoldingPenViewEventDetailActivity() : base(Resource.Layout.holding_pen_summary_activity)
        {
        }

        protected override void Initialise()
        {
            // Runs first, before the adapters below are handed ViewModel.ErrorList and
            // ViewModel.WarningList.
            ViewModel.Initialise();

            // Dialog events are attached here, once, rather than in OnResume, so they are not
            // removed when the screen pauses.
            DialogViewModel.DialogDismissed += DialogDismissed;

            DialogViewModel.ApproveClicked += LogEvent_Approve;
            DialogViewModel.DeleteClicked += LogEvent_Delete;
            // The dialog's Edit button starts the edited-event upload again through the same path
            // OnResume uses.
            DialogViewModel.EditClicked += DialogHoldingPenEditButton_Click;

            // The summary adapter reads rows straight from the view model, so RefreshList only has
            // to call NotifyDataSetChanged to show new data.
            _listView.Adapter = _listViewAdapter = new HoldingPenSummaryRowsListAdapter(this, ViewModel);
            _listView.ItemClick += ListView_ItemClick;

            _errorListView.Adapter = _errorListAdapter = new HoldingPenDetailTabListAdapter(this, ViewModel.ErrorList);
            _warningListView.Adapter = _warningListAdapter = new HoldingPenDetailTabListAdapter(this, ViewModel.WarningList);

            // The error and warning buttons toggle panels that start collapsed;
            // UpdateErrorWarningViews opens and closes them.
            FindViewById(Resource.Id.ll_warning_button)!.Click += WarningButton_Click;
            FindViewById(Resource.Id.ll_error_button)!.Click += ErrorButton_Click;

            FindViewById(Resource.Id.fl_error_list)!.Visibility = ViewStates.Gone;
            FindViewById(Resource.Id.fl_warning_list)!.Visibility = ViewStates.Gone;

            // Without CanActionEvents, all three action buttons are removed from the layout. Next
            // is the base activity's button, reused here as Edit.
            _approveButton.Visibility = ViewModel.CanActionEvents ? ViewStates.Visible : ViewStates.Gone;
            _deleteButton.Visibility = ViewModel.CanActionEvents ? ViewStates.Visible : ViewStates.Gone;
            Next.Visibility = ViewModel.CanActionEvents ? ViewStates.Visible : ViewStates.Gone;
            Next.Text = ViewModel.NextText;

            _approveButton.Click += ApproveButton_Click;
            _deleteButton.Click += DeleteButton_Click;
            Next.Click += EditButton_Click;

            // Sets the error and warning badges for the first time; RefreshList repeats this after
            // each data refresh.
            ShowErrorWarningButtons();
        }

        /// <summary>
        /// The int from the dialog event is ignored.
        /// </summary>
        private void DialogHoldingPenEditButton_Click(int value) => UploadHoldingPenEdited();

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // Guards against a second tap. Interaction stays off until DialogDismissed turns it
            // back on.
            if (!InteractionEnabled) { return; }
            DisableInteraction();
            // Delete confirmation passes 0 as the count, whereas approval passes the number of
            // events with warnings.
            DialogViewModel.Create(HoldingPenDialogScreen.DeleteConfirm, ViewModel.EventsToDelete, 0);
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) { return; }

            // Events must hold at least one event; First throws InvalidOperationException on an
            // empty sequence. Only the first event's type chooses the edit screen.
            var eventType = ViewModel.Events.First().EventType;
            Type target = null;
            // A branch sets target only when its prepare call returns true. Any type not listed,
            // or a failed preparation, leaves target null and falls through to the dialogs below.
            switch (eventType)
            {
                case HoldingPenEventType.AssignEid:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(AssignEidEventSummaryActivity); }
                    break;
                case HoldingPenEventType.BodyConditionScore:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(BodyConditionScoreEventSummaryActivity); }
                    break;
                case HoldingPenEventType.Calving:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(CalvingEventSummaryActivity); }
                    break;
                case HoldingPenEventType.DIYMating:
                case HoldingPenEventType.NaturalMating:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(MatingEventSummaryActivity); }
                    break;
                case HoldingPenEventType.DryOff:
                    if (ViewModel.PrepareEditEvent() && ViewModel.PrepareEditEvent()) { target = typeof(DryOffSummaryActivity); }
                    break;
                case HoldingPenEventType.HealthRecord:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(HealthSummaryActivity); }
                    break;
                case HoldingPenEventType.Heat:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(HeatEventSummaryActivity); }
                    break;
                case HoldingPenEventType.Liveweight:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(LiveweightEventSummaryActivity); }
                    break;

                case HoldingPenEventType.NaitMovement:
                    // Because && short-circuits, PrepareEditEvent is not called at all for a NAIT
                    // movement when the farm is not NAIT enrolled.
                    if (ViewModel.IsNaitEnrolled && ViewModel.PrepareEditEvent()) { target = typeof(NaitMovementEventSummaryActivity); }
                    break;

                case HoldingPenEventType.PregnancyDiagnosis:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(PregnancyDiagnosisEventSummaryActivity); }
                    break;
                case HoldingPenEventType.Removal:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(RemovalEventSummaryActivity); }
                    break;
                case HoldingPenEventType.Tag:
                    if (ViewModel.PrepareEditEvent()) { target = typeof(TagEventSummaryActivity); }
                    break;
                case HoldingPenEventType.NaitOnlyRegister:
                    // The three NAIT-only event types are prepared through
                    // PrepareEditNaitOnlyEvent instead of PrepareEditEvent.
                    if (ViewModel.PrepareEditNaitOnlyEvent()) { target = typeof(NaitOnlyEventSummaryActivity); }
                    break;
                case HoldingPenEventType.NaitOnlyRemoval:
                    if (ViewModel.PrepareEditNaitOnlyEvent()) { target = typeof(NaitOnlyRemovalEventSummaryActivity); }
                    break;
                case HoldingPenEventType.NaitOnlyFeederCalf:
                    if (ViewModel.PrepareEditNaitOnlyEvent()) { target = typeof(NaitOnlyFeederCalfEventSummaryActivity); }
                    break;
            }

            // Interaction is disabled only once a screen is actually being opened.
            if (target != null)
            {
                DisableInteraction();
                var intent = new Intent(this, target);
                StartActivity(intent);
            }
            else
            {
                // Dialog choice, traced: a known animal with a non-NAIT type, or with a NAIT type
                // while enrolled, gets EditNotSupportedDialog. An unknown animal gets
                // EditUnknownAnimalDialog. A known animal with a NAIT type while not enrolled gets
                // the non-NAIT-enrolled dialog.
                SafeRunOnUiThread(() =>
                {
                    DisableInteraction();
                    if (!ViewModel.AnimalUnknown &&
                        ((eventType != HoldingPenEventType.NaitMovement && eventType != HoldingPenEventType.NaitOnlyRegister && eventType != HoldingPenEventType.NaitOnlyRemoval && eventType != HoldingPenEventType.NaitOnlyFeederCalf) || ViewModel.IsNaitEnrolled))
                    {
                        EditNotSupportedDialog.Show();
                        return;
                    }

                    if (ViewModel.AnimalUnknown)
                    {
                        EditUnknownAnimalDialog.Show();
                        return;
                    }

                    EditNotSupportedForNonNaitEnrolledDialog.Show();
                });
            }
        }

        private void ApproveButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) { return; }
            DisableInteraction();
            // Approval confirmation receives the events to approve together with how many of them
            // carry warnings.
            DialogViewModel.Create(HoldingPenDialogScreen.ApproveConfirm, ViewModel.EventsToApprove, ViewModel.EventsWithWarningsCount);
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (!InteractionEnabled) { return; }
            // Only the first three rows (positions 0, 1 and 2) open the animal lookup; taps on
            // later rows are ignored.
            if (e.Position > 2) { return; }
            if (!ViewModel.CanLookup) { return; }
            DisableInteraction();
            // Lookup uses the first event's animal key. With no key, nothing opens, so interaction
            // is turned straight back on.
            var animalKey = ViewModel.Events.First().AnimalKey;
            if (animalKey.HasValue)
            {
                StartLookup(animalKey.Value, Tab.Summary);
            }
            else
            {
                EnableInteraction();
            }
        }

        /// <summary>
        /// Recomputes both badges from the counts. Errors also disable Approve here. A hidden
        /// button has its panel collapsed and its Selected flag cleared, so a stale open state
        /// cannot survive a refresh. Example: ErrorCount 3 and WarningCount 0 show an error badge
        /// reading 3 and hide the warning button and list.
        /// </summary>
        private void ShowErrorWarningButtons()
        {
            if (ViewModel.ErrorCount > 0 && ViewModel.ShouldShowErrorAndWarningButtons)
            {
                FindViewById<TextView>(Resource.Id.tv_error_count)!.Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.iv_error_handle_error)!.Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.ll_error_button)!.Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.tv_error_count).Text = ViewModel.ErrorCount.ToString();
                _approveButton.Enabled = false;
            }
            else
            {
                FindViewById<TextView>(Resource.Id.tv_error_count)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.iv_error_handle_error)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.ll_error_button)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.fl_error_list)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.ll_error_button)!.Selected = false;
                FindViewById(Resource.Id.fl_error_list)!.Selected = false;
            }

            if (ViewModel.WarningCount > 0 && ViewModel.ShouldShowErrorAndWarningButtons)
            {
                FindViewById<TextView>(Resource.Id.tv_warning_count)!.Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.iv_warning_handle_error)!.Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.ll_warning_button)!.Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.tv_warning_count).Text = ViewModel.WarningCount.ToString();
            }
            else
            {
                FindViewById<TextView>(Resource.Id.tv_warning_count)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.iv_warning_handle_error)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.ll_warning_button)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.fl_warning_list)!.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.ll_warning_button)!.Selected = false;
                FindViewById(Resource.Id.fl_warning_list)!.Selected = false;
            }
        }

        /// <summary>
        /// The button's Selected flag records whether its panel is open. Tapping Error twice opens
        /// and then closes the error list. Tapping Warning while errors are open closes the error
        /// list and opens the warning list, so at most one panel shows at a time.
        /// </summary>
        private void UpdateErrorWarningViews()
        {
            switch (ViewModel.Selection)
            {
                case HoldingPenEventDetailViewModel.ErrorWarningSelection.Error:
                    FindViewById(Resource.Id.fl_warning_list)!.Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.ll_warning_button)!.Selected = false;

                    if (!FindViewById(Resource.Id.ll_error_button)!.Selected)
                    {
                        FindViewById(Resource.Id.fl_error_list)!.Visibility = ViewStates.Visible;
                        FindViewById(Resource.Id.ll_error_button)!.Selected = true;
                        FindViewById(Resource.Id.fl_error_list)!.Selected = true;
                    }
                    else
                    {
                        FindViewById(Resource.Id.fl_error_list)!.Visibility = ViewStates.Gone;
                        FindViewById(Resource.Id.ll_error_button)!.Selected = false;
                        FindViewById(Resource.Id.fl_error_list)!.Selected = false;
                    }
                    break;
                case HoldingPenEventDetailViewModel.ErrorWarningSelection.Warning:
                    FindViewById(Resource.Id.fl_error_list)!.Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.fl_error_list)!.Selected = false;
                    FindViewById(Resource.Id.ll_error_button)!.Selected = false;

                    if (!FindViewById(Resource.Id.ll_warning_button)!.Selected)
                    {
                        FindViewById(Resource.Id.fl_warning_list)!.Visibility = ViewStates.Visible;
                        FindViewById(Resource.Id.ll_warning_button)!.Selected = true;
                        FindViewById(Resource.Id.fl_warning_list)!.Selected = true;
                    }
                    else
                    {
                        FindViewById(Resource.Id.fl_warning_list)!.Visibility = ViewStates.Gone;
                        FindViewById(Resource.Id.ll_warning_button)!.Selected = false;
                        FindViewById(Resource.Id.fl_warning_list)!.Selected = false;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Warning and error taps are not gated by InteractionEnabled; they only change which panel
        /// is shown.
        /// </summary>
        private void WarningButton_Click(object sender, EventArgs e)
        {
            ViewModel.Selection = HoldingPenEventDetailViewModel.ErrorWarningSelection.Warning;
            UpdateErrorWarningViews();
        }

        private void ErrorButton_Click(object sender, EventArgs e)
        {
            ViewModel.Selection = HoldingPenEventDetailViewModel.ErrorWarningSelection.Error;
            UpdateErrorWarningViews();
        }

        /// <summary>
        /// Updates the banner's online flag and redraws. When the connection returns while a
        /// holding-pen sync is marked as delayed, a background sync is started.
        /// </summary>
        private void ConnectionStatusChanged(bool connected)
        {
            BannerViewModel.IsOnline = connected;
            RefreshUIComponents();

            if (connected && ViewModel.IsHoldingPenSyncDelayed)
            {
                MindaApplication.HoldingPenDownloadService.DoBackgroundSync(null, false);
            }
        }

        private void SetActionButtonsEnabled(bool enable)
        {
            if (enable) { EnableButtons(); }
            else { DisableButtons(); }
        }

        /// <summary>
        /// Refresh all UI components on the page
        /// </summary>
        private void RefreshUIComponents()
        {
            // Banners are recalculated before their text is bound, and the buttons then follow
            // _isActionable.
            BannerViewModel.UpdateNotificationsBanners();
            BindBannerText();
            SetActionButtonsEnabled(_isActionable);
        }

        /// <summary>
        /// Runs on the UI thread because it is also reached from service and connectivity
        /// callbacks.
        /// </summary>
        private void BindBannerText()
        {
            SafeRunOnUiThread(() =>
            {
                FindViewById<TextView>(Resource.Id.iv_process_status)!.Visibility = ViewModel.IsProcessing ? ViewStates.Visible : ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.iv_process_status)!.Text = ViewModel.ProcessingText;

                var lblStatus = FindViewById<TextView>(Resource.Id.lblStatus);
                // The processing label is visible only while the view model is processing; the
                // status label is filled from the banner info.
                HoldingPenBannerHelper.Update(this, lblStatus, BannerViewModel.BannerInfo);
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Sync success and sync failure share one handler.
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncSucceeded += HoldingPenSync_Completed;
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncFail += HoldingPenSync_Completed;
            MindaApplication.ConnectivityService.RateLimitedConnectivityCallback += ConnectionStatusChanged;
            // Applies the current connection state immediately instead of waiting for the next
            // callback.
            ConnectionStatusChanged(MindaApplication.ConnectivityService.IsConnectedForDisplay);

            MindaApplication.UploadService.ApproveSuccess += UploadService_ApproveSuccess;
            MindaApplication.UploadService.DeleteSuccess += UploadService_DeleteSuccess;

            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI += RefreshUIComponents;

            // Handlers are attached before LoadData, so any ItemsRefreshed or ShowEmptyEventToast
            // raised during the load reaches this screen.
            ViewModel.ItemsRefreshed += RefreshList;

            //Pass a function that will show the empty event toast and finish
            ViewModel.ShowEmptyEventToast += ShowEmptyToastAndFinish;

            ViewModel.LoadData();
            // Refreshes the lists explicitly after loading, whether or not ItemsRefreshed was
            // raised.
            RefreshList();

            //Initiate upload
            if (ViewModel.IsHoldingPenEditToUpload)
            {
                UploadHoldingPenEdited();
            }

            RefreshUIComponents();
        }

        /// <summary>
        /// The toast appears only for non-blank text, but the activity finishes either way.
        /// </summary>
        private void ShowEmptyToastAndFinish()
        {
            SafeRunOnUiThread(() =>
            {
                if (!string.IsNullOrWhiteSpace(ViewModel.EmptyToastText))
                {
                    Toast.MakeText(this, ViewModel.EmptyToastText, ToastLength.Long).Show();
                }
                Finish();
            });
        }

        private void RefreshList()
        {
            SafeRunOnUiThread(() =>
            {
                // All three adapters are notified before the badges are recomputed from the new
                // counts.
                _listViewAdapter.NotifyDataSetChanged();
                _errorListAdapter.NotifyDataSetChanged();
                _warningListAdapter.NotifyDataSetChanged();
                ShowErrorWarningButtons();
            });
        }

        /// <summary>
        /// Removes each subscription made in OnResume, so a paused screen no longer reacts to
        /// services. The dialog events attached in Initialise stay attached.
        /// </summary>
        protected override void OnPause()
        {
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncSucceeded -= HoldingPenSync_Completed;
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncFail -= HoldingPenSync_Completed;
            MindaApplication.ConnectivityService.RateLimitedConnectivityCallback -= ConnectionStatusChanged;

            MindaApplication.UploadService.ApproveSuccess -= UploadService_ApproveSuccess;
            MindaApplication.UploadService.DeleteSuccess -= UploadService_DeleteSuccess;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI -= RefreshUIComponents;

            ViewModel.ItemsRefreshed -= RefreshList;
            ViewModel.ShowEmptyEventToast -= ShowEmptyToastAndFinish;

            base.OnPause();
        }

        private void HoldingPenSync_Completed()
        {
            // The downloaded update is applied only while the event is processing; the banner and
            // buttons are refreshed in every case.
            if (ViewModel.IsProcessing)
            {
                ViewModel.UpdateEventFromDownload();
            }

            RefreshUIComponents();
        }

        /// <summary>
        /// Delete is always enabled here, while Approve and Edit follow the derived flags above.
        /// </summary>
        private void EnableButtons()
            => SafeRunOnUiThread(() =>
            {
                _approveButton.Enabled = _isApprovable;
                _deleteButton.Enabled = true;
                Next.Enabled = _isEditable;
            });

        private void DisableButtons()
            => SafeRunOnUiThread(() =>
            {
                _approveButton.Enabled = false;
                _deleteButton.Enabled = false;
                Next.Enabled = false;
            });

        private void DialogDismissed(DialogDismissedState dismissedState)
        {
            // Interaction comes back before the outcome is handled, whatever the dismissal state.
            EnableInteraction();

            switch (dismissedState)
            {
                //Approved
                case DialogDismissedState.Success:
                    // After approval the event is marked resolved and this screen closes.
                    ViewModel.MarkAsResolved();
                    Finish();
                    break;

                //Edited
                case DialogDismissedState.SuccessEdit:
                    // A successful edit drops the local edit copy, starts a background sync that
                    // may skip pending actions, and clears back to the home screen with a refresh.
                    ViewModel.DiscardEdit();
                    MindaApplication.HoldingPenDownloadService.DoBackgroundSync(ignoreIfActionNeedsDoing: true);
                    ClearToHome(resolutionType: HomeActivity.ResolutionType.Refresh);
                    break;

                //Deleted
                case DialogDismissedState.Deleted:
                    MindaApplication.HoldingPenDownloadService.DoBackgroundSync(ignoreIfActionNeedsDoing: true);
                    ClearToHome(resolutionType: HomeActivity.ResolutionType.Refresh);
                    break;

                //Error
                case DialogDismissedState.FailEdit:
                    // A failed edit discards the local edit and keeps the user on this screen with
                    // refreshed buttons and banner. Any state not listed only gets interaction
                    // back.
                    ViewModel.DiscardEdit();
                    RefreshUIComponents();
                    break;

                case DialogDismissedState.CancelEdit:
                case DialogDismissedState.Cancel:
                    RefreshUIComponents();
                    break;
            }
        }

        /// <summary>
        /// The int from the dialog event is ignored; only a label is logged.
        /// </summary>
        private void LogEvent_Delete(int value) => ViewModel.LogEvent("Delete");
        private void LogEvent_Approve(int value) => ViewModel.LogEvent("Approve");
        private void UploadService_DeleteSuccess() => RefreshUI();
        private void UploadService_ApproveSuccess() => RefreshUI();

        /// <summary>
        /// After an upload succeeds, the labels are reset, Approve and Delete are disabled, and
        /// Edit is left enabled.
        /// </summary>
        private void RefreshUI()
        {
            SafeRunOnUiThread(() =>
            {
                _approveButton.Text = "Approve";
                _approveButton.Enabled = false;
                _deleteButton.Text = "Delete";
                _deleteButton.Enabled = false;
                Next.Text = "Edit";
                Next.Enabled = true;
            });
        }

        /// <summary>
        /// The working dialog is shown first, and the upload then runs off the UI thread so the
        /// screen stays responsive while it proceeds.
        /// </summary>
        private void UploadHoldingPenEdited()
        {
            DialogViewModel.Create(HoldingPenDialogScreen.EditWorking, ViewModel.EventsToEdit, 0);

            ThreadHelper.RunOnBackgroundThread(async () => await ViewModel.UploadEditedHoldingPenEventsAsync());
        }

        /// <summary>
        /// Each access builds a new dialog, and EnableInteraction is handed to the builder so the
        /// gate can reopen.
        /// </summary>
        public AlertDialog EditNotSupportedDialog =>
            DialogContentHelper.Build(ViewModel.EditNotSupportedDialog, this, null, null, EnableInteraction, null);

        public AlertDialog EditNotSupportedForNonNaitEnrolledDialog =>
            DialogContentHelper.Build(ViewModel.EditNotSupportedForNonNaitEnrolledDialog, this, null, null, EnableInteraction, null);

        public AlertDialog EditUnknownAnimalDialog =>
            DialogContentHelper.Build(ViewModel.EditUnknownAnimalDialog, this, null, null, EnableInteraction, null);

        /// <summary>
        /// Binds the view model's SummaryRows as label/value rows, reading the list live on each
        /// call.
        /// </summary>
        public class HoldingPenSummaryRowsListAdapter : BaseAdapter<HoldingPenEventSummaryRowModel>
        {
            HoldingPenViewEventDetailActivity _context;
            private HoldingPenEventDetailViewModel _viewModel;

            public HoldingPenSummaryRowsListAdapter(Activity context, HoldingPenEventDetailViewModel viewModel)
            {
                _viewModel = viewModel;
                // The context must be this activity type; the as cast yields null otherwise, and
                // GetView uses _context to inflate rows.
                _context = context as HoldingPenViewEventDetailActivity;
            }

            public override HoldingPenEventSummaryRowModel this[int position] => _viewModel.SummaryRows[position];
            public override int Count => _viewModel.SummaryRows.Count;
            public override long GetItemId(int position) => 0;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Recycles convertView when given and inflates without a parent otherwise.
                View view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.animal_detail_row, null);
                var item = _viewModel.SummaryRows[position];

                view.FindViewById<TextView>(Resource.Id.tv_detail_label).Text = item.Label;
                view.FindViewById<TextView>(Resource.Id.tv_detail_value).Text = item.Value;

                // Setting for multiple lines
                view.FindViewById<TextView>(Resource.Id.tv_detail_value).SetSingleLine(false);
                view.FindViewById<TextView>(Resource.Id.tv_detail_value).LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;

                // Background and text colour are set on every bind, so a recycled row cannot keep
                // colours from earlier use.
                view.SetBackgroundColor(Color.White);
                view.FindViewById<TextView>(Resource.Id.tv_detail_value).SetTextColor(_context.ApplicationContext.Resources.GetColor(Resource.Color.mindaTextDetailRowValue));

                return view;
            }
        }
    }
}
