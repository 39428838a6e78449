/*
 * Backs the home screen. It keeps the selected herd, farm and section in ApplicationSettings,
 * keeps the loaded Herd and Farm on the shared ApplicationSession (resolved from IoC on every
 * access), and reads local data through DataContext. SelectHerd and SelectFarm either use data
 * already stored locally or start a download on a thread-pool thread. Either way they report the
 * outcome by raising AnimalsLoadComplete or PaddocksLoadComplete, so handlers may run off the UI
 * thread. It also supplies the outage banner fields, sign-out, notification onboarding state and
 * bulk changes of editing records to uploadable.
 */
using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Net;
using DORVIREN.MINDAMobile.Core.Events;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HomeViewModel
    {
        #region Services

        ApplicationSettings _settings;
        DownloadService _refreshService;
        HoldingPenDownloadService _holdingPenService;
        IMindaMobileAPIService _mindaAPIService;
        DataContext _dataContext;
        #endregion

        /// <summary>
        /// Set while a herd download queued by SelectHerd is running; a second queued download that
        /// sees it set returns without doing anything.
        /// </summary>
        public bool IsLoadingHerd;

        /// <summary>
        /// Resolved from IoC on each access rather than stored, so every read and write goes to
        /// whatever session instance the container currently holds.
        /// </summary>
        private ApplicationSession _session
        {
            get
            {
                return IoC.Get<ApplicationSession>();
            }
        }

        public bool ShouldResetTabOnShow
        {
            get;
            set;
        }

        public event EventHandler<PaddocksLoadedEventArgs> PaddocksLoadComplete;

        #region Navigation

        public Herd CurrentHerd
        {
            get
            {
                return _session.CurrentHerd;
            }
        }


        public MindaSection CurrentApplication
        {
            get
            {
                return _settings.CurrentSection;
            }
            set
            {
                _settings.CurrentSection = value;
            }
        }

        public Farm CurrentFarm
        {
            get
            {
                return _session.CurrentFarm;
            }
        }

        /// <summary>
        /// Lookup shows "Home", Pasture shows the current farm and every other section shows the
        /// current herd. For example, the Pasture section with farm "Hill" owned by "Smith" gives
        /// "Hill Smith".
        /// </summary>
        public string NavigationTitle
        {
            get
            {
                switch (_settings.CurrentSection)
                {
                    case MindaSection.Lookup:
                        return "Home";
                    case MindaSection.Pasture:
                        if (CurrentFarm == null)
                        {
                            return "No farm available";
                        }
                        return $"{CurrentFarm.Name} {CurrentFarm.OwnerName}";
                    default:
                        if (CurrentHerd == null)
                        {
                            return "No herd available";
                        }
                        return $"{CurrentHerd.Name} {CurrentHerd.CustomerName}";
                }
            }
        }



        #endregion

        #region Event Handlers

        public event EventHandler<AnimalsLoadedEventArgs> AnimalsLoadComplete;

        #endregion


        #region Herd Data
        /// <summary>
        /// True only when a herd is selected in settings and the session holds no herd or a
        /// different one. For example, selected "A" with current herd "B" gives true, while
        /// selected "A" with current herd "A" gives false.
        /// </summary>
        public bool ShouldLoadAnimals
        {
            get
            {
                var noHerdIsSelected = string.IsNullOrEmpty(_settings.SelectedHerdBPNumber);
                var wasNotPreviouslyDownloaded = CurrentHerd == null || CurrentHerd.AnimalGroupBPNumber != _settings.SelectedHerdBPNumber;
                return !noHerdIsSelected && wasNotPreviouslyDownloaded;
            }

        }

        /// <summary>
        /// SelectedFarmID is nullable; the ?? default(int) only matters when it is null, and that
        /// case is already excluded by noFarmIsSelected.
        /// </summary>
        public bool ShouldLoadPaddocks
        {
            get
            {
                var noFarmIsSelected = _settings.SelectedFarmID == null;
                var wasNotPreviouslyDownloaded = CurrentFarm == null || CurrentFarm.ID != (_settings.SelectedFarmID ?? default(int));
                return !noFarmIsSelected && wasNotPreviouslyDownloaded;
            }
        }

        public bool HasOutageNotifications => _dataContext.Notifications.HasBannerNotifications();

        /// <summary>
        /// With no active banner, the fields fall back to an empty message, DateTimeOffset.MinValue
        /// for both times and Info urgency, so the view never reads null.
        /// </summary>
        public void UpdateOutageNotificationsBanner()
        {
            var currentOutageNotification = _dataContext.Notifications.GetHighestPriorityActiveBanner();
            OutageBannerMessage = currentOutageNotification?.Message ?? "";
            OutageStartTime = currentOutageNotification?.StartDate ?? DateTimeOffset.MinValue;
            OutageEndTime = currentOutageNotification?.EndDate ?? DateTimeOffset.MinValue;
            OutageUrgency = currentOutageNotification?.Urgency ?? AlertLevel.Info;
        }

        public DateTimeOffset OutageStartTime { get; private set; }

        public DateTimeOffset OutageEndTime { get; private set; }

        public AlertLevel OutageUrgency { get; private set; }

        public string OutageBannerMessage { get; private set; }

        public void ClearHerd()
        {
            _settings.SelectedHerdBPNumber = null;
            _session.CurrentHerd = null;
        }

        public void ClearFarm()
        {
            _settings.SelectedFarmID = null;
            _session.CurrentFarm = null;
        }

        /// <summary>
        /// Local herd and farm selections are cleared before the API sign-out, so they are already
        /// gone even if that call fails.
        /// </summary>
        public void SignOut()
        {
            ClearHerd();
            ClearFarm();
            _mindaAPIService.SignOut();
        }

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(HomeViewModel)}";

        public HomeViewModel(
                ApplicationSettings settings,
                DownloadService refreshService,
                HoldingPenDownloadService holdingPenService,
                DataContext dataContext,
                IMindaMobileAPIService mindaAPIService
            )
        {
            _settings = settings;
            _refreshService = refreshService;
            _dataContext = dataContext;
            _mindaAPIService = mindaAPIService;
            _holdingPenService = holdingPenService;
        }


        /// <summary>
        /// Looks up a herd from local storage only; nothing is downloaded.
        /// </summary>
        public Herd GetHerd(string animalGroupBPNumber)
        {
            return _dataContext.Herds.Get(animalGroupBPNumber);
        }

        public bool AnimalsExistForHerd(string animalGroupBPNumber)
        {
            var isThereData = _dataContext.Animals.AnimalsExistForHerd(animalGroupBPNumber);
            return isThereData;
        }

        /// <summary>
        /// A herd without local animals is treated as unusable: it is also cleared from the
        /// session, and the method returns false.
        /// </summary>
        public bool AnimalsExistForCurrentHerd()
        {
            if (CurrentHerd == null || _dataContext.Animals.AnimalsExistForHerd(CurrentHerd.AnimalGroupBPNumber) == false)
            {
                _session.CurrentHerd = null;
                return false;
            }
            return true;
        }
        /// <summary>
        /// With no local animals, a download is queued and the method returns at once; the result
        /// comes later through AnimalsLoadComplete. With local animals, the herd is loaded
        /// synchronously, and a refresh and a holding-pen sync are scheduled.
        /// </summary>
        public void SelectHerd(string animalGroupBPNumber)
        {
            if (string.IsNullOrWhiteSpace(animalGroupBPNumber))
            {
                throw new ArgumentException("Need a valid animal group bp number");
            }

            if (!AnimalsExistForHerd(animalGroupBPNumber))
            {
                LogHelper.Verbose(TAG, "No animals exist for the currently selected herd.");
                System.Threading.ThreadPool.QueueUserWorkItem(async context =>
                {
                    if (IsLoadingHerd)
                    {
                        return;
                    }

                    IsLoadingHerd = true;

                    try
                    {
                        await _refreshService.DownloadAnimalsSyncAsync(animalGroupBPNumber);

                        // Raises true even when the download brings back no animals, so a true
                        // result does not by itself mean the herd has animals; only exceptions
                        // give false.
                        if (_dataContext.Animals.AnimalsExistForHerd(animalGroupBPNumber))
                        {
                            _holdingPenService.DoBackgroundSync(animalGroupBPNumber);
                            LoadAnimals(animalGroupBPNumber);
                        }
                        else
                        {
                            OnAnimalsLoaded(true,animalGroupBPNumber);
                        }
                    }
                    catch (WebException ws)
                    {
                        LogHelper.Error(TAG, $"Web error requesting uri: {ws.Response?.ResponseUri?.ToString() ?? "unknown"}", ws);
                        OnAnimalsLoaded(false,animalGroupBPNumber);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(TAG, ex);
                        OnAnimalsLoaded(false,animalGroupBPNumber);
                    }

                    // Reached after either catch as well, because both catches swallow the
                    // exception, so the guard is released after a failed download too.
                    IsLoadingHerd = false;
                });

                return;
            }

            LogHelper.Verbose(TAG, "Animals already exist for the currently selected herd.");
            LoadAnimals(animalGroupBPNumber);

            // Must run after LoadAnimals, which sets _session.CurrentHerd; LastDownloaded is
            // stamped on that session herd.
            if (ShouldHerdRefresh(animalGroupBPNumber))
            {
                _refreshService.ForceNext();
                _session.CurrentHerd.LastDownloaded = DateTime.Now;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(w =>
            {
                _holdingPenService.DoBackgroundSync(animalGroupBPNumber);
            });
        }

        /// <summary>
        /// Stores the selection, puts the stored herd on the session, refreshes its cached details,
        /// and falls back to the Lookup section when the current section is not enabled for this
        /// herd. It then raises AnimalsLoadComplete with true.
        /// </summary>
        private void LoadAnimals(string animalGroupBPNumber)
        {
            _settings.SelectedHerdBPNumber = animalGroupBPNumber;
            _session.CurrentHerd = _dataContext.Herds.Get(animalGroupBPNumber);
            UpdateCachedHerdDetails(_settings.SelectedHerdBPNumber);

            if (!_session.ShouldEnableSection(_settings.CurrentSection))
            {
                _settings.CurrentSection = MindaSection.Lookup;
            }

            OnAnimalsLoaded(true,animalGroupBPNumber);
        }

        /// <summary>
        /// The session cache is updated only when both a last-sync status and NAIT details exist
        /// for the herd; otherwise the cached details are left as they were.
        /// </summary>
        public void UpdateCachedHerdDetails(string animalGroupBPNumber)
        {
            var lastSyncStatus = _dataContext.LastSyncStatus.Get(animalGroupBPNumber);
            var naitDetails = _dataContext.NaitDetails.GetForHerd(animalGroupBPNumber);

            if (lastSyncStatus != null && naitDetails != null)
            {
                _session.UpdateCachedHerdDetails(lastSyncStatus.LastSyncedFeature, naitDetails.Enrolled, animalGroupBPNumber);
            }
        }

        public bool ShouldHerdRefresh(string animalGroupBPNumber)
        {
            return _dataContext.Herds.Get(animalGroupBPNumber).ShouldRefresh;
        }

        public bool ShouldFarmRefresh(int farmID)
        {
            return _dataContext.Farms.Get(farmID).ShouldRefresh;
        }

        private void OnAnimalsLoaded(bool animalsLoaded, string animalGroupBpNumber)
        {
            if(AnimalsLoadComplete != null)
            {
                AnimalsLoadComplete(this, new AnimalsLoadedEventArgs(animalsLoaded, animalGroupBpNumber));
            }
        }




        /// <summary>
        /// ArePaddocksLoaded is reset before anything else, so it reads false until a completion
        /// event updates it. Paddocks are downloaded when none are stored, or when the farm wants a
        /// refresh and isConnected is true. The non-short-circuit &amp; binds tighter than ||, so
        /// ShouldFarmRefresh runs even offline.
        /// </summary>
        public void SelectFarm(int farmID,bool isConnected)
        {
            _session.ArePaddocksLoaded = false;
            _settings.SelectedFarmID = farmID;
            _session.CurrentFarm = _dataContext.Farms.Get(farmID);
            LogHelper.Verbose(TAG, $"SelectFarm {farmID}");
            if (PaddocksExistForFarm(farmID) == false || ShouldFarmRefresh(farmID) & isConnected)
            {
                LogHelper.Verbose(TAG, $"No paddocks exist for the currently selected farm.");
                // Runs through the overridable RunOnBackgroundThread hook. The async lambda
                // becomes a fire-and-forget delegate, so the try/catch inside it is the only place
                // its exceptions are handled.
                RunOnBackgroundThread(async () =>
                {
                    try
                    {
                        await _refreshService.DownloadPaddocksAsync(farmID);
                        // A completed download reports whether paddocks now exist, with error and
                        // backgroundSync both false.
                        OnPaddocksLoaded(_dataContext.Farms.PaddocksExistForFarm(farmID), false, false, true);
                    }
                    catch (Exception e)
                    {
                        var webException = e as WebException;
                        // An HTTP 403 means access to the farm was lost. The farm ID is removed
                        // from settings, and the event reports no paddocks with error false and
                        // backgroundSync true. Every other failure reports error true.
                        if (webException != null && webException.Status == WebExceptionStatus.ProtocolError)
                        {
                            var response = webException.Response as HttpWebResponse;
                            if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                LogHelper.Info(TAG,"Lost permission to farm, deselecting");
                                _settings.SelectedFarmID = null;
                                OnPaddocksLoaded(false, false, true, true);
                                return;
                            }
                        }
                        LogHelper.Error(TAG,e);
                        OnPaddocksLoaded(false, true, false, true);
                    }
                });
            }
            else
            {
                LogHelper.Verbose(TAG, "Paddocks already exist for the currently selected farm.");
                OnPaddocksLoaded(true, false, true, true);
            }
        }

        /// <summary>
        /// The session flag is written only when a handler is attached. The four flags are passed
        /// to PaddocksLoadedEventArgs by position, so their order must match its constructor.
        /// </summary>
        private void OnPaddocksLoaded(bool paddocksLoaded, bool error, bool backgroundSync, bool wasFarmChanged = false)
        {
            if (PaddocksLoadComplete != null)
            {
                _session.ArePaddocksLoaded = paddocksLoaded;
                PaddocksLoadComplete(this, new PaddocksLoadedEventArgs(paddocksLoaded, error, backgroundSync, wasFarmChanged));
            }
        }

        public bool PaddocksExistForFarm(int farmID)
        {
            return _dataContext.Farms.PaddocksExistForFarm(farmID);
        }

        /// <summary>
        /// Moves both animal events and NAIT-only records out of editing in one call.
        /// </summary>
        public void ChangeEditingEventsToUploadable()
        {
            _dataContext.AnimalEvents.ChangeEditingToUploadable();
            _dataContext.NaitOnly.ChangeEditingToUploadable();
        }

        public void ChangePendingGroupsToUploadable()
        {
            _dataContext.Groups.ChangeEditingToUploadable();
        }

        public void ChangeEditingChecklistsToUploadable()
        {
            _dataContext.Checklists.ChangeEditingToUploadable();
        }
        public bool HasSeenNotificationOnboarding
        {
            get { return _settings.SeenNotificationOnboardingDialog; }
            set { _settings.SeenNotificationOnboardingDialog = value; }
        }

        /// <summary>
        /// Runs the specified action on a background thread
        /// </summary>
        /// <param name="action">Action.</param>
        protected virtual void RunOnBackgroundThread(Action action)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(context => action());
        }

        /// <summary>
        /// Both onboarding buttons mark the dialog as seen; they differ only in the label recorded
        /// with the support event.
        /// </summary>
        public void OnBoardNegativeClick() 
        {
            HasSeenNotificationOnboarding = true;

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Settings, "Onboarding", "Click dismiss");
        }

        public void OnBoardPositiveClick() 
        {
            HasSeenNotificationOnboarding = true;

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Settings, "Onboarding", "Click configure");
        }

        /// <summary>
        /// True when wearable-heat notifications are on globally or as a badge and no accessible
        /// herd has its own wearable-heat setting enabled. All on an empty list returns true, so
        /// with no accessible herds the result is true whenever either setting is on.
        /// </summary>
        public bool ShouldSetHerdNotificationSettingsForWearableHeats() 
        {
            if (_settings.GetNotificationSetting(HerdNotificationSettingType.WearableHeat, HerdNotificationSettingStyle.Global)
                || _settings.GetNotificationSetting(HerdNotificationSettingType.WearableHeat, HerdNotificationSettingStyle.Badge))
            {
                return _dataContext.Herds.GetAllAccessible()
                    .Select(x => x.AnimalGroupBPNumber)
                    .ToList()
                    .All(x => false == _settings.GetNotificationSettingForHerd(HerdNotificationSettingType.WearableHeat, x));
            }
            return false;
        }

        public bool HasWearableNotificationSetting() 
        {
            return _settings.GetNotificationSetting(HerdNotificationSettingType.WearableHeat, HerdNotificationSettingStyle.Badge)
                || _settings.GetNotificationSetting(HerdNotificationSettingType.WearableHeat, HerdNotificationSettingStyle.Global);
        }
        #endregion
    }
}
