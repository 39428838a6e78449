/*
 * Exposes one notification type's per-herd settings, and the top-level notifications screen state,
 * to a view, reading and writing every flag through ApplicationSettings keyed by SettingType.
 * SettingType must be set before Initialise runs. Initialise builds a herd-name-to-number map from
 * the accessible herds and one checkbox model per herd, then fires RefreshData. Checkbox changes
 * are written back through UpdateSetting, which looks the herd number up by name in that map. The
 * summary model caches whether exactly one herd is accessible and passes global notification
 * queries through to the data context.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NotificationSettingsDetailViewModel
    {
        private ApplicationSettings _settings;
        private DataContext _context;

        /// <summary>
        /// Callback the view assigns to redraw; it is invoked after Initialise and SetAllChecks,
        /// and skipped while null.
        /// </summary>
        public Action RefreshData;

        /// <summary>
        /// Keyed by herd name with the BP number as value; ToDictionary throws if two accessible
        /// herds share a name.
        /// </summary>
        public Dictionary<string, string> Herds { get; private set; }
        public HerdNotificationSettingType SettingType { get; set; }
        /// <summary>
        /// Null for any setting type other than WearableHeat and DosesDue;
        /// GetCollatedHerdLocalNotificationIdsToRemove reads its Value, so it needs one of those
        /// two types.
        /// </summary>
        public NotificationType? MappedSetting { get { return MapSettingType(SettingType); } }
        public bool ShowWearableHeatSetupRequiredDialog
        {
            get
            {
                // True only for wearable heat while both the badge and the global switch are off.
                return SettingType == HerdNotificationSettingType.WearableHeat && !NotificationBadge && !NotificationGlobal;
            }
        }

        public string Title { get { return SettingType.Description(); } }
        public string TimeText { get { return "Notification time"; } }
        public string NotificationSwitchText { get { return "Show notifications"; } }
        public string BadgeSwitchText { get { return "Show badges"; } }
        public string SelectAllText { get { return "All herds"; } }

        /// <summary>
        /// Stored per setting type under the Time style; reads and writes go straight to
        /// ApplicationSettings with no local copy.
        /// </summary>
        public TimeSpan NotificationTimeOffset
        {
            get
            {
                return _settings.GetNotificationSettingTimeSpan(SettingType, HerdNotificationSettingStyle.Time);
            }
            set
            {
                _settings.SetNotificationSettingTimeSpan(SettingType, HerdNotificationSettingStyle.Time, value);
            }
        }

        public bool NotificationGlobal
        {
            get
            {
                return _settings.GetNotificationSetting(SettingType, HerdNotificationSettingStyle.Global);
            }
            set
            {
                _settings.SetNotificationSetting(SettingType, HerdNotificationSettingStyle.Global, value);
            }
        }
        
        public bool NotificationBadge
        {
            get
            {
                return _settings.GetNotificationSetting(SettingType, HerdNotificationSettingStyle.Badge);
            }
            set
            {
                _settings.SetNotificationSetting(SettingType, HerdNotificationSettingStyle.Badge, value);
            }
        }


        public bool ShouldShowTimerLayout
        {
            get
            {
                // Wearable heat never shows the time layout, even with notifications on; other
                // types show it only while the global switch is on.
                return NotificationGlobal && 
                    SettingType != HerdNotificationSettingType.WearableHeat;
            }
        }

        /// <summary>
        /// Empty until Initialise replaces the whole list.
        /// </summary>
        public List<CustomSettingModel> Settings = new List<CustomSettingModel>();

        public NotificationSettingsDetailViewModel(ApplicationSettings settings, DataContext context)
        {
            _settings = settings;
            _context = context;
        }

        public void Initialise()
        {
            Herds = _context.Herds.GetAllAccessible().ToDictionary(x => x.Name, x => x.AnimalGroupBPNumber);
            // Herds "B" and "A" yield models in the order A, B, each checked according to its
            // stored per-herd flag.
            Settings = Herds.OrderBy(x => x.Key).Select(x => new CustomSettingModel(x.Key, _settings.GetNotificationSettingForHerd(SettingType, x.Value))).ToList();
            RefreshData?.Invoke();
        }

        public void UpdateSetting(CustomSettingModel model, bool logging = true)
        {
            // Herds must already be filled by Initialise and contain the model's herd name, or the
            // indexer throws.
            _settings.SetNotificationSettingForHerd(SettingType, model.Checked, Herds[model.HerdName], logging);
        }


        /// <summary>
        /// Updates every checkbox in memory first, refreshes the view, records a single Select All
        /// event, and then persists each herd.
        /// </summary>
        public void SetAllChecks(bool isChecked)
        {
            foreach (var model in Settings)
            {
                if (model.Checked != isChecked)
                {
                    model.Checked = isChecked;
                }
            }

            this.RefreshData?.Invoke();

            TroubleshootingSupportService.Instance.RecordEvent(
                EventCategory.Settings,
                $"Custom herd setting: {SettingType.ToString()}",
                $"Select All - {(isChecked ? "On" : "Off")}"
                );

            //use logging=false param to avoid setting the custom checkbox settings (since they're about to be),
            //and avoid generating a separate Troubleshooting log for each checkbox setting
            foreach (var model in Settings)
            {
                UpdateSetting(model, false);
            }

        }

        public List<Guid> GetCollatedHerdLocalNotificationIdsToRemove()
        {
            return _context.Notifications.RefreshCollatedHerdLocalNotificationOfNotificationType(MappedSetting.Value, _settings.UserID);
        }

        /// <summary>
        /// Only two setting types have a mapping; any other type logs an error and yields null.
        /// </summary>
        private NotificationType? MapSettingType(HerdNotificationSettingType settingType)
        {
            switch (settingType)
            {
                case HerdNotificationSettingType.WearableHeat:
                    return NotificationType.WearableHeat;
                case HerdNotificationSettingType.DosesDue:
                    return NotificationType.DoseDue;
            }

            LogHelper.Error("NotificationSettingsDetailViewModel", "Unexpected setting type in MapSettingType");

            return null;
        }

        public DialogContent WearableHeatSetupRequiredDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Reminder",
                    Message = "Before turning on notifications, make sure you've contacted your wearables provider to connect your MINDA account.",
                    PositiveButtonText = "OK",
                    NegativeButtonText = "Cancel"
                };
            }
        }
    }


    public class NotificationSettingsViewModel
    {
        private ApplicationSettings _settings;
        private DataContext _context;

        /// <summary>
        /// Computed on first read and then cached for the lifetime of the instance, so later
        /// changes to herd access are not seen.
        /// </summary>
        private bool? _isSingleHerd;

        public NotificationSettingsViewModel(ApplicationSettings settings, DataContext context)
        {
            _settings = settings;
            _context = context;
        }

        public string Title { get { return "Notifications"; } }

        public bool IsSingleHerd
        {
            get
            {
                if(_isSingleHerd == null)
                {
                    _isSingleHerd = _context.Herds.GetAccessibleCount() == 1;
                }

                return _isSingleHerd.Value;
            }
        }


        public bool NotificationAERun {
            get { return _settings.NotificationAERun; }
            set { _settings.NotificationAERun = value; } }


        /// <summary>
        /// Grabs all the current HerdNotifications that leverage a Global.... type setting
        /// </summary>
        public List<Guid> GetCurrentGlobalLocalNotificationIds()
        {
            return _context.Notifications.GetCurrentGlobalLocalNotificationIds();
        }
    }
}
