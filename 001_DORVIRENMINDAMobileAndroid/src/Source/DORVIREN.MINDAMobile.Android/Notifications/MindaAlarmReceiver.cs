/*
 * Turns a fired alarm into a system notification for a stored local notification. OnReceive reads
 * the notification's Guid from the intent's id extra and loads it through the data context. It
 * drops the notification when it is missing or its type is switched off in the settings, and
 * otherwise posts a notification that opens the app's launcher activity. A partial wake lock is
 * held from the start of OnReceive until the notification is posted or skipped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Notification = Android.App.Notification;

namespace DORVIREN.MINDAMobile.Android.Components
{
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
    public class MindaAlarmReceiver : BroadcastReceiver
    {
        private DataContext _dataContext;
        private ApplicationSettings _settings;
        private string _title;
        private string _message;

        // We can't pass in the LocalNotificationService here - as it doesn't support the emty constructor required for broadcast receivers
        private Context _applicationContext => global::Android.App.Application.Context;
        private string _packageName => _applicationContext.PackageName;
        private NotificationManager _manager => (NotificationManager)_applicationContext.GetSystemService(Context.NotificationService);

        /// <summary>
        /// Android creates the receiver through this parameterless constructor, so the data context
        /// and settings are resolved from the IoC container here.
        /// </summary>
        public MindaAlarmReceiver()
        {
            _dataContext = IoC.Get<DataContext>();
            _settings = IoC.Get<ApplicationSettings>();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The partial wake lock keeps the CPU running while the notification is looked up and
            // posted, and each return path below releases it.
            var wakeLock = ((PowerManager)context.GetSystemService(Context.PowerService)).NewWakeLock(WakeLockFlags.Partial, "MindaAlarmReceiver");
            wakeLock.Acquire();

            var notificationId = intent.GetStringExtra("id");
            var notification = _dataContext.Notifications.GetLocalNotificationById(Guid.Parse(notificationId));

            if (notification == null)
            {
                wakeLock.Release();
                return;
            }

            // AE run and outage notifications share the NotificationAERun setting, and dose-due
            // notifications use the global DosesDue herd setting. Any other type is always shown.
            switch (notification.NotificationType)
            {
                case NotificationType.AeRun:
                case NotificationType.DorvirenOutage:
                    if (!_settings.NotificationAERun) { wakeLock.Release(); return; }
                    break;
                case NotificationType.DoseDue:
                    if (!IsCustomNotificationSettingOn(HerdNotificationSettingType.DosesDue)) { wakeLock.Release(); return; }
                    break;
            }

            // An empty title falls back to the type's description, and a null message becomes an
            // empty string.
            _title = !string.IsNullOrEmpty(notification.Title) ? notification.Title : notification.NotificationType.Description();
            _message = notification.Message ?? "";

            // Derives an int from the first four bytes of the Guid's byte array, so the same
            // stored notification always maps to the same number.
            var notificationBuilderId = BitConverter.ToInt32(notification.Id.ToByteArray(), 0);

            // int max value wraps to int min value
            if (notificationBuilderId == int.MaxValue)
                notificationBuilderId = int.MinValue;

            // The same number serves as both the pending intent request code and the notification
            // id. Posting the same stored notification again therefore replaces the earlier one
            // instead of adding another.
            var pendingIntentId = notificationBuilderId;

            var launchIntent = GetLauncherActivity();
            // NewTask is needed when starting an activity from a receiver's non-activity context.
            // ClearTop and SingleTop bring an existing launcher activity forward instead of
            // stacking a new one.
            launchIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            PendingIntent pendingIntent = PendingIntent.GetActivity(_applicationContext, pendingIntentId, launchIntent, GetPendingIndentFlags());
            var builder = CreateNotification(pendingIntent, notification);

            _manager.Notify(pendingIntentId, builder.Build());

            LogHelper.Verbose(nameof(MindaAlarmReceiver), $"{builder}");

            wakeLock.Release();
        }

        /// <summary>
        /// From API 31 a pending intent must declare its mutability, so Immutable is added there.
        /// UpdateCurrent lets a repeated request code refresh the stored intent.
        /// </summary>
        private PendingIntentFlags GetPendingIndentFlags()
        {
            if ((int) global::Android.OS.Build.VERSION.SdkInt >= 31) //Android S +
            {
                return PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
            }

            return PendingIntentFlags.UpdateCurrent;
        }

        private Notification.Builder CreateNotification(PendingIntent pendingIntent, LocalNotification notification)
        {
            // Build the notification
            // To avoid WARNING: suggest the use of NotificationCompat.Builder.setColor() is the users choice of style
            // See here for example  :https://forums.xamarin.com/discussion/83807/xamarin-forms-local-notification-with-big-picture
            Notification.Builder builder = new Notification.Builder(_applicationContext)
                .SetContentTitle(_title)
                .SetContentIntent(pendingIntent)
                .SetContentText(_message)
                .SetNumber(0)
                .SetVibrate(null)
                .SetShowWhen(true)
                .SetAutoCancel(true)
                .SetDefaults(NotificationDefaults.All);

            builder.SetSmallIcon(Resource.Drawable.notification_icon);

            // BigTextStyle lets a long message expand instead of being cut to a single line.
            builder.SetStyle(new Notification.BigTextStyle().BigText(_message).SetBigContentTitle(_title));

            // Both action buttons reuse the content pending intent, so either one opens the app
            // just as a tap on the notification does. An action type other than Open or Share adds
            // no button.
            switch (notification.PositiveAction)
            {
                case ActionType.Open:
                    builder.AddAction(Resource.Drawable.icn_microchip, notification.PositiveButtonText, pendingIntent);
                    break;
                case ActionType.Share:
                    builder.AddAction(Resource.Drawable.icn_share, notification.PositiveButtonText, pendingIntent);
                    break;
            }

            switch (notification.NegativeAction)
            {
                case ActionType.Open:
                    builder.AddAction(Resource.Drawable.icn_microchip, notification.NegativeButtonText, pendingIntent);
                    break;
                case ActionType.Share:
                    builder.AddAction(Resource.Drawable.icn_share, notification.NegativeButtonText, pendingIntent);
                    break;
            }

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                builder.SetCategory("reminder");
            }

            // Below API 26 importance comes from the priority set here, and from API 26 it comes
            // from the channel instead.
            if ((int)global::Android.OS.Build.VERSION.SdkInt < 26)
            {
                builder.SetPriority((int)NotificationPriority.High);
            }

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
            {
                // Each notification type gets its own channel id, for example the package name
                // followed by .notificationType.DoseDue.
                builder.SetChannelId($"{_packageName}.notificationType.{notification.NotificationType}");
            }

            return builder;
        }

        private long SetDateTime(DateTime notificationTime)
        {
            TimeSpan diff = notificationTime - DateTime.Now;
            var milliSeconds = (long)diff.TotalMilliseconds;
            return milliSeconds <= 0 ? 0 : milliSeconds;
        }

        private Intent GetLauncherActivity()
        {
            var packageName = global::Android.App.Application.Context.PackageName;
            return global::Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(packageName);
        }

        private bool IsCustomNotificationSettingOn(HerdNotificationSettingType notificationType)
        {
            // Reads the Global style of the given herd notification setting.
            return _settings.GetNotificationSetting(notificationType, HerdNotificationSettingStyle.Global);
        }
    }
}
