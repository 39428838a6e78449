/*
 * Shows and edits one herd notification setting type, chosen by an intent extra, and reschedules
 * that type's local notifications when the user taps Done. Initialise wires the view model and
 * widgets once. OnResume then re-syncs the global and badge switches and the time picker each time
 * the screen returns. The view model's RefreshData event builds the settings list on first use and
 * refreshes it afterwards. Switch changes, the per-row checkboxes and the tri-state select-all
 * checkbox all write into the view model, and UpdateUI shows or hides sections from its flags.
 * Several guard flags keep changes made from code from re-entering the change handlers.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;
using CheckBox = Android.Widget.CheckBox;
using CompoundButton = Android.Widget.CompoundButton;
using GenericModalViewWithImageDialog = DORVIREN.MINDAMobile.Android.Components.GenericModalViewWithImageDialog;
using ListView = Android.Widget.ListView;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// ConfigChanges.Orientation tells Android not to recreate the activity on an orientation
    /// change, and the screen is also locked to portrait.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, Label = "Notification Settings Detail")]
    public class NotificationSettingsDetailActivity
        : WorkflowStepBaseActivity, TimePicker.IOnTimeChangedListener
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NotificationSettingsDetailActivity)}";
        /// <summary>
        /// The window after a switch-row tap during which further row taps are ignored.
        /// </summary>
        private const int CLICK_DELAY_MILLISECONDS = 600;
        /// <summary>
        /// Starts true, so select-all toggles are ignored until UpdateSelectAllStatus first runs,
        /// which happens when the adapter is built.
        /// </summary>
        private bool _ignoreSelectAllCheckChanged = true;
        /// <summary>
        /// The runtime permission request tag, checked again in OnRequestPermissionsResult to match
        /// the answer to this request.
        /// </summary>
        private const int REQUEST_CODE = 1;

        protected AlertDialog CurrentDialog;

        protected override bool AnalyticsNoSection => true;

        protected override string ScreenTitle => ViewModel.Title;

        public NotificationSettingsDetailViewModel ViewModel { get; set; }

        public GenericModalWithImageViewModel ModalViewModel { get; set; }

        /// <summary>
        /// Each of these view properties calls FindViewById on every access instead of caching the
        /// view.
        /// </summary>
        private LinearLayout notificationSwitchLayout => FindViewById<LinearLayout>(Resource.Id.notification_switchlayout);

        private TextView notificationSwitchText => FindViewById<TextView>(Resource.Id.notification_switchText);

        private Switch notificationSwitch => FindViewById<Switch>(Resource.Id.notification_switch);

        private LinearLayout badgeSwitchLayout => FindViewById<LinearLayout>(Resource.Id.badge_switchlayout);

        private TextView badgeSwitchText => FindViewById<TextView>(Resource.Id.badge_switchText);

        private Switch badgeSwitch => FindViewById<Switch>(Resource.Id.badge_switch);

        private LinearLayout _notificationTimerLayout => FindViewById<LinearLayout>(Resource.Id.timer_layout);

        private TimePicker _notificationTimePicker => FindViewById<TimePicker>(Resource.Id.herd_notification_timepicker);

        private View _selectAllView => FindViewById(Resource.Id.select_all_layout);
        private TextView _selectAllText => FindViewById<TextView>(Resource.Id.select_all_textview);
        private TriStateCheckbox _selectAllCheckbox => FindViewById<TriStateCheckbox>(Resource.Id.select_all_checkbox);
        private TextView _timeText => FindViewById<TextView>(Resource.Id.timestatetext);        

        private ListView settingsList => FindViewById<ListView>(Resource.Id.SettingsList);

        private SettingsAdapter _settingsAdapter;

        public NotificationSettingsDetailActivity() : base(Resource.Layout.HerdNotificationDetail)
        {
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so the flag is already in place while the base class sets
            // itself up.
            ForceHideBanner = true;
            base.OnCreate(savedInstanceState);
        }
        protected override void Initialise()
        {
            ViewModel.RefreshData += RefreshTable;
            // A missing extra yields 0, which is cast to the enum like any other value.
            ViewModel.SettingType = (HerdNotificationSettingType)Intent.GetIntExtra("HerdNotificationSettingType", 0);
            // do any tasks you need to do before the title is assigned
            ViewModel.Initialise();

            // set the title of our toolbar
            FindViewById<TextView>(Resource.Id.banner_text).Text = ScreenTitle;

            Next.Visibility = ViewStates.Gone;
            Back.Visibility = ViewStates.Gone;
            Done.Text = "Done";
            Done.Visibility = ViewStates.Visible;

            // Notifications are rescheduled before the activity closes, and interaction is
            // disabled so further taps are not handled while it finishes.
            Done.Click += (object sender, EventArgs args) =>
            {
                UpdateNotifications();
                DisableInteraction();
                Finish();
            };
            // Both timers start dormant (infinite due time) and are armed one-shot by the row
            // click handlers to clear the tapped-once flag.
            _badgeSwitchTimer = new Timer(t => _badgeSwitchTappedOnce = false, null, Timeout.Infinite, Timeout.Infinite);
            _notificationSwitchTimer = new Timer(t => _notificationSwitchTappedOnce = false, null, Timeout.Infinite, Timeout.Infinite);

            // Tapping the row and changing the checkbox both route to ToggleAllChecks, and its
            // guard flag stops a change made from code from toggling a second time.
            _selectAllView.Click += (sender, e) =>
            {
                ToggleAllChecks();
            };

            _selectAllCheckbox.CheckedChange += (sender, e) =>
            {
                ToggleAllChecks();
            };

            _notificationTimePicker.SetIs24HourView(Java.Lang.Boolean.False);
            _timeText.Text = ViewModel.TimeText;

            notificationSwitchText.Text = ViewModel.NotificationSwitchText;
            badgeSwitchText.Text = ViewModel.BadgeSwitchText;
            _selectAllText.Text = ViewModel.SelectAllText;

            // Only the visibility is set here; the switches are synced in OnResume, and the list
            // appears once RefreshData first fires.
            UpdateUI();
        }

        /// <summary>
        /// Runs on every resume. Handlers are removed first so setting Checked from the view model
        /// fires no change events. Removing before adding also keeps the handlers from stacking up
        /// across resumes.
        /// </summary>
        private void InitialiseSwitches()
        {
            notificationSwitchLayout.Click -= NotificationSwitchLayout_Click;
            notificationSwitch.CheckedChange -= NotificationSwitch_CheckChange;
            badgeSwitchLayout.Click -= BadgeSwitchLayout_Click;
            badgeSwitch.CheckedChange -= BadgeSwitch_CheckedChange;

            // If the OS has notifications for this type turned off, the global flag is forced off
            // so the switch cannot show on while the system blocks it.
            if (!AreSystemNotificationTypesEnabled())
                ViewModel.NotificationGlobal = false;

            notificationSwitch.Checked = ViewModel.NotificationGlobal;
            badgeSwitch.Checked = ViewModel.NotificationBadge;

            notificationSwitchLayout.Click += NotificationSwitchLayout_Click;
            notificationSwitch.CheckedChange += NotificationSwitch_CheckChange;
            badgeSwitchLayout.Click += BadgeSwitchLayout_Click;
            badgeSwitch.CheckedChange += BadgeSwitch_CheckedChange;
        }

        bool _notificationSwitchTappedOnce;
        /// <summary>
        /// Debounces taps on the switch row. The first tap flips the switch, which fires
        /// NotificationSwitch_CheckChange, and taps within 600 ms are dropped. For example, taps at
        /// 0, 300 and 700 ms flip the switch twice.
        /// </summary>
        private void NotificationSwitchLayout_Click(object sender, EventArgs e)
        {
            if (_notificationSwitchTappedOnce)
                return;

            notificationSwitch.Checked = !notificationSwitch.Checked;
            _notificationSwitchTappedOnce = true;

            // The one-shot timer fires on a thread-pool thread and only resets the flag.
            _notificationSwitchTimer.Change((int)TimeSpan.FromMilliseconds(CLICK_DELAY_MILLISECONDS).TotalMilliseconds, Timeout.Infinite);
        }

        private bool _ignoreCheckChange = false;
        bool _badgeSwitchTappedOnce = false;
        /// <summary>
        /// When the wearable heat setup dialog is required, the badge change is held until the user
        /// answers. Confirming enables WearableHeat herd settings, applies the change and reloads
        /// the view model. Cancelling puts the switch back.
        /// </summary>
        private void BadgeSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            void PerformBadgeSwitchCheckChangedLogic()
            {
                ViewModel.NotificationBadge = e!.IsChecked;
                UpdateUI();
            }

            if (_ignoreCheckChange)
                return;

            if (ViewModel.ShowWearableHeatSetupRequiredDialog)
            {
                AlertDialog dialog = DialogContentHelper.Build(ViewModel.WearableHeatSetupRequiredDialog, this, (sub, args) =>
                {
                    MindaApplication.MindaAndroidNotificationComponent.ConfigureHerdSettings(HerdNotificationSettingType.WearableHeat, true);
                    PerformBadgeSwitchCheckChangedLogic();
                    ViewModel.Initialise();
                }, (sub, args) =>
                {
                    // The flag stops this revert from re-entering the handler and showing the
                    // dialog again.
                    _ignoreCheckChange = true;
                    badgeSwitch.Checked = !e.IsChecked;
                    _ignoreCheckChange = false;
                });
                // The dialog cannot be dismissed by back or an outside tap, so one of the two
                // buttons always decides the switch state.
                dialog.SetCancelable(false);
                dialog.SetCanceledOnTouchOutside(false);

                dialog.Show();
            }
            else
            {
                PerformBadgeSwitchCheckChangedLogic();
            }
        }

        /// <summary>
        /// Same 600 ms debounce as the notification row, using its own flag and timer.
        /// </summary>
        private void BadgeSwitchLayout_Click(object sender, EventArgs e)
        {
            if (_badgeSwitchTappedOnce)
                return;

            badgeSwitch.Checked = !badgeSwitch.Checked;
            _badgeSwitchTappedOnce = true;

            _badgeSwitchTimer.Change((int)TimeSpan.FromMilliseconds(CLICK_DELAY_MILLISECONDS).TotalMilliseconds, Timeout.Infinite); ;
        }

        Timer? _badgeSwitchTimer;
        Timer? _notificationSwitchTimer;

        /// <summary>
        /// Unlike the badge path, the global flag is written before the dialog is shown. Cancelling
        /// the dialog forces the switch off whichever way it was moved.
        /// </summary>
        private void NotificationSwitch_CheckChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (_ignoreCheckChange)
                return;

            if (ViewModel.ShowWearableHeatSetupRequiredDialog)
            {
                ViewModel.NotificationGlobal = args.IsChecked;
                AlertDialog dialog = DialogContentHelper.Build(ViewModel.WearableHeatSetupRequiredDialog, this, (sub, arguments) =>
                {
                    MindaApplication.MindaAndroidNotificationComponent.ConfigureHerdSettings(HerdNotificationSettingType.WearableHeat, true);
                    setNotificationGlobal(args);
                    ViewModel.Initialise();
                }, (sub, a) =>
                {
                    ResetNotificationSwitch(false);
                });
                dialog.SetCancelable(false);
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            }
            else
            {
                ViewModel.NotificationGlobal = args.IsChecked;
                setNotificationGlobal(args);
            }

        }

        /// <summary>
        /// Only turning the switch on needs checks; turning it off just refreshes the layout. On
        /// API 33 and above, a missing POST_NOTIFICATIONS grant triggers a runtime request, whose
        /// answer arrives in OnRequestPermissionsResult, and the system-settings check is skipped
        /// on that path.
        /// </summary>
        private void setNotificationGlobal(CompoundButton.CheckedChangeEventArgs args) 
        {
            // if the notification is on
            if (args.IsChecked)
            {
                // 33 is the API level that introduced the runtime notification permission.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 33)
                {
                    if (PackageManager.CheckPermission(global::Android.Manifest.Permission.PostNotifications, PackageName) != Permission.Granted)
                    {
                        string[] permissions = { global::Android.Manifest.Permission.PostNotifications };
                        RequestPermissions(permissions, REQUEST_CODE);
                    }
                    else
                    {
                        // if the system notifications are not on then show a dialog directing the user to settings
                        if (!AreSystemNotificationTypesEnabled())
                        {
                            SystemNotificationsOffDialog();
                        }
                        else
                        {
                            // Only log event for heat settingType
                            if (ViewModel.SettingType == HerdNotificationSettingType.WearableHeat)
                                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Settings, "Heat - Show notifications", $"{args.IsChecked}");
                        }
                    }
                }
                else 
                {
                    // if the system notifications are not on then show a dialog directing the user to settings
                    if (!AreSystemNotificationTypesEnabled())
                    {
                        SystemNotificationsOffDialog();
                    }
                    else
                    {
                        // Only log event for heat settingType
                        if (ViewModel.SettingType == HerdNotificationSettingType.WearableHeat)
                            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Settings, "Heat - Show notifications", $"{args.IsChecked}");
                    }
                }
            }
            // Runs in every branch, including while a permission request or dialog is still
            // pending.
            UpdateUI();
        }

        /// <summary>
        /// Only the first permission and grant result are read, matching the single-permission
        /// request above. A denial leaves the switch and view model checked and does not call
        /// UpdateUI.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == REQUEST_CODE)
            {
                if(permissions == null || permissions.Count() < 1) 
                {
                    return;
                }
                if (permissions[0].Equals(global::Android.Manifest.Permission.PostNotifications))
                {
                    if (grantResults[0] == Permission.Granted)
                    {
                        // Only log event for heat settingType
                        if (ViewModel.SettingType == HerdNotificationSettingType.WearableHeat)
                            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Settings, "Heat - Show notifications", $"{notificationSwitch.Checked}");
                        UpdateUI();
                    }
                    else
                    {
                        return;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Asks the app's notification component whether the OS allows notifications for the
        /// setting this screen maps to.
        /// </summary>
        private bool AreSystemNotificationTypesEnabled()
        {
            return MindaApplication.MindaAndroidNotificationComponent.IsAndroidSystemNotificationsEnabled(ViewModel.MappedSetting.Value);
        }

        /// <summary>
        /// The select-all row and the settings list are shown when either the global or the badge
        /// flag is on, and hidden only when both are off.
        /// </summary>
        private void UpdateUI()
        {
            if (ViewModel.NotificationGlobal || ViewModel.NotificationBadge)
            {
                _selectAllView.Visibility = ViewStates.Visible;
                settingsList.Visibility = ViewStates.Visible;
            }
            else
            {
                _selectAllView.Visibility = ViewStates.Gone;
                settingsList.Visibility = ViewStates.Gone;
            }

            _notificationTimerLayout.Visibility = ViewModel.ShouldShowTimerLayout ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The adapter reads ViewModel.Settings through a delegate, so each SetData picks up
        /// whatever list the view model holds at that moment.
        /// </summary>
        private void SetupSettingsAdapter()
        {
            settingsList.Adapter = _settingsAdapter = new SettingsAdapter(this, () => ViewModel.Settings);

            _settingsAdapter.CommandInvoked += (sender, e) =>
            {
                // Only check-change commands from rows are handled; other adapter commands fall
                // through.
                if (e.Command != _settingsAdapter.CheckChangedCommand)
                    return;

                var setting = e.Item;

                if(setting is null)
                    return;

                // If interaction is already disabled, for example while Done is finishing, the tap
                // is dropped without changing the setting.
                if (!InteractionEnabled)
                    return;

                DisableInteraction();

                // The row's Checked value is flipped here, then passed to the view model, and
                // afterwards the list and the select-all state are refreshed to match.
                setting.Checked = !setting.Checked;

                ViewModel.UpdateSetting(setting, true);
                _settingsAdapter.SetData();
                UpdateSelectAllStatus();

                EnableInteraction();
            };

            UpdateSelectAllStatus();
        }

        /// <summary>
        /// Handler for the view model's RefreshData event. It may be raised off the UI thread, so
        /// the work is posted there. The first call only builds the adapter, which also sets the
        /// select-all state.
        /// </summary>
        private void RefreshTable()
        {
            SafeRunOnUiThread(() =>
            {
                if (_settingsAdapter == null)
                {
                    SetupSettingsAdapter();
                    return;
                }

                _settingsAdapter.SetData();
                UpdateSelectAllStatus();
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            InitialiseSwitches();
            RefreshTimePicker();
        }

        /// <summary>
        /// The listener is detached while the picker is set from the stored offset, so these
        /// assignments do not write back through OnTimeChanged.
        /// </summary>
        private void RefreshTimePicker()
        {
            _notificationTimePicker.SetOnTimeChangedListener(null);

            // The offset is added to today's midnight and only hour and minute are kept. For
            // example, 7h30m gives 07:30, and 25h gives 01:00 of the next day, so the hour is 1.
            var notificationTime = DateTime.Now.Date.Add(ViewModel.NotificationTimeOffset);
            _notificationTimePicker.CurrentHour = Java.Lang.Integer.ValueOf(notificationTime.Hour);
            _notificationTimePicker.CurrentMinute = Java.Lang.Integer.ValueOf(notificationTime.Minute);
            _notificationTimePicker.Invalidate();

            _notificationTimePicker.SetOnTimeChangedListener(this);
        }

        /// <summary>
        /// Sets the tri-state checkbox from the rows. No rows checked gives Unchecked, all checked
        /// gives Checked, otherwise Indeterminate: 2 of 5 is Indeterminate. An empty list matches
        /// the first test and shows Unchecked.
        /// </summary>
        private void UpdateSelectAllStatus()
        {
            // Stops ToggleAllChecks from reacting while the checkbox state is set from code.
            _ignoreSelectAllCheckChanged = true;

            var checkedCount = ViewModel.Settings.Count(x => x.Checked);

            if (checkedCount == 0)
            {
                _selectAllCheckbox.CheckboxState = TriStateCheckbox.State.Unchecked;
            }
            else if (checkedCount == ViewModel.Settings.Count)
            {
                _selectAllCheckbox.CheckboxState = TriStateCheckbox.State.Checked;
            }
            else
            {
                _selectAllCheckbox.CheckboxState = TriStateCheckbox.State.Indeterminate;
            }

            _ignoreSelectAllCheckChanged = false;
        }

        /// <summary>
        /// Checked goes to Unchecked and clears every setting. Unchecked and Indeterminate both go
        /// to Checked and set every setting. The checkbox updates at once, while the view model
        /// change runs on a background thread.
        /// </summary>
        private void ToggleAllChecks()
        {
            if (_ignoreSelectAllCheckChanged)
                return;

            _ignoreSelectAllCheckChanged = true;

            switch (_selectAllCheckbox.CheckboxState)
            {
                case TriStateCheckbox.State.Checked:
                    _selectAllCheckbox.CheckboxState = TriStateCheckbox.State.Unchecked;
                    ThreadHelper.RunOnBackgroundThread(() =>
                    {
                        ViewModel.SetAllChecks(false);
                    });

                    break;
                case TriStateCheckbox.State.Indeterminate:
                case TriStateCheckbox.State.Unchecked:
                    _selectAllCheckbox.CheckboxState = TriStateCheckbox.State.Checked;
                    ThreadHelper.RunOnBackgroundThread(() =>
                    {
                        ViewModel.SetAllChecks(true);
                    });
                    break;
            }

            _ignoreSelectAllCheckChanged = false;
        }

        /// <summary>
        /// Every collated notification id for this type is removed first. New notifications are
        /// scheduled only if the global switch is on and at least one setting is checked, which
        /// means the select-all state is not Unchecked.
        /// </summary>
        private void UpdateNotifications()
        {
            var removeIds = ViewModel.GetCollatedHerdLocalNotificationIdsToRemove();

            MindaApplication.RemoveLocalNotifications(removeIds);

            if (notificationSwitch.Checked && _selectAllCheckbox.CheckboxState != TriStateCheckbox.State.Unchecked)
            {
                MindaApplication.AddNewHerdLocalNotifications(ViewModel.MappedSetting);
            }
        }

        /// <summary>
        /// Reads the picker's current values instead of the arguments and stores the time of day as
        /// an offset from midnight, so 18:45 becomes 18h45m.
        /// </summary>
        public void OnTimeChanged(TimePicker view, int hourOfDay, int minute)
        {
            var now = DateTime.Now.Date;
            var dateTimeFromPicker = now.AddHours((int)_notificationTimePicker.CurrentHour).AddMinutes((int)_notificationTimePicker.CurrentMinute);

            ViewModel.NotificationTimeOffset = dateTimeFromPicker - now;
        }

        /// <summary>
        /// Offers to open the system notification settings for this app, and declining turns the
        /// global switch back off.
        /// </summary>
        private void SystemNotificationsOffDialog()
        {
            SafeRunOnUiThread(() =>
            {
                GenericModalViewWithImageDialog customPopUp = new GenericModalViewWithImageDialog();
                customPopUp.Create(Resource.Drawable.notification_settings, ModalViewModel.SystemNotificationSettingsOffViewModel, (s, e) =>
                {
                    customPopUp.Dismiss(s, EventArgs.Empty);
                    try
                    {
                        var targetIntent = new Intent();

                        // Android O (API 26) and later take the app notification settings action
                        // with the package extra. Older versions open the application settings
                        // screen and also get the app_package and app_uid extras.
                        if((int)global::Android.OS.Build.VERSION.SdkInt >= (int) global::Android.OS.BuildVersionCodes.O)
                        {
                            targetIntent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                            // NewTask is added to each intent before the settings activity is
                            // started.
                            targetIntent.AddFlags(ActivityFlags.NewTask);
                            targetIntent.PutExtra("android.provider.extra.APP_PACKAGE", Application.Context.PackageName);
                        }
                        else
                        {
                            targetIntent.SetAction("android.settings.APPLICATION_SETTINGS");
                            targetIntent.AddFlags(ActivityFlags.NewTask);
                            targetIntent.PutExtra("android.provider.extra.APP_PACKAGE", Application.Context.PackageName);
                            targetIntent.PutExtra("app_package", Application.Context.PackageName);
                            targetIntent.PutExtra("app_uid", ApplicationInfo.Uid);
                        }
                        StartActivity(targetIntent);
                    }
                    catch (Exception exception)
                    {
                        // A failure to open settings is logged and swallowed; the switch stays on.
                        LogHelper.Error(TAG, new Exception("Error opening notification settings", exception));
                    }
                }, (s, e) =>
                {
                    ResetNotificationSwitch(false);
                });
            });
        }

        /// <summary>
        /// Sets both the view model and the switch on the UI thread. The ignore flag keeps this
        /// assignment from running the change handler and its dialogs again.
        /// </summary>
        private void ResetNotificationSwitch(bool setting)
        {
            SafeRunOnUiThread(() =>
            {
                _ignoreCheckChange = true;
                ViewModel.NotificationGlobal = setting;
                notificationSwitch.Checked = ViewModel.NotificationGlobal;
                _ignoreCheckChange = false;
                UpdateUI();
            });
        }
    }
}
