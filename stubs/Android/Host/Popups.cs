// Stand-in of the Android host: what the phone would draw over the app (dialogs, toasts,
// notifications), recorded so the device host can show them and press dialog buttons.
using Android.App;
using Android.Widget;

namespace Android.Host
{
    public static class Popups
    {
        private static readonly List<Dialog> _dialogs = new List<Dialog>();

        /// <summary>Dialogs now showing, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs => _dialogs;

        /// <summary>The dialog on top, or null. For an AlertDialog, GetButton((int)DialogButtonType.Positive).PerformClick() presses a button.</summary>
        public static Dialog Current => _dialogs.Count == 0 ? null : _dialogs[^1];

        /// <summary>Every toast shown, in order (lock the list to read it); the device host may clear it after printing.</summary>
        public static List<Toast> Toasts { get; } = new List<Toast>();

        /// <summary>Notifications posted through NotificationManager, by id.</summary>
        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        internal static void Add(Dialog dialog)
        {
            if (!_dialogs.Contains(dialog))
            {
                _dialogs.Add(dialog);
            }
        }

        internal static void Remove(Dialog dialog) => _dialogs.Remove(dialog);

        internal static void CloseOwnedBy(Activity activity)
        {
            foreach (var dialog in _dialogs.Where(d => d.Context == activity).ToList())
            {
                dialog.Detach();
            }
        }
    }
}
