/*
 * Starts the app's services once per process and keeps them for the screens. OnCreate registers
 * the log service before the bootstrapper runs and then adds the OAuth client built from the app's
 * credentials. It then resolves each service from the IoC container into the properties and wires
 * the notification download events to scheduling and cancelling local notifications. Next it
 * starts connectivity, Bluetooth and the four sync services, and suspends the sync services at
 * once if background sync is off. SuspendSyncServices and ResumeSyncServices always act on the
 * same four sync services together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Android.Infrastructure;
using DORVIREN.MINDAMobile.Android.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using LogService = DORVIREN.MINDASuite.Core.Android.Services.LogService;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using TinyIoC;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The app: runs the bootstrapper, starts the background sync services and the connectivity watch, and gives the
    /// screens the services they listen to (sync, upload, holding pen, notifications, the EID wand).
    /// </summary>
    [Application(Label = "MINDA")]
    public class MindaMobileApplication : Application
    {
        /// <summary>The app as a client of the MINDA sign-in server.</summary>
        private const string OAuthClientId = "minda-mobile";
        private const string OAuthClientSecret = "minda-mobile-secret";

        /// <summary>
        /// The Xamarin.Android runtime calls this constructor with the handle of the Java object it
        /// wraps, so an Application subclass needs it.
        /// </summary>
        public MindaMobileApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        #region Services

        public DownloadService DownloadService { get; private set; }

        public UploadService UploadService { get; private set; }

        public HoldingPenDownloadService HoldingPenDownloadService { get; private set; }

        public NotificationDownloadService NotificationDownloadService { get; private set; }

        public AnimalNotesDownloadService AnimalNotesDownloadService { get; private set; }

        public ConnectivityService ConnectivityService { get; private set; }

        public AndroidBluetoothService BluetoothService { get; private set; }

        public MindaAndroidNotificationComponent MindaAndroidNotificationComponent { get; private set; }

        #endregion

        /// <summary>The screen in front, for dialogs raised away from a screen.</summary>
        public Activity CurrentActivity { get; set; }

        /// <summary>Raised when the tile and menu badges need counting again.</summary>
        public Action RefreshBadges;

        public override void OnCreate()
        {
            base.OnCreate();

            // Registered before the bootstrapper runs, so it is already in the container for
            // anything the bootstrapper resolves.
            TinyIoCContainer.Current.Register<ILogService, LogService>().AsSingleton();
            new AndroidBootstrapper().Run();
            // The shared bootstrapper names the OAuth client by type only; the app's credentials make it.
            TinyIoCContainer.Current.Register(new OAuth2Client(OAuthClientId, OAuthClientSecret));

            // Resolved only after the bootstrapper and the OAuth client are registered, and kept
            // in the properties that the screens read.
            DownloadService = IoC.Get<DownloadService>();
            UploadService = IoC.Get<UploadService>();
            HoldingPenDownloadService = IoC.Get<HoldingPenDownloadService>();
            NotificationDownloadService = IoC.Get<NotificationDownloadService>();
            AnimalNotesDownloadService = IoC.Get<AnimalNotesDownloadService>();
            ConnectivityService = IoC.Get<ConnectivityService>();
            BluetoothService = IoC.Get<AndroidBluetoothService>();
            MindaAndroidNotificationComponent = IoC.Get<MindaAndroidNotificationComponent>();

            // The handlers are attached before the services start, so an event raised soon after
            // Start still has a subscriber.
            NotificationDownloadService.NewGlobalLocalNotificationDownloaded += AddNewGlobalLocalNotifications;
            NotificationDownloadService.NewHerdLocalNotificationsDownloaded += AddNewHerdLocalNotifications;
            NotificationDownloadService.RemoveOldLocalNotifications += RemoveLocalNotifications;
            // The null-conditional call lets a sync finish quietly when no screen has set
            // RefreshBadges.
            NotificationDownloadService.NotificationSyncSucceeded += () => RefreshBadges?.Invoke();

            ConnectivityService.Start();
            BluetoothService.StartService();

            DownloadService.Start();
            UploadService.Start();
            NotificationDownloadService.Start();
            AnimalNotesDownloadService.Start();

            // The sync services are started first and then suspended, so with background sync off
            // they exist in a suspended state that ResumeSyncServices can lift.
            if (!IoC.Get<ApplicationSettings>().BackgroundSync)
            {
                SuspendSyncServices();
            }
        }

        #region Background sync

        /// <summary>
        /// Only the four sync services are suspended; connectivity and the Bluetooth service keep
        /// running.
        /// </summary>
        public void SuspendSyncServices()
        {
            DownloadService.Suspend();
            UploadService.Suspend();
            NotificationDownloadService.Suspend();
            AnimalNotesDownloadService.Suspend();
        }

        public void ResumeSyncServices()
        {
            DownloadService.Resume();
            UploadService.Resume();
            NotificationDownloadService.Resume();
            AnimalNotesDownloadService.Resume();
        }

        #endregion

        #region Local notifications

        /// <summary>Schedules the notifications to every user that are still to come, when the user wants them.</summary>
        public void AddNewGlobalLocalNotifications()
        {
            // When the NotificationAERun setting is off, the method returns before reading any
            // notifications, so nothing is scheduled.
            if (!IoC.Get<ApplicationSettings>().NotificationAERun)
            {
                return;
            }

            foreach (var notification in IoC.Get<DataContext>().Notifications.GetNewGlobalLocalNotifications())
            {
                MindaAndroidNotificationComponent.Schedule(notification);
            }
        }

        /// <summary>Schedules the herds' notifications still to come: those of one type, or all of them.</summary>
        public void AddNewHerdLocalNotifications(NotificationType? notificationType)
        {
            var dataContext = IoC.Get<DataContext>();
            // Herds are passed by their AnimalGroupBPNumber. Only herds from GetAllAccessible
            // count, and the list is built once, so either query gets the same set.
            var herds = dataContext.Herds.GetAllAccessible().Select(x => x.AnimalGroupBPNumber).ToList();

            // With a value, every herd notification of that type is fetched for these herds; with
            // null, only the new herd-level ones are fetched.
            var notifications = notificationType.HasValue
                ? dataContext.Notifications.GetHerdLocalNotificationsOfNotificationType(notificationType.Value, herds)
                : dataContext.Notifications.GetNewHerdLevelLocalNotifications(herds);

            foreach (var notification in notifications)
            {
                MindaAndroidNotificationComponent.Schedule(notification);
            }
        }

        /// <summary>
        /// Each listed id is cancelled in turn; an empty list cancels nothing.
        /// </summary>
        public void RemoveLocalNotifications(List<Guid> notificationIds)
        {
            foreach (var id in notificationIds)
            {
                MindaAndroidNotificationComponent.Cancel(id);
            }
        }

        #endregion
    }
}
