/*
 * Exposes the user's settings and remembered choices as properties, each reading or writing one
 * key through the ISettingsService on every access. Nothing is cached here, so a value set
 * anywhere is seen by the next read, and a missing key yields the getter's default. Most keys are
 * the property's own name via nameof, so renaming a property loses its saved value. Enums are kept
 * as their int values. Herd, notification and introduction keys are built from enum names and herd
 * BP numbers.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Services
{
    /// <summary>
    /// The user's settings and the app's remembered choices, kept on the device through <see cref="ISettingsService"/>.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// Stored as its int by SummarySortOrder (PaddockName 0 through AvailableDryMatter 5), so
        /// inserting a member before the end changes what existing saved values mean.
        /// </summary>
        public enum SortOrder
        {
            PaddockName,
            PastureCover,
            Growth,
            LatestCover,
            Area,
            AvailableDryMatter
        }

        /// <summary>
        /// Stored as its int: Ascending 0, Descending 1.
        /// </summary>
        public enum SortDirection
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// This is the only store; the class keeps no state of its own, so several instances see
        /// the same values.
        /// </summary>
        private readonly ISettingsService _settingsService;

        public ApplicationSettings(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        #region Account

        public string Username
        {
            get => _settingsService.GetString(nameof(Username), null);
            set => _settingsService.SetString(nameof(Username), value);
        }

        public string Password
        {
            get => _settingsService.GetString(nameof(Password), null);
            set => _settingsService.SetString(nameof(Password), value);
        }

        public string UserID
        {
            get => _settingsService.GetString(nameof(UserID), null);
            set => _settingsService.SetString(nameof(UserID), value);
        }

        public string UserDisplayName
        {
            get => _settingsService.GetString(nameof(UserDisplayName), null);
            set => _settingsService.SetString(nameof(UserDisplayName), value);
        }

        public string AccessToken
        {
            get => _settingsService.GetString(nameof(AccessToken), null);
            set => _settingsService.SetString(nameof(AccessToken), value);
        }

        public string RefreshToken
        {
            get => _settingsService.GetString(nameof(RefreshToken), null);
            set => _settingsService.SetString(nameof(RefreshToken), value);
        }

        /// <summary>
        /// A never-saved expiry reads as DateTime.MinValue, which compares earlier than any real
        /// time.
        /// </summary>
        public DateTime TokenExpiryDate
        {
            get => _settingsService.GetDateTime(nameof(TokenExpiryDate), DateTime.MinValue);
            set => _settingsService.SetDateTime(nameof(TokenExpiryDate), value);
        }

        /// <summary>An id for this installation, made the first time it is asked for.</summary>
        public string DeviceId
        {
            // This is get-or-create: the first read writes a new GUID, and later reads return that
            // same value. A stored empty string is also replaced.
            get
            {
                var deviceId = _settingsService.GetString(nameof(DeviceId), null);
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString();
                    _settingsService.SetString(nameof(DeviceId), deviceId);
                }
                return deviceId;
            }
        }

        #endregion

        #region Selection and navigation

        public string SelectedHerdBPNumber
        {
            get => _settingsService.GetString(nameof(SelectedHerdBPNumber), null);
            set => _settingsService.SetString(nameof(SelectedHerdBPNumber), value);
        }

        /// <summary>
        /// Null is kept as -1, so setting null stores -1 and reads back null, while setting 42
        /// reads back 42; a real id of -1 would also read back as null.
        /// </summary>
        public int? SelectedFarmID
        {
            get
            {
                var id = _settingsService.GetInt(nameof(SelectedFarmID), -1);
                return id == -1 ? (int?)null : id;
            }
            set => _settingsService.SetInt(nameof(SelectedFarmID), value ?? -1);
        }

        public MindaSection CurrentSection
        {
            // An unset section reads as Lookup, and PreviousSection below does the same.
            get => (MindaSection)_settingsService.GetInt(nameof(CurrentSection), (int)MindaSection.Lookup);
            set => _settingsService.SetInt(nameof(CurrentSection), (int)value);
        }

        public MindaSection PreviousSection
        {
            get => (MindaSection)_settingsService.GetInt(nameof(PreviousSection), (int)MindaSection.Lookup);
            set => _settingsService.SetInt(nameof(PreviousSection), (int)value);
        }

        public MindaSectionElement PreviousSectionElement
        {
            get => (MindaSectionElement)_settingsService.GetInt(nameof(PreviousSectionElement), (int)MindaSectionElement.None);
            set => _settingsService.SetInt(nameof(PreviousSectionElement), (int)value);
        }

        public LookupScope LastUsedScope
        {
            get => (LookupScope)_settingsService.GetInt(nameof(LastUsedScope), (int)LookupScope.Tag);
            set => _settingsService.SetInt(nameof(LastUsedScope), (int)value);
        }

        public SortOrder SummarySortOrder
        {
            get => (SortOrder)_settingsService.GetInt(nameof(SummarySortOrder), (int)SortOrder.LatestCover);
            set => _settingsService.SetInt(nameof(SummarySortOrder), (int)value);
        }

        public SortDirection SummarySortDirection
        {
            get => (SortDirection)_settingsService.GetInt(nameof(SummarySortDirection), (int)SortDirection.Descending);
            set => _settingsService.SetInt(nameof(SummarySortDirection), (int)value);
        }

        /// <summary>Forgets the selected herd and farm (the user signs out or switches account).</summary>
        public void ClearSelected()
        {
            SelectedHerdBPNumber = null;
            SelectedFarmID = null;
        }

        #endregion

        #region Recording options

        public bool UseTemporaryTagColours
        {
            get => _settingsService.GetBoolean(nameof(UseTemporaryTagColours), false);
            set => _settingsService.SetBoolean(nameof(UseTemporaryTagColours), value);
        }

        public bool RecordBullsForNaturalMatings
        {
            get => _settingsService.GetBoolean(nameof(RecordBullsForNaturalMatings), false);
            set => _settingsService.SetBoolean(nameof(RecordBullsForNaturalMatings), value);
        }

        public bool RecordFoetalCount
        {
            get => _settingsService.GetBoolean(nameof(RecordFoetalCount), false);
            set => _settingsService.SetBoolean(nameof(RecordFoetalCount), value);
        }

        /// <summary>
        /// Unlike most flags here, this one defaults to true, as do AutofillBirthIdPrefix,
        /// BackgroundSync, ChecklistShowChecked and DryOffAutomaticallySelectAllQuarters.
        /// </summary>
        public bool AutofillIDSequence
        {
            get => _settingsService.GetBoolean(nameof(AutofillIDSequence), true);
            set => _settingsService.SetBoolean(nameof(AutofillIDSequence), value);
        }

        public bool RecordCalvingAssistance
        {
            get => _settingsService.GetBoolean(nameof(RecordCalvingAssistance), false);
            set => _settingsService.SetBoolean(nameof(RecordCalvingAssistance), value);
        }

        public bool AutofillBirthIdPrefix
        {
            get => _settingsService.GetBoolean(nameof(AutofillBirthIdPrefix), true);
            set => _settingsService.SetBoolean(nameof(AutofillBirthIdPrefix), value);
        }

        public bool BackgroundSync
        {
            get => _settingsService.GetBoolean(nameof(BackgroundSync), true);
            set => _settingsService.SetBoolean(nameof(BackgroundSync), value);
        }

        public bool ChecklistShowChecked
        {
            get => _settingsService.GetBoolean(nameof(ChecklistShowChecked), true);
            set => _settingsService.SetBoolean(nameof(ChecklistShowChecked), value);
        }

        public bool MilkWithholdingDryCowSwitchSetting
        {
            get => _settingsService.GetBoolean(nameof(MilkWithholdingDryCowSwitchSetting), false);
            set => _settingsService.SetBoolean(nameof(MilkWithholdingDryCowSwitchSetting), value);
        }

        /// <summary>A health treatment asks for the quarters of each animal added, when the user turned it on.</summary>
        public bool HealthShowQuartersDialogOnAdd
        {
            get => _settingsService.GetBoolean(nameof(HealthShowQuartersDialogOnAdd), false);
            set => _settingsService.SetBoolean(nameof(HealthShowQuartersDialogOnAdd), value);
        }

        /// <summary>Dry off marks all four quarters treated unless the user chose otherwise.</summary>
        public bool DryOffAutomaticallySelectAllQuarters
        {
            get => _settingsService.GetBoolean(nameof(DryOffAutomaticallySelectAllQuarters), true);
            set => _settingsService.SetBoolean(nameof(DryOffAutomaticallySelectAllQuarters), value);
        }

        /// <summary>The unit the user last gave a foetus's age in.</summary>
        public PregnancyDiagnosisInterval PregnancyDiagnosisAgeUnit
        {
            get => (PregnancyDiagnosisInterval)_settingsService.GetInt(nameof(PregnancyDiagnosisAgeUnit), (int)PregnancyDiagnosisInterval.Week);
            set => _settingsService.SetInt(nameof(PregnancyDiagnosisAgeUnit), (int)value);
        }

        /// <summary>The lowest tag number the user hands out in the selected herd.</summary>
        public int TagRangeMinimumForHerd
        {
            // The key includes the selected herd, e.g. "TagRangeMinimumForHerd_12345". With no
            // herd selected, it becomes "TagRangeMinimumForHerd_", shared by every herd-less read.
            get => _settingsService.GetInt(HerdKey(nameof(TagRangeMinimumForHerd)), 1);
            set => _settingsService.SetInt(HerdKey(nameof(TagRangeMinimumForHerd)), value);
        }

        /// <summary>The highest tag number the user hands out in the selected herd.</summary>
        public int TagRangeMaximumForHerd
        {
            // An unset range reads as 1 to 999; the two bounds are stored under separate keys and
            // written independently.
            get => _settingsService.GetInt(HerdKey(nameof(TagRangeMaximumForHerd)), 999);
            set => _settingsService.SetInt(HerdKey(nameof(TagRangeMaximumForHerd)), value);
        }

        /// <summary>
        /// SelectedHerdBPNumber is read on every call, so changing the selected herd switches which
        /// stored range the tag properties see.
        /// </summary>
        private string HerdKey(string name) => $"{name}_{SelectedHerdBPNumber}";

        #endregion

        #region Wand

        public string SelectedWandIdentifier
        {
            get => _settingsService.GetString(nameof(SelectedWandIdentifier), null);
            // Only a non-null identifier stamps WandLastConnectDate with the phone's local time,
            // so clearing the wand keeps the last connect date.
            set
            {
                _settingsService.SetString(nameof(SelectedWandIdentifier), value);
                if (value != null)
                {
                    WandLastConnectDate = DateTime.Now;
                }
            }
        }

        public DateTime WandLastConnectDate
        {
            get => _settingsService.GetDateTime(nameof(WandLastConnectDate), DateTime.MinValue);
            set => _settingsService.SetDateTime(nameof(WandLastConnectDate), value);
        }

        #endregion

        #region Notifications and introductions

        public bool NotificationAERun
        {
            get => _settingsService.GetBoolean(nameof(NotificationAERun), true);
            set => _settingsService.SetBoolean(nameof(NotificationAERun), value);
        }

        public bool SeenNotificationOnboardingDialog
        {
            get => _settingsService.GetBoolean(nameof(SeenNotificationOnboardingDialog), false);
            set => _settingsService.SetBoolean(nameof(SeenNotificationOnboardingDialog), value);
        }

        /// <summary>Whether notifications of <paramref name="type"/> are on in <paramref name="style"/>; none are for no type (a tile without notifications).</summary>
        public bool GetNotificationSetting(HerdNotificationSettingType? type, HerdNotificationSettingStyle style)
        {
            // The key is "Notification_{type}_{style}" and defaults to true, so a style is on
            // until turned off. A null type returns false without touching the store.
            return type != null && _settingsService.GetBoolean(NotificationKey(type.Value, style), true);
        }

        public void SetNotificationSetting(HerdNotificationSettingType type, HerdNotificationSettingStyle style, bool value)
        {
            _settingsService.SetBoolean(NotificationKey(type, style), value);
        }

        /// <summary>The time of day a notification of <paramref name="type"/> is raised (8am unless the user chose).</summary>
        public TimeSpan GetNotificationSettingTimeSpan(HerdNotificationSettingType type, HerdNotificationSettingStyle style)
        {
            // An unset time reads as TimeSpan.FromHours(8), that is 08:00.
            return _settingsService.GetTimeSpan(NotificationKey(type, style), TimeSpan.FromHours(8));
        }

        public void SetNotificationSettingTimeSpan(HerdNotificationSettingType type, HerdNotificationSettingStyle style, TimeSpan value)
        {
            _settingsService.SetTimeSpan(NotificationKey(type, style), value);
        }

        /// <summary>Whether notifications of <paramref name="type"/> are on for one herd (never for no type).</summary>
        public bool GetNotificationSettingForHerd(HerdNotificationSettingType? type, string animalGroupBPNumber)
        {
            // This per-herd key is separate from the per-style keys, so both flags are stored and
            // read independently. It also defaults to true.
            return type != null && _settingsService.GetBoolean($"Notification_{type}_Herd_{animalGroupBPNumber}", true);
        }

        public void SetNotificationSettingForHerd(HerdNotificationSettingType type, bool value, string animalGroupBPNumber, bool logging = true)
        {
            // The key matches the getter's, "Notification_{type}_Herd_{bp}"; with logging left on,
            // each change also writes an info line naming the type, the state and the herd.
            _settingsService.SetBoolean($"Notification_{type}_Herd_{animalGroupBPNumber}", value);
            if (logging)
            {
                LogHelper.Info(nameof(ApplicationSettings), $"{type} notifications turned {(value ? "on" : "off")} for herd {animalGroupBPNumber}");
            }
        }

        /// <summary>
        /// Enum members are turned into their names, so renaming a member of either enum changes
        /// the key and loses its saved values.
        /// </summary>
        private static string NotificationKey(HerdNotificationSettingType type, HerdNotificationSettingStyle style) => $"Notification_{type}_{style}";

        /// <summary>Whether the introduction of a NAIT-only workflow is still to be shown for a herd on this device.</summary>
        public bool GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType type, string animalGroupBPNumber)
        {
            // There is one key per workflow type and herd, defaulting to true, so the introduction
            // shows until it is set to false.
            return _settingsService.GetBoolean($"ShowNaitOnlyIntroduction_{type}_{animalGroupBPNumber}", true);
        }

        /// <summary>Settings are written through straight away, so <paramref name="saveImmediately"/> needs nothing more.</summary>
        public void SetShowNaitOnlyIntroductionForHerdAndDevice(bool show, NaitOnlyType type, string animalGroupBPNumber, bool saveImmediately = false)
        {
            _settingsService.SetBoolean($"ShowNaitOnlyIntroduction_{type}_{animalGroupBPNumber}", show);
        }

        public bool GetShowHerdAuditIntroductionForDevice()
        {
            // A single device-wide key is used, unlike the NAIT-only introduction, so the herd
            // audit introduction is shown or hidden for every herd at once.
            return _settingsService.GetBoolean("ShowHerdAuditIntroduction", true);
        }

        public void SetShowHerdAuditIntroductionForDevice(bool show, bool saveImmediately = false)
        {
            _settingsService.SetBoolean("ShowHerdAuditIntroduction", show);
        }

        #endregion
    }
}
