/*
 * Shows a list of holding pen events on Android and offers an action mode in which events can be
 * checked and then approved or deleted in bulk through a confirmation dialog. Initialise wires the
 * dialog callbacks, view model events and UI handlers, then Bind starts a background load whose
 * results arrive through ItemsChanged, which builds or refreshes the adapter. OnResume subscribes
 * to app-wide sync, connectivity, upload and banner events, and OnPause removes the same handlers.
 * Whether the approve, delete and action controls are enabled follows the banner view model's
 * IsActionable and IsApprovable flags, which are refreshed whenever connectivity or sync state
 * changes.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using Android.Text;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Listing Orientation in ConfigurationChanges tells Android the activity handles rotation
    /// itself, so it is not recreated and its loaded state is kept.
    /// </summary>
    [Activity(Label = "Event type", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class HoldingPenViewSelectedEventsActivity : WorkflowStepBaseActivity
    {
        public HoldingPenSelectedEventsViewModel ViewModel { get; set; }
        public HoldingPenBannerViewModel BannerViewModel { get; set; }
        public HoldingPenDialogViewModel DialogViewModel { get; set; }
        private HoldingPenEventsListAdapter _holdingPenEventsAdapter;
        /// <summary>
        /// These flags are read from the banner view model on every access, so they always follow
        /// its current values.
        /// </summary>
        private bool _isActionable { get => BannerViewModel.IsActionable; }
        private bool _isApprovable { get => BannerViewModel.IsApprovable; }

        /// <summary>
        /// Each view property calls FindViewById on every access instead of caching the view.
        /// </summary>
        private Button ApproveButton => FindViewById<Button>(Resource.Id.recentHoldingPenTxt_ApproveButton);
        private Button DeleteButton => FindViewById<Button>(Resource.Id.recentHoldingPenTxt_DeleteButton);
        protected RecyclerView HoldingPenList => FindViewById<RecyclerView>(Resource.Id.holdingPenEventList_HoldingPenList);
        public TextView SelectAllHoldingPenText => FindViewById<TextView>(Resource.Id.selectAllHoldingPenTxt);
        public CheckBox SelectAllHoldingPenCheckbox => FindViewById<CheckBox>(Resource.Id.selectAllHoldingPenCheckbox);
        protected override string ScreenTitle => ViewModel.Title;
        protected override bool ShowAnimalHeader => false;

        private Switch ActionSwitch => FindViewById<Switch>(Resource.Id.actionSwitch);
        private Button ActionTextButton => FindViewById<Button>(Resource.Id.actionText);

        public HoldingPenViewSelectedEventsActivity() : base(Resource.Layout.activity_holding_pen_view_selected_events)
        {
        }

        protected override void Initialise()
        {
            // Delegate.Combine appends this activity's handlers to any already set on the dialog
            // view model, the same as using +=, rather than replacing them.
            DialogViewModel.DialogDismissed = (Action<DialogDismissedState>)Delegate.Combine(DialogViewModel.DialogDismissed, (Action<DialogDismissedState>)DialogDismissed);
            DialogViewModel.ApproveClicked = (Action<int>)Delegate.Combine(DialogViewModel.ApproveClicked, (Action<int>)LogEvent_Approve);
            DialogViewModel.DeleteClicked = (Action<int>)Delegate.Combine(DialogViewModel.DeleteClicked, (Action<int>)LogEvent_Delete);
            FindViewById<Button>(Resource.Id.appbarimage_image_HistoryButton).Visibility = ViewStates.Invisible;
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
            ViewModel.ActionModeChanged += ViewModel_ActionModeChanged;
            HoldingPenList.SetLayoutManager(new LinearLayoutManager(this));
            HoldingPenList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(this));

            // The text next to the switch toggles it; setting Checked raises CheckedChange, so the
            // view model is updated through ActionSwitch_CheckedChange.
            ActionTextButton.Click += (s, e) => {
                ActionSwitch.Checked = !ActionSwitch.Checked;
            };

            // The switch is reset before the handler is attached, so this initial value does not
            // change the view model's action mode.
            ActionSwitch.Checked = false;
            ActionSwitch.CheckedChange += ActionSwitch_CheckedChange;

            // The select-all controls stay hidden until action mode is switched on.
            FindViewById<LinearLayout>(Resource.Id.actionLayout).Visibility = ViewModel.CanActionEvents ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.selectAllHoldingPenTxt).Visibility = ViewStates.Gone;
            FindViewById<CheckBox>(Resource.Id.selectAllHoldingPenCheckbox).Visibility = ViewStates.Gone;
            SelectAllHoldingPenCheckbox.CheckedChange += SelectAll_Click;
            ApproveButton.Click += ApproveButton_Click;
            DeleteButton.Click += DeleteButton_Click;
            Bind();
        }

        private void LogEvent_Delete(int value)
        {
            ViewModel.LogEvent("Delete", value);
        }
        private void LogEvent_Approve(int value)
        {
            ViewModel.LogEvent("Approve", value);
        }

        /// <summary>
        /// Interaction is re-enabled and the session cleared for every outcome. On Success the
        /// screen closes if no events are left. On a download authorization failure a
        /// user-triggered sync starts and the app returns home with a refresh. Any other outcome
        /// re-enables the action switch.
        /// </summary>
        private void DialogDismissed(DialogDismissedState dismissedState)
        {
            EnableInteraction();
            ViewModel.ClearSession();

            switch (dismissedState)
            {
                case DialogDismissedState.Success:
                    if (!ViewModel.HasAnyHoldingPenEvents)
                    {
                        Finish();
                        return;
                    }
                    break;
                case DialogDismissedState.HoldingPenDownloadAuthorizationFailed:
                    MindaApplication.HoldingPenDownloadService.DoBackgroundSync(userTriggered: true);
                    ClearToHome(resolutionType: HomeActivity.ResolutionType.Refresh);
                    return;
                default:
                    EnableActionSwitch();
                    break;
            }
        }

        private void ViewModel_ItemsChanged()
        {
            // Bind loads events on a thread-pool thread, so this handler can run off the UI thread
            // and must marshal its view updates. The first call creates the adapter, and later
            // calls only push new data. The loading layout that Bind showed is hidden here.
            SafeRunOnUiThread(() =>
            {
                if (_holdingPenEventsAdapter == null)
                {
                    _holdingPenEventsAdapter = new HoldingPenEventsListAdapter(this, ViewModel.HoldingPenEventModels, HoldingPen_ItemClicked);
                    HoldingPenList.SetAdapter(_holdingPenEventsAdapter);
                }
                else
                {
                    _holdingPenEventsAdapter.SetData(ViewModel.HoldingPenEventModels);
                }

                FindViewById(Resource.Id.holdingPenEventList_LoadingInformationLayout).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.holdingPenEventList_HoldingPenList).Visibility = ViewStates.Visible;
                UpdateButtonState();
            });
        }
        private void ViewModel_ActionModeChanged()
        {
            // The adapter is null if action mode changes before the first load has finished.
            if (_holdingPenEventsAdapter != null) _holdingPenEventsAdapter.SetActionable(ViewModel.IsActionModeSwitchOn);

            // On entering action mode nothing is checked yet, so both buttons start disabled with
            // plain labels and select-all is cleared. On leaving, the controls are hidden,
            // UpdateButtonState recomputes the labels, and the switch follows _isActionable.
            if (ViewModel.IsActionModeSwitchOn)
            {
                ApproveButton.Visibility = ViewStates.Visible;
                ApproveButton.Text = "Approve";
                ApproveButton.Enabled = false;
                DeleteButton.Visibility = ViewStates.Visible;
                DeleteButton.Text = "Delete";
                DeleteButton.Enabled = false;

                FindViewById<TextView>(Resource.Id.selectAllHoldingPenTxt).Visibility = ViewStates.Visible;
                FindViewById<CheckBox>(Resource.Id.selectAllHoldingPenCheckbox).Visibility = ViewStates.Visible;
                FindViewById<CheckBox>(Resource.Id.selectAllHoldingPenCheckbox).Checked = false;

                EnableInteraction();
            }
            else
            {
                ApproveButton.Visibility = ViewStates.Gone;
                DeleteButton.Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.selectAllHoldingPenTxt).Visibility = ViewStates.Gone;
                FindViewById<CheckBox>(Resource.Id.selectAllHoldingPenCheckbox).Visibility = ViewStates.Gone;

                UpdateButtonState();
                ActionSwitch.Enabled = _isActionable;
                ActionTextButton.Enabled = _isActionable;
            }
        }
        private void SelectAll_Click(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // UpdateButtonState sets this checkbox's Checked value, which raises CheckedChange
            // again. Returning when the view model already matches stops that from looping.
            if (ViewModel.AllAnimalsSelected == e.IsChecked)
            {
                return;
            }

            ViewModel.SetAllAnimalsSelected(e.IsChecked);
            UpdateButtonState();
            _holdingPenEventsAdapter?.SetData(ViewModel.HoldingPenEventModels);
        }

        private void UpdateButtonState()
        {
            // For example, 3 events to delete give "Delete (3)", enabled only when actionable,
            // while 0 gives a disabled "Delete". Approve follows the same pattern but uses
            // IsApprovable, so Delete can be enabled while Approve is not.
            int deleteCount = ViewModel.EventsToDelete.Count();
            if (deleteCount > 0)
            {
                DeleteButton.Text = $"Delete ({deleteCount})";
                DeleteButton.Enabled = _isActionable;
            }
            else
            {
                DeleteButton.Text = "Delete";
                DeleteButton.Enabled = false;
            }

            int approveCount = ViewModel.EventsToApprove.Count();
            if (approveCount > 0)
            {
                ApproveButton.Text = $"Approve ({approveCount})";
                ApproveButton.Enabled = _isApprovable;
            }
            else
            {
                ApproveButton.Text = "Approve";
                ApproveButton.Enabled = false;
            }

            SelectAllHoldingPenCheckbox.Checked = ViewModel.AllAnimalsSelected;
        }

        private void ActionSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ViewModel.IsActionModeSwitchOn = ((Switch)sender).Checked;
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The InteractionEnabled gate stops a quick double tap from opening two dialogs.
            // Interaction comes back in DialogDismissed.
            if (!InteractionEnabled) { return; } else { DisableInteraction(); }
            DialogViewModel.Create(HoldingPenDialogScreen.DeleteConfirm, ViewModel.EventsToDelete);
        }

        private void ApproveButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) { return; } else { DisableInteraction(); }
            // Unlike delete, the approve dialog also gets the selected event that carries a
            // warning.
            DialogViewModel.Create(HoldingPenDialogScreen.ApproveConfirm, ViewModel.EventsToApprove, ViewModel.SelectedEventWithWarning);
        }

        /// <summary>
        /// Updates the banner's online state and refreshes the UI. When the device is connected and
        /// the view model reports a delayed sync, a sync starts that is not marked as
        /// user-triggered.
        /// </summary>
        private void ConnectionStatusChanged(bool connected)
        {
            BannerViewModel.IsOnline = connected;
            RefreshUIComponents();
            if (connected && ViewModel.IsHoldingPenSyncDelayed)
            {
                MindaApplication.HoldingPenDownloadService.DoBackgroundSync(userTriggered: false);
            }
        }

        private void RefreshUIComponents()
        {
            BannerViewModel.UpdateNotificationsBanners();
            UpdateUI();
        }
        private void BindBannerText()
        {
            SafeRunOnUiThread(() =>
            {
                TextView bannerText = FindViewById<TextView>(Resource.Id.textAppBarTop);
                HoldingPenBannerHelper.Update(this, bannerText, BannerViewModel.BannerInfo);
            });
        }

        /// <summary>
        /// Every subscription made here is removed in OnPause. Interaction is re-enabled here
        /// because HoldingPen_ItemClicked disables it before opening the detail screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            EnableInteraction();
            ViewModel.ShowEmptyEventToast += ShowEmptyToastAndFinish;

            MindaApplication.HoldingPenDownloadService.HoldingPenSyncSucceeded += HoldingPenSync_Completed;
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncFail += HoldingPenSync_Completed;
            MindaApplication.ConnectivityService.RateLimitedConnectivityCallback += ConnectionStatusChanged;
            // Applies the current connection state at once, so the banner and buttons are correct
            // without waiting for a callback.
            ConnectionStatusChanged(MindaApplication.ConnectivityService.IsConnectedForDisplay);
            MindaApplication.UploadService.ApproveSuccess += UploadService_ApproveSuccess;
            MindaApplication.UploadService.DeleteSuccess += UploadService_DeleteSuccess;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI += RefreshUIComponents;
            ViewModel.CheckForEventResult();

            // On returning to this screen after loading has finished, it closes if no events
            // remain.
            if (ViewModel.HasLoadedHoldingPenEvents && !ViewModel.HasAnyHoldingPenEvents)
            {
                Finish();
            }
        }

        private void UploadService_DeleteSuccess()
        {
            ViewModel.UpdateListAfterDelete();
        }

        private void UploadService_ApproveSuccess()
        {
            ViewModel.UpdateListAfterApprove();
        }

        /// <summary>
        /// Removes each handler added in OnResume, so the application-level services stop calling
        /// into this activity while it is paused.
        /// </summary>
        protected override void OnPause()
        {
            if (CurrentFocus != null) HideKeyboard(CurrentFocus);

            MindaApplication.HoldingPenDownloadService.HoldingPenSyncSucceeded -= HoldingPenSync_Completed;
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncFail -= HoldingPenSync_Completed;
            MindaApplication.ConnectivityService.RateLimitedConnectivityCallback -= ConnectionStatusChanged;
            MindaApplication.UploadService.ApproveSuccess -= UploadService_ApproveSuccess;
            MindaApplication.UploadService.DeleteSuccess -= UploadService_DeleteSuccess;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI -= RefreshUIComponents;
            ViewModel.ShowEmptyEventToast -= ShowEmptyToastAndFinish;
            base.OnPause();
        }
        /// <summary>
        /// Handles both sync success and sync failure: edit events are updated only while an event
        /// is processing, and the banner and controls are refreshed either way.
        /// </summary>
        private void HoldingPenSync_Completed()
        {
            if (ViewModel.HasProcessingEvent)
            {
                ViewModel.UpdateHoldingPenEditEvents();
            }
            RefreshUIComponents();
        }

        private void UpdateUI()
        {
            BindBannerText();

            // Each banner refresh re-evaluates the controls: they are enabled when actionable and
            // restricted otherwise.
            if (_isActionable)
            {
                EnableActionSwitch();
            }
            else
            {
                DisableActionSwitch();
            }
        }

        /// <summary>
        /// In action mode the switch stays enabled so the user can always leave it, and the button
        /// states are recomputed. Outside action mode the switch follows _isActionable.
        /// </summary>
        private void EnableActionSwitch()
        {
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.IsActionModeSwitchOn)
                {
                    ActionSwitch.Enabled = true;
                    ActionTextButton.Enabled = true;
                    UpdateButtonState();
                }
                else
                {
                    ActionSwitch.Enabled = _isActionable;
                    ActionTextButton.Enabled = _isActionable;
                }
            });
        }

        /// <summary>
        /// In action mode only the approve and delete buttons are disabled, leaving the switch
        /// usable to exit action mode. Outside action mode the switch and its label are disabled.
        /// </summary>
        private void DisableActionSwitch()
        {
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.IsActionModeSwitchOn)
                {
                    ApproveButton.Enabled = false;
                    DeleteButton.Enabled = false;
                }
                else
                {
                    ActionSwitch.Enabled = false;
                    ActionTextButton.Enabled = false;
                }
            });
        }

        private void Bind()
        {
            // Events load on a thread-pool thread, and their results reach the UI through
            // ViewModel_ItemsChanged.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadBackgroundHoldingPenEvents();
            });

            // If action mode is already on, the loading placeholder is skipped so the current list
            // stays visible.
            if (ViewModel.IsActionModeSwitchOn)
            {
                return;
            }

            // The loading layout stays visible until the first ItemsChanged hides it.
            if (!ViewModel.HasLoadedHoldingPenEvents)
            {
                SafeRunOnUiThread(() =>
                {
                    FindViewById(Resource.Id.holdingPenEventList_LoadingInformationLayout).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.holdingPenEventList_HoldingPenList).Visibility = ViewStates.Gone;
                });
            }
        }

        private void HoldingPen_ItemClicked(HoldingPenEventModel selectedEvent)
        {
            // In action mode a tap toggles the event's check state instead of opening it, and
            // NotifyDataSetChanged redraws the rows.
            if (ViewModel.IsActionModeSwitchOn)
            {
                selectedEvent.IsChecked = !selectedEvent.IsChecked;

                UpdateButtonState();
                _holdingPenEventsAdapter.NotifyDataSetChanged();
                return;
            }

            // Outside action mode a tap opens the detail screen. Interaction is disabled here so a
            // second tap cannot open it twice.
            if (!InteractionEnabled) { return; } else { DisableInteraction(); };
            ViewModel.ViewEvent(selectedEvent);
            var intent = new Intent(this, typeof(HoldingPenViewEventDetailActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Also locks the action switch and its label, then the base class applies its own
        /// disabling.
        /// </summary>
        protected override void DisableInteraction()
        {
            ActionSwitch.Enabled = false;
            ActionTextButton.Enabled = false;
            base.DisableInteraction();
        }

        /// <summary>
        /// The toast appears only when the view model gives non-blank text, and the screen closes
        /// only when no holding pen events remain.
        /// </summary>
        private void ShowEmptyToastAndFinish()
        {
            SafeRunOnUiThread(() =>
            {
                if (!string.IsNullOrWhiteSpace(ViewModel.EmptyToastText))
                {
                    Toast.MakeText(this, ViewModel.EmptyToastText, ToastLength.Long).Show();
                }

                if (!ViewModel.HasAnyHoldingPenEvents)
                {
                    Finish();
                }
            });
        }
    }
}
