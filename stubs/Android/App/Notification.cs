// Stand-in of the Android host: notifications and alarms. NotificationManager.Notify records the
// notification in Android.Host.Popups.Notifications; a PendingIntent starts its activity (or
// broadcasts to its receiver) when sent; AlarmManager sends it on the UI thread at its time.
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

            /// <summary>
            /// These setters ignore their arguments and store nothing, so vibration, priority,
            /// style, channel and icon have no effect. A notification with no small icon is still
            /// recorded, while Android's Notify rejects it.
            /// </summary>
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

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        /// <summary>The app holds the notification permission (every permission is granted on the stand-in).</summary>
        public bool AreNotificationsEnabled() => true;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                // A second channel with the same id is dropped. Android instead updates the
                // existing channel's name.
                _channels.TryAdd(channel.Id, channel);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
            {
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
            }
        }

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
        private readonly bool _broadcast;
        private readonly int _requestCode;

        private PendingIntent(Context context, Intent intent, bool broadcast, int requestCode)
        {
            _context = context;
            Intent = intent;
            _broadcast = broadcast;
            _requestCode = requestCode;
        }

        public Intent Intent { get; }

        /// <summary>
        /// The flags are ignored, so UpdateCurrent does not put the new extras into a matching
        /// earlier pending intent, as Android does.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, false, requestCode);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, true, requestCode);

        /// <summary>
        /// Starts the intent's activity (what tapping a notification does), or for a broadcast
        /// makes the intent's receiver and hands it the intent.
        /// </summary>
        public void Send()
        {
            if (!_broadcast)
            {
                _context.StartActivity(Intent);
            }
            else if (Intent.Component != null)
            {
                ((BroadcastReceiver)Activator.CreateInstance(Intent.Component)).OnReceive(_context, Intent);
            }
        }

        /// <summary>Two pending intents are the same when kind, request code, action, data and target match (extras do not count).</summary>
        public override bool Equals(object obj) => obj is PendingIntent other && other._broadcast == _broadcast && other._requestCode == _requestCode
            && other.Intent.Component == Intent.Component && other.Intent.Action == Intent.Action && other.Intent.Data?.ToString() == Intent.Data?.ToString();

        /// <summary>
        /// Equals leaves out the intent's MIME type and categories. Android's intent matching
        /// compares both of these as well.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(_broadcast, _requestCode, Intent.Component, Intent.Action);
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1
    }

    /// <summary>Sends each alarm's pending intent on the UI thread at its time (milliseconds since 1970, UTC).</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly Dictionary<PendingIntent, PendingIntent> _alarms = new Dictionary<PendingIntent, PendingIntent>();

        /// <summary>
        /// The alarm type is ignored, and the intent is sent at its exact time. Android treats Set
        /// as inexact from API 19 and may defer the alarm.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (_alarms)
            {
                _alarms.Remove(operation);
                _alarms[operation] = operation;
            }
            var delay = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis) - DateTimeOffset.UtcNow;
            UiThread.Post(() => Fire(operation), delay < TimeSpan.Zero ? TimeSpan.Zero : delay);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                _alarms.Remove(operation);
            }
        }

        private void Fire(PendingIntent operation)
        {
            lock (_alarms)
            {
                // a later Set of the same intent replaced this one, or Cancel removed it
                if (!_alarms.TryGetValue(operation, out var current) || !ReferenceEquals(current, operation))
                {
                    return;
                }
                _alarms.Remove(operation);
            }
            operation.Send();
        }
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

            /// <summary>
            /// Acquire and Release only flip a flag, with no count. Android's wake locks are
            /// reference-counted by default, and a release when the lock is not held throws.
            /// </summary>
            public void Acquire() => IsHeld = true;

            public void Release() => IsHeld = false;
        }
    }
}
