using System;
using Android.App;
using Android.Content;
using Android.OS;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Components
{
    /// <summary>
    /// The phone's side of notifications: a channel per notification type, alarms that raise the downloaded local
    /// notifications at their time (through <see cref="MindaAlarmReceiver"/>), whether the user allows them, and a
    /// signal to redraw the outage banners.
    /// </summary>
    public class MindaAndroidNotificationComponent
    {
        private readonly ApplicationSettings _settings;
        private readonly DataContext _dataContext;

        private Context Context => Application.Context;
        private NotificationManager NotificationManager => (NotificationManager)Context.GetSystemService(Context.NotificationService);
        private AlarmManager AlarmManager => (AlarmManager)Context.GetSystemService(Context.AlarmService);

        /// <summary>Raised when the outage banners have changed.</summary>
        public event Action RefreshBannerUI;

        public MindaAndroidNotificationComponent(ApplicationSettings settings, DataContext dataContext, NotificationDownloadService notificationService)
        {
            _settings = settings;
            _dataContext = dataContext;

            notificationService.RefreshOutageBanners += () => RefreshBannerUI?.Invoke();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                foreach (NotificationType type in Enum.GetValues(typeof(NotificationType)))
                {
                    NotificationManager.CreateNotificationChannel(new NotificationChannel(ChannelId(type), type.Description(), NotificationImportance.High));
                }
            }
        }

        /// <summary>Whether the phone lets the app show notifications of this type.</summary>
        public bool IsAndroidSystemNotificationsEnabled(NotificationType type)
        {
            if (!NotificationManager.AreNotificationsEnabled())
            {
                return false;
            }

            return Build.VERSION.SdkInt < BuildVersionCodes.O
                || NotificationManager.GetNotificationChannel(ChannelId(type))?.Importance != NotificationImportance.None;
        }

        /// <summary>Turns a herd notification setting on or off for every herd the user has.</summary>
        public void ConfigureHerdSettings(HerdNotificationSettingType type, bool value)
        {
            foreach (var herd in _dataContext.Herds.GetAllAccessible())
            {
                _settings.SetNotificationSettingForHerd(type, value, herd.AnimalGroupBPNumber);
            }
        }

        /// <summary>Sets an alarm that raises the notification at its scheduled time.</summary>
        public void Schedule(LocalNotification notification)
        {
            AlarmManager.Set(AlarmType.RtcWakeup, notification.ScheduledDate.ToUnixTimeMilliseconds(), AlarmIntent(notification.Id));
        }

        public void Cancel(Guid notificationId)
        {
            AlarmManager.Cancel(AlarmIntent(notificationId));
        }

        private PendingIntent AlarmIntent(Guid notificationId)
        {
            var intent = new Intent(Context, typeof(MindaAlarmReceiver));
            intent.PutExtra("id", notificationId.ToString());

            return PendingIntent.GetBroadcast(Context, BitConverter.ToInt32(notificationId.ToByteArray(), 0), intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }

        /// <summary>The channel <see cref="MindaAlarmReceiver"/> posts a notification of this type to.</summary>
        private string ChannelId(NotificationType type) => $"{Context.PackageName}.notificationType.{type}";
    }
}
