/*
 * Downloads notifications for the user's accessible herds from the web API and turns them into
 * stored local notifications, banners, app tile badges and wearable heat events. The background
 * worker calls JustDoItAsync, which goes through DownloadNotifications; that method stops early if
 * a download is already running, there is no access token, or (unless forced) there is no current
 * herd, and then checks how long it has been since the current herd's last download.
 * DownloadNotificationsSync requests the herds in batches of ten and merges the responses. It then
 * hands global and herd-level parts to their processors, which replace stored records and raise
 * events so listeners can update device notifications and the UI. Finally the shared download
 * timestamp is written to the session herd and passed to the data context for each herd that came
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class NotificationDownloadService : BackgroundWorker
    {
        private const string _classname = "NotificationDownloadService";
        private readonly string TAG = $"{MobileAppConstants.TAG} {_classname}";

        /// <summary>
        /// Normal interval between downloads. The shorter 20-minute interval below is used when the
        /// global wearable heat setting is on; each "AboutToRefresh" constant is one minute below
        /// its interval.
        /// </summary>
        private const int NotificationRefreshTimeMinutes = 120;
        public const int NotificationAboutToRefreshTime = 119;
        private const int WearablesNotificationRefreshTimeMinutes = 20;
        public const int WearablesNotificationAboutToRefreshTime = 19;

        private IMindaMobileAPIService _mindaAPIService;
        private DataContext _dataContext;
        private ApplicationSettings _settings;
        /// <summary>
        /// Guards against overlapping downloads. It is set only after the early-return checks and
        /// cleared in a finally block, so a failed run cannot leave it stuck.
        /// </summary>
        private bool _isDownloading = false;
        /// <summary>
        /// Recomputed on every DownloadNotifications call from the global WearableHeat setting, and
        /// used to choose between the 20-minute and 120-minute intervals.
        /// </summary>
        public bool HasWearableNotifications { get; private set; }

        public event Action NotificationSyncSucceeded;
        public event Action NotificationSyncFail;
        public event Action NewGlobalLocalNotificationDownloaded;
        public event Action RefreshOutageBanners;
        public event Action<NotificationType?> NewHerdLocalNotificationsDownloaded;
        public event Action<List<Guid>> RemoveOldLocalNotifications;

        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public Action RefreshStart { get; set; }
        public Action RefreshFinish { get; set; }

        public NotificationDownloadService(IMindaMobileAPIService mindaAPIService, DataContext dataContext, ApplicationSettings settings)
               : base(_classname, TimeSpan.FromMinutes(2), 5000)
        {
            _mindaAPIService = mindaAPIService;
            _dataContext = dataContext;
            _settings = settings;
        }

        /// <summary>
        /// Always an unforced download, so the herd and interval checks apply on timer runs.
        /// </summary>
        public override async Task JustDoItAsync()
        {
            await DownloadNotifications();
        }

        /// <summary>
        /// force skips the current-herd requirement and the interval check, but not the in-progress
        /// or sign-in checks.
        /// </summary>
        public async Task DownloadNotifications(bool force = false)
        {
            if (_isDownloading)
            {
                return;
            }
            if (_settings.AccessToken == null)
            {
                LogHelper.Info(_classname, "Not Signed In");
                return;
            }
            if (_session.CurrentHerd == null && !force)
            {
                LogHelper.Info(_classname, "No current herd");
                return;
            }

            _isDownloading = true;
            if (_settings.GetNotificationSetting(HerdNotificationSettingType.WearableHeat, HerdNotificationSettingStyle.Global))
            {
                HasWearableNotifications = true;
            }
            else
            {
                HasWearableNotifications = false;
            }
            try
            {
                RefreshStart?.Invoke();
                // Because force is tested first, ShouldDownloadNotifications only runs when a
                // current herd is known to exist. Example: last download at 10:00 with wearable
                // heat on runs again from 10:20; with it off, from 12:00.
                if (force || ShouldDownloadNotifications())
                {
                    await DownloadNotificationsSync();
                }
                // Invoked even when the interval check skipped the download;
                // DownloadNotificationsSync handles its own errors, so it normally runs after
                // RefreshStart.
                RefreshFinish?.Invoke();
            }
            finally
            {
                _isDownloading = false;
            }
        }

        private bool ShouldDownloadNotifications()
        {
            // Only the current herd's timestamp decides whether all accessible herds are
            // downloaded.
            return (DateTime.Now - _session.CurrentHerd
                .NotificationsLastDownloaded)
                .TotalMinutes >= (HasWearableNotifications ? WearablesNotificationRefreshTimeMinutes : NotificationRefreshTimeMinutes);
        }

        private async Task DownloadNotificationsSync()
        {
            LogHelper.Verbose(_classname, "Downloading notifications");
            // Collects one response per successful batch; the requests built below are grouped by
            // herd number, and each carries a single wearable event date.
            List<NotificationResponseDTO> notificationResponseDTOs = new List<NotificationResponseDTO>();
            // Query for herds in batches to limit call size
            var herds_batched = _dataContext.Herds.GetAccessibleHerdsWithLastWearableEventDate()
                .Select(x => new NotificationRequest()
                {
                    AnimalGroupBpNumber = x.Key,
                    LatestWearableEventDate = (x.First() >= DateTimeExtensions.GetDefaultWearableEventCutOff(DateTime.Now)) ? x.First() : DateTimeExtensions.GetDefaultWearableEventCutOff(DateTime.Now) //only send through events that are after our cutoff, else just default cutoff
                }).Batch(10).ToList();
            // Each batch is one API call; for example, 23 herds give three calls of 10, 10 and 3
            // requests.
            try
            {
                foreach (IEnumerable<NotificationRequest> herd_batch in herds_batched)
                {
                    var response = await _mindaAPIService.GetNotificationsAsync(herd_batch.ToList());
                    // A null response is skipped, so its herds are missing from the merged result
                    // and their download timestamps are not updated.
                    if (response != null)
                    {
                        notificationResponseDTOs.Add(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in any batch discards responses already fetched, so nothing is
                // processed or timestamped in this run.
                LogHelper.Error(_classname, "Failed getting notifications", ex);
                NotificationSyncFail?.Invoke();
                return;
            }

            try
            {
                // Global notifications come from the first response only, while herd dictionaries
                // from all responses are merged. If a herd number appears in two responses,
                // ToDictionary throws and the catch below reports a failed sync. With no
                // responses, Global is null and Herd is empty.
                NotificationResponseDTO notificationResponseDTO = new NotificationResponseDTO()
                {
                    Global = notificationResponseDTOs.FirstOrDefault()?.Global,
                    Herd = notificationResponseDTOs.Where(x => x.Herd != null).SelectMany(dto => dto.Herd).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                };
                // One timestamp is shared by the wearable events' LastDownloadedDate and the herd
                // download times, so they match exactly.
                DateTime now = DateTime.Now;
                ProcessDownloadedNotifications(notificationResponseDTO, now);

                // Herd keys are integers and are converted to strings to compare with
                // AnimalGroupBPNumber.
                var downloadedHerds = notificationResponseDTO.Herd.Select(dto => dto.Key.ToString()).ToList();
                // The in-memory session herd is updated too, so the next interval check sees the
                // new time without reloading the herd.
                if (_session.CurrentHerd != null && downloadedHerds.Contains(_session.CurrentHerd.AnimalGroupBPNumber))
                {
                    _session.CurrentHerd.NotificationsLastDownloaded = now;
                }
                _dataContext.Herds.UpdateHerdNotificationsLastDownloaded(downloadedHerds, now);
                NotificationSyncSucceeded?.Invoke();
            }
            catch (Exception ex)
            {
                LogHelper.Error(_classname, "Failed processing downloaded notifications", ex);
                NotificationSyncFail?.Invoke();
            }
        }

        private void ProcessDownloadedNotifications(NotificationResponseDTO notificationResponseDTO, DateTime notificationsLastDownloaded)
        {
            if (notificationResponseDTO != null)
            {
                ProcessGlobalNotifications(notificationResponseDTO.Global);
                ProcessHerdLevelNotifications(notificationResponseDTO.Herd, notificationsLastDownloaded);
            }
        }

        /// <summary>
        /// Only Local notifications of type ReleaseNotes or Message become global local
        /// notifications (no herd number); other local types are ignored. InAppBanner notifications
        /// become banners. The store calls and events below run even when both lists are empty.
        /// </summary>
        private void ProcessGlobalNotifications(NotificationDetailsDTO globalNotificationDetailsDTO)
        {
            LogHelper.Verbose(_classname, "Processing Global Notifications");
            List<LocalNotification> localNotifications = new List<LocalNotification>();
            List<BannerNotification> bannerNotifications = new List<BannerNotification>();
            if (globalNotificationDetailsDTO != null && globalNotificationDetailsDTO.Any())
            {
                foreach (NotificationDTO dto in globalNotificationDetailsDTO.Where(x => x.NotificationStyle == NotificationStyle.Local).ToList())
                {
                    switch (dto.NotificationType)
                    {
                        case NotificationType.ReleaseNotes:
                        case NotificationType.Message:
                        {
                            LocalNotificationDTO localNotification = dto as LocalNotificationDTO;
                            localNotifications.Add(new LocalNotification(localNotification, null, true));
                            break;
                        }
                    }
                }
                foreach (NotificationDTO dto in globalNotificationDetailsDTO.Where(x => x.NotificationStyle == NotificationStyle.InAppBanner).ToList())
                {
                    BannerNotificationDTO bannerNotification = dto as BannerNotificationDTO;
                    bannerNotifications.Add(new BannerNotification(bannerNotification, null));
                }
            }
            // delete previous global local notifications (if they've been overwritten) and create new global local notifications
            List<Guid> global_ids_to_delete_from_device = _dataContext.Notifications.RefreshGlobalLocalNotifications(localNotifications);
            // Listeners receive the IDs the store returns, which they can use to remove superseded
            // notifications from the device before the new-download event fires.
            RemoveOldLocalNotifications?.Invoke(global_ids_to_delete_from_device);
            NewGlobalLocalNotificationDownloaded?.Invoke();

            // delete previous banner notifications and create new banner notifications
            _dataContext.Notifications.UpdateBannerNotifications(bannerNotifications);
            RefreshOutageBanners?.Invoke();
        }

        /// <summary>
        /// For each herd, DoseDue local notifications become local notifications. WearableHeat
        /// local notifications are also saved as heat events and used to advance the herd's last
        /// wearable event date, which the next request sends. AppTileBadge notifications, except
        /// WearableHeat ones, become app tiles.
        /// </summary>
        private void ProcessHerdLevelNotifications(Dictionary<int, NotificationDetailsDTO> herds, DateTime notificationsLastDownloaded)
        {
            LogHelper.Verbose(_classname, "Processing herd level Notifications");
            List<LocalNotification> localNotifications = new List<LocalNotification>();
            List<AppTileNotification> appTiles = new List<AppTileNotification>();
            if (herds.Any())
            {
                foreach (var herd in herds)
                {
                    foreach (NotificationDTO dto in herd.Value.Where(x => x.NotificationStyle == NotificationStyle.Local).ToList())
                    {
                        switch (dto.NotificationType)
                        {
                            case NotificationType.DoseDue:
                            {
                                LocalNotificationDTO localNotification = dto as LocalNotificationDTO;
                                localNotifications.Add(new LocalNotification(localNotification, herd.Key.ToString(), false));
                                break;
                            }

                            case NotificationType.WearableHeat:
                            {
                                LocalNotificationDTO wearableHeatNotification = dto as LocalNotificationDTO;
                                // Each animal entry becomes one unseen heat event; when the server
                                // gives no CreatedDate, the EventDate is used instead.
                                _dataContext.WearableEvents.AddRange(
                                    wearableHeatNotification.AnimalData.Select(x =>
                                        new WearableEvent()
                                        {
                                            AnimalGroupBPNumber = herd.Key.ToString(),
                                            AnimalKey = x.AnimalKey,
                                            EventId = x.EventId,
                                            EventDate = x.EventDate,
                                            CreatedDate = x.CreatedDate.HasValue ? x.CreatedDate.Value : x.EventDate,
                                            LastDownloadedDate = notificationsLastDownloaded,
                                            Status = WearableEventStatus.Unseen,
                                            Type = WearableEventType.Heat
                                        }
                                    ).ToList());
                                // Max over nullable dates ignores nulls and gives null when every
                                // entry lacks a CreatedDate or the list is empty; the
                                // notification's scheduled date is used then.
                                _dataContext.Herds.UpdateHerdLastWearableEventDate(herd.Key.ToString(), (wearableHeatNotification.AnimalData.Max(x => x.CreatedDate) == null) ? wearableHeatNotification.ScheduledDate.DateTime : wearableHeatNotification.AnimalData.Max(x => x.CreatedDate).Value);

                                // For example, three animals give "{herd name}: 3 heats" and one
                                // gives "{herd name}: 1 heat".
                                wearableHeatNotification.Title = WearableHeatNotificationTitle(wearableHeatNotification.AnimalData.Count, herd.Key.ToString());
                                // The server's schedule is replaced so the notification is due
                                // five seconds after processing.
                                wearableHeatNotification.ScheduledDate = DateTimeOffset.Now.AddSeconds(5);
                                localNotifications.Add(new LocalNotification(wearableHeatNotification, herd.Key.ToString(), false));

                                TroubleshootingSupportService.Instance.RecordEvent(
                                    EventCategory.NotificationDownload,
                                    "Received wearable heat notification",
                                    _settings.DeviceId + " - " + herd.Key.ToString()
                                );
                                break;
                            }
                        }
                    }
                    // WearableHeat is excluded here, so heat badges do not come from app tile
                    // notifications.
                    foreach (NotificationDTO dto in herd.Value.Where(x => x.NotificationStyle == NotificationStyle.AppTileBadge && x.NotificationType != NotificationType.WearableHeat).ToList())
                    {
                        AppTileNotificationDTO appTileNotification = dto as AppTileNotificationDTO;
                        appTiles.Add(new AppTileNotification(appTileNotification, herd.Key.ToString()));
                    }
                }
            }

            // The whole collected list for all herds is passed in one call under the database
            // lock, including when it is empty.
            _dataContext.RunWithDatabaseLock(() => _dataContext.Notifications.ReplaceAppTiles(appTiles));
            // delete previous local notifications (if they've been overwritten) and create new local notifications
            List<Guid> ids_to_delete_from_device = _dataContext.Notifications.RefreshHerdlevelLocalNotifications(localNotifications, _settings.UserID);
            RemoveOldLocalNotifications?.Invoke(ids_to_delete_from_device);
            // null means the event is not tied to a single notification type.
            NewHerdLocalNotificationsDownloaded?.Invoke(null);
        }

        private string WearableHeatNotificationTitle(int count, string animalGroupBpNumber)
        {
            var herdName = _dataContext.Herds.GetName(animalGroupBpNumber);
            return $"{herdName}: {count} heat{((count != 1) ? "s" : "")}";
        }

        /// <summary>
        /// Starts the download on a background thread and returns without waiting for it.
        /// </summary>
        public void DoBackgroundSync(bool force = false)
        {
            ThreadHelper.RunOnBackgroundThread(async () => await DownloadNotifications(force));
        }

        /// <summary>
        /// Builds one banner whose start and end are offsets in seconds from now; for example, 0
        /// and 3600 make it active for the next hour. It goes through the same store call the
        /// global download uses for banners. alertLevel is cast directly to AlertLevel.
        /// </summary>
        public void ForceCreateSingleHomePageBanner(string message, int startInSeconds, int endInSeconds, int alertLevel, int priority = 1)
        {
            List<BannerNotification> bannerNotifications = new List<BannerNotification>();
            DateTimeOffset now = DateTimeOffset.Now;
            BannerNotification notification = new BannerNotification()
            {
                Id = Guid.NewGuid(),
                Message = message,
                Urgency = (AlertLevel)alertLevel,
                Priority = priority,
                StartDate = now.AddSeconds(startInSeconds),
                EndDate = now.AddSeconds(endInSeconds)
            };
            bannerNotifications.Add(notification);
            _dataContext.Notifications.UpdateBannerNotifications(bannerNotifications);
            RefreshOutageBanners?.Invoke();
        }
    }
}
