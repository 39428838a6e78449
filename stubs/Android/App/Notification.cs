// Stand-in of the Android host: notifications. NotificationManager.Notify records the
// notification in Android.Host.Popups.Notifications; a PendingIntent starts its activity when sent.
using Android.Content;
using Android.Host;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public List<(string Title, PendingIntent Intent)> Actions { get; } = new List<(string, PendingIntent)>();

        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetNumber(int number) => this;

            public Builder SetVibrate(long[] pattern) => this;

            public Builder SetShowWhen(bool show) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetDefaults(NotificationDefaults defaults) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetStyle(Style style) => this;

            public Builder SetCategory(string category) => this;

            public Builder SetPriority(int priority) => this;

            public Builder SetChannelId(string channelId) => this;

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                _notification.Actions.Add((title, intent));
                return this;
            }

            public Notification Build() => _notification;
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) => this;

            public BigTextStyle SetBigContentTitle(string title) => this;
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1
    }

    public enum NotificationPriority
    {
        Default = 0,
        High = 1
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) => Popups.Notifications[id] = notification;

        public void Cancel(int id) => Popups.Notifications.Remove(id);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;

        private PendingIntent(Context context, Intent intent)
        {
            _context = context;
            Intent = intent;
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        /// <summary>What tapping the notification does: starts the intent's activity.</summary>
        public void Send() => _context.StartActivity(Intent);
    }
}

namespace Android.OS
{
    public enum WakeLockFlags
    {
        Partial = 1
    }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }

            public void Acquire() => IsHeld = true;

            public void Release() => IsHeld = false;
        }
    }
}
