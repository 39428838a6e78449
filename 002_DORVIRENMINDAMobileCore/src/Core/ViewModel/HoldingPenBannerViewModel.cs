/*
 * Works out which banner the holding pen screens show, and whether their events can be deleted or
 * approved, from connectivity, the last holding pen sync and any outage. Callers set IsOnline and
 * then call UpdateNotificationsBanners. That call refreshes the outage flag used by IsApprovable
 * and replaces BannerInfo.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The status banner of the holding pen screens, and whether their events can be actioned
    /// (deleted, approved) right now
    /// </summary>
    public class HoldingPenBannerViewModel
    {
        #region Private Fields

        private DataContext _dataContext;

        private bool _isOutageInProgress;

        /// <summary>
        /// Resolved from the IoC container on every read rather than held.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        #endregion Private Fields

        public HoldingPenBannerViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            // Starts with no banner until UpdateNotificationsBanners runs.
            BannerInfo = new HoldingPenBannerInfo(HoldingPenBannerType.None, string.Empty);
        }

        #region Public Properties

        public bool IsOnline { get; set; }

        /// <summary>
        /// Anything but an explicit false from the session counts as succeeded.
        /// </summary>
        public bool HoldingPenLastSyncSuceeded => _session.HoldingPenLastSyncSucceeded != false;

        /// <summary>
        /// Events can be selected and deleted: the phone is online and MINDA answered the last holding pen sync
        /// </summary>
        public bool IsActionable => IsOnline && HoldingPenLastSyncSuceeded;

        /// <summary>
        /// Events can be approved: as for actioning, and no MINDA outage is in progress
        /// </summary>
        public bool IsApprovable => IsActionable && !_isOutageInProgress;

        public HoldingPenBannerInfo BannerInfo { get; private set; }

        #endregion Public Properties

        public void UpdateNotificationsBanners()
        {
            // Read first, even when offline, so IsApprovable reflects the latest outage state
            // whichever banner is chosen.
            _isOutageInProgress = _dataContext.Notifications.OutageInProgress();

            // Checks run in priority order: offline, then a failed sync, then an outage; only the
            // first that applies sets the banner.
            if (!IsOnline)
            {
                BannerInfo = new HoldingPenBannerInfo(HoldingPenBannerType.Warning, "You are offline. Events can be approved or deleted once you are connected.");
            }
            else if (!HoldingPenLastSyncSuceeded)
            {
                BannerInfo = new HoldingPenBannerInfo(HoldingPenBannerType.Error, "Unable to connect to MINDA. Events can be approved or deleted once the connection is back.");
            }
            else if (_isOutageInProgress)
            {
                var banner = _dataContext.Notifications.GetHighestPriorityActiveBanner();
                // With no active banner, the level falls back to Warning and the message to empty
                // text.
                BannerInfo = new HoldingPenBannerInfo(ToBannerType(banner?.Urgency ?? AlertLevel.Warning), banner?.Message ?? string.Empty);
            }
            else
            {
                BannerInfo = new HoldingPenBannerInfo(HoldingPenBannerType.None, string.Empty);
            }
        }

        /// <summary>
        /// Error and Warning keep their level; every other alert level shows as Info.
        /// </summary>
        private static HoldingPenBannerType ToBannerType(AlertLevel urgency)
        {
            switch (urgency)
            {
                case AlertLevel.Error:
                    return HoldingPenBannerType.Error;
                case AlertLevel.Warning:
                    return HoldingPenBannerType.Warning;
                default:
                    return HoldingPenBannerType.Info;
            }
        }
    }

    public class HoldingPenBannerInfo
    {
        public HoldingPenBannerInfo(HoldingPenBannerType type, string message)
        {
            Type = type;
            Message = message;
        }

        public HoldingPenBannerType Type { get; }

        public string Message { get; }
    }
}
