/*
 * Runs a workflow screen with one switch that turns the app's global local notifications on or
 * off, and two rows that open a detail screen for a given herd notification setting type. Turning
 * the switch on checks the runtime notification permission on newer Android and whether the system
 * allows either of two notification types. If the system blocks both, a dialog offers to open
 * system settings, and the next resume reconciles the switch with what the user chose there.
 * Turning it off cancels the notification IDs the view model reports. The row and switch handlers
 * are detached in OnPause and reattached on every resume.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AndroidX.Core.App;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Notification Settings", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class NotificationSettingsActivity : WorkflowStepBaseActivity
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NotificationSettingsActivity)}";

        /// <summary>
        /// After a row tap, further row taps are ignored for this long, until the timer clears
        /// _tappedOnce.
        /// </summary>
        private const int CLICK_DELAY_MILLISECONDS = 600;
        /// <summary>
        /// OnRequestPermissionsResult compares against the literal 1, so this value must stay 1 for
        /// the permission result to be handled.
        /// </summary>
        private const int REQUEST_CODE = 1;


        public NotificationSettingsActivity() : base(Resource.Layout.NotificationSettingsView) { }
        protected override bool AnalyticsNoSection => true;
        public NotificationSettingsViewModel ViewModel { get; set; }
        protected override string ScreenTitle => ViewModel.Title;
        protected AlertDialog CurrentDialog;
        public GenericModalWithImageViewModel ModalViewModel { get; set; }

        private LinearLayout _notificationAERun => FindViewById<LinearLayout>(Resource.Id.newNotification);
        private Switch _notificationAERunSwitch => FindViewById<Switch>(Resource.Id.newNotificationSwitch);

        /// <summary>
        /// Set while ResetNotificationSwitch changes Checked, so the CheckedChange handler does not
        /// treat that change as a user toggle.
        /// </summary>
        private bool _ignoreCheckChange;
        private bool _tappedOnce;
        /// <summary>
        /// Set when the user leaves for system settings from the dialog, and cleared by the next
        /// InitialiseSwitches.
        /// </summary>
        private bool _awaitingSystemSettings;
        private Timer _notificationSwitchTimer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            ForceHideBanner = true;
            base.OnCreate(savedInstanceState);
        }

        protected override void Initialise()
        {
            Next.Visibility = ViewStates.Gone;
            Back.Visibility = ViewStates.Gone;
            Done.Text = "Done";
            Done.Visibility = ViewStates.Visible;
            Done.Click += (sender, args) =>
            {
                DisableInteraction();
                Finish();
            };

            // A period of -1 ms is Timeout.Infinite, so the timer stays idle until
            // NotificationAERun_Click arms it. Its callback runs on a thread-pool thread and only
            // clears the tap flag.
            _notificationSwitchTimer = new Timer(t => { _tappedOnce = false; }, null, TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));

            FindViewById<LinearLayout>(Resource.Id.tagNotificationConfigurationLayout).Click += (sender, args) => StartActivityWithIntent(HerdNotificationSettingType.DosesDue);
            FindViewById<LinearLayout>(Resource.Id.movementNotificationConfigurationLayout).Click += (sender, args) => StartActivityWithIntent(HerdNotificationSettingType.WearableHeat);

        }

        protected override void OnResume()
        {
            base.OnResume();
            InitialiseSwitches();
        }

        protected override void OnPause()
        {
            // These handlers are added again in InitialiseSwitches from OnResume, so detaching
            // them here keeps them from stacking across pause and resume.
            _notificationAERun.Click -= NotificationAERun_Click;
            _notificationAERunSwitch.CheckedChange -= NotificationAERunSwitch_CheckedChange;
            base.OnPause();
        }

        private void StartActivityWithIntent(HerdNotificationSettingType settingType)
        {
            var intent = new Intent(this, typeof(NotificationSettingsDetailActivity));
            // The setting type travels as an int under this key, and the detail screen must read
            // the same key.
            intent.PutExtra("HerdNotificationSettingType", (int)settingType);
            StartActivity(intent);
        }

        private void InitialiseSwitches()
        {
            // Detaching first means a repeated resume never adds the handlers twice, and setting
            // Checked below does not run the toggle logic.
            _notificationAERun.Click -= NotificationAERun_Click;
            _notificationAERunSwitch.CheckedChange -= NotificationAERunSwitch_CheckedChange;

            // If the system blocks both notification types, the stored setting is forced off. If
            // the user came back from the settings dialog wanting notifications on, they are
            // scheduled now, because the toggle handler returned before scheduling. For example:
            // the user switches on, the types are blocked, the user enables them in settings and
            // returns, and this branch adds the notifications.
            if (!AreSystemNotificationTypesEnabled())
            {
                ViewModel.NotificationAERun = false;
            }
            else if (_awaitingSystemSettings && ViewModel.NotificationAERun)
            {
                MindaApplication.AddNewGlobalLocalNotifications();
            }
            // Cleared in every case, so only the first resume after the dialog counts.
            _awaitingSystemSettings = false;

            _notificationAERunSwitch.Checked = ViewModel.NotificationAERun;

            _notificationAERun.Click += NotificationAERun_Click;
            _notificationAERunSwitch.CheckedChange += NotificationAERunSwitch_CheckedChange;
        }

        private void NotificationAERunSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (_ignoreCheckChange) { return; }

            // The view model takes the new value before any checks, so it stays on while a
            // permission request or the dialog is pending. Scheduling then happens in
            // OnRequestPermissionsResult, on resume, or right here.
            ViewModel.NotificationAERun = args.IsChecked;

            if (args.IsChecked)
            {
                // The post-notifications runtime permission exists only from API 33 (Tiramisu).
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    if (PackageManager.CheckPermission(Manifest.Permission.PostNotifications, PackageName) != global::Android.Content.PM.Permission.Granted)
                    {
                        var permissions = new[] { Manifest.Permission.PostNotifications };
                        RequestPermissions(permissions, REQUEST_CODE);
                        return;
                    }

                    if (!AreSystemNotificationTypesEnabled())
                    {
                        SystemNotificationsOffDialog();
                        return;
                    }
                    MindaApplication.AddNewGlobalLocalNotifications();
                }
                else
                {
                    if (!AreSystemNotificationTypesEnabled())
                    {
                        SystemNotificationsOffDialog();
                        return;
                    }
                    MindaApplication.AddNewGlobalLocalNotifications();
                }
            }
            else
            {
                // Switching off cancels every global local notification ID the view model
                // currently holds.
                List<Guid> notificationsToCancel = ViewModel.GetCurrentGlobalLocalNotificationIds();
                MindaApplication.RemoveLocalNotifications(notificationsToCancel);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == 1)
            {
                // Empty result arrays are ignored and schedule nothing.
                if (permissions == null || permissions.Count() < 1) { return; }

                if (permissions[0].Equals(Manifest.Permission.PostNotifications))
                {
                    // On denial nothing is scheduled, but the switch and view model stay on.
                    if (grantResults[0] != global::Android.Content.PM.Permission.Granted) { return; }
                    MindaApplication.AddNewGlobalLocalNotifications();
                }
            }
        }

        private void NotificationAERun_Click(object sender, EventArgs e)
        {
            // A second row tap within CLICK_DELAY_MILLISECONDS is ignored.
            if (_tappedOnce) { return; }

            // Flipping Checked raises CheckedChange, so a row tap follows the same path as tapping
            // the switch itself.
            _notificationAERunSwitch.Checked = !_notificationAERunSwitch.Checked;
            _tappedOnce = true;
            _notificationSwitchTimer.Change(TimeSpan.FromMilliseconds(CLICK_DELAY_MILLISECONDS), TimeSpan.FromMilliseconds(-1));
        }

        bool AreSystemNotificationTypesEnabled()
        {
            // Returns true if either type is enabled, so notifications count as off only when both
            // are blocked.
            return MindaApplication.MindaAndroidNotificationComponent.IsAndroidSystemNotificationsEnabled(NotificationType.AeRun) ||
                   MindaApplication.MindaAndroidNotificationComponent.IsAndroidSystemNotificationsEnabled(NotificationType.DorvirenOutage);
        }

        void ResetNotificationSwitch(bool setting)
        {
            // The flag brackets the assignment so the CheckedChange handler returns early and does
            // not cancel or schedule anything.
            SafeRunOnUiThread(() =>
            {
                _ignoreCheckChange = true;
                ViewModel.NotificationAERun = setting;
                _notificationAERunSwitch.Checked = ViewModel.NotificationAERun;
                _ignoreCheckChange = false;
            });
        }

        private void SystemNotificationsOffDialog()
        {
            SafeRunOnUiThread(() =>
            {
                var customPopUp = new GenericModalViewWithImageDialog();
                // The first callback sends the user to system settings. The second resets the
                // switch to off.
                customPopUp.Create(Resource.Drawable.ic_warning_icon, ModalViewModel.SystemNotificationSettingsOffViewModel, (s, e) =>
                {
                    customPopUp.Dismiss(s, EventArgs.Empty);
                    // Set before leaving, so the resume after returning from settings schedules
                    // the notifications if the setting is still on.
                    _awaitingSystemSettings = true;
                    try
                    {
                        // From API 26 (O), the per-app notification settings screen is opened by
                        // package name. Older versions fall back to the application settings
                        // action with package and uid extras.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        {
                            Intent intent = new Intent("android.settings.APP_NOTIFICATION_SETTINGS");
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.PutExtra("android.provider.extra.APP_PACKAGE", Application.Context.PackageName);
                            StartActivity(intent);
                        }
                        else
                        {
                            Intent intent = new Intent("android.settings.APPLICATION_SETTINGS");
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.PutExtra("android.provider.extra.APP_PACKAGE", Application.Context.PackageName);
                            intent.PutExtra("app_package", Application.Context.PackageName);
                            intent.PutExtra("app_uid", (int)ApplicationInfo.Uid);
                            StartActivity(intent);
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure is only logged, and _awaitingSystemSettings stays true for the
                        // next resume.
                        LogHelper.Error(TAG, new Exception("Error opening notification settings", ex));
                    }

                }, (s, e) =>
                {
                    // Turns both the view model and the switch off without re-running the toggle
                    // handler.
                    ResetNotificationSwitch(false);
                }, null);

            });
        }

    }
}
