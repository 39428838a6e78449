/*
 * Works out badge counts for home tiles, the herd menu and the hamburger menu from today's app
 * tile events. A count is shown only when both the global badge setting and the per-herd setting
 * for the matching notification type are on. Tile numbers and setting types are linked through two
 * switch helpers: the treatments-due tile matches DosesDue and the heat alerts tile matches
 * WearableHeat. The conditions tile is an exception and counts holding pen events without checking
 * settings. The current herd comes from the session and may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class SharedItemBadgeService
    {
        protected DataContext _dataContext;
        protected ApplicationSettings _settings;
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public SharedItemBadgeService(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        /// <summary>
        /// Includes every enum value; any value not mapped in MapSettingType is counted against
        /// tile 0.
        /// </summary>
        private IEnumerable<HerdNotificationSettingType> _settingTypes = Enum.GetValues(typeof(HerdNotificationSettingType)).Cast<HerdNotificationSettingType>();
        
        /// <summary>
        /// Example: for the heat alerts tile with WearableHeat badges on globally and for the
        /// current herd, today's heat alert events are counted; if either setting is off, the
        /// result is 0.
        /// </summary>
        public int GetAppEventTileBadgeCount(int tile)
        {
            if ((int)HomeCardOrderings.Conditions == tile)
            {
                return _dataContext.HoldingPen.GetEventCount(_session.CurrentHerd?.AnimalGroupBPNumber);
            }
            if (!_settings.GetNotificationSetting(MapTileType(tile), HerdNotificationSettingStyle.Badge))
            {
                return 0;
            }

            if (!_settings.GetNotificationSettingForHerd(MapTileType(tile), _session.CurrentHerd?.AnimalGroupBPNumber))
            {
                return 0;
            }

            return _dataContext.Notifications.GetTodaysAppTileEventCount(_session.CurrentHerd?.AnimalGroupBPNumber, tile);
        }
        
        /// <summary>
        /// Adds together today's counts for each setting type that is enabled both globally as a
        /// badge and for this herd.
        /// </summary>
        public int GetHerdMenuBadgeCount(string animalBpNumber)
        {
            int result = 0;
            foreach (var type in _settingTypes)
            {
                if (_settings.GetNotificationSetting(type, HerdNotificationSettingStyle.Badge) &&
                    _settings.GetNotificationSettingForHerd(type, animalBpNumber))
                {
                    result += _dataContext.Notifications.GetTodaysAppTileEventCount(animalBpNumber, MapSettingType(type));
                }
            }
            return result;
        }

        public bool ShouldShowHamburgerBadge()
        {
            // If neither DosesDue nor WearableHeat badges are on, no herd is checked.
            if (!_settings.GetNotificationSetting(HerdNotificationSettingType.DosesDue, HerdNotificationSettingStyle.Badge) &&
                !_settings.GetNotificationSetting(HerdNotificationSettingType.WearableHeat, HerdNotificationSettingStyle.Badge))
            { //no valid settings on to show
                return false;
            }
            // Stops at the first accessible herd with a positive count.
            foreach (string herdBpNumber in _dataContext.Herds.GetAllAccessible().Select(x => x.AnimalGroupBPNumber).ToList())
            {
                if (GetHerdMenuBadgeCount(herdBpNumber) > 0)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Uses the same two setting checks as GetAppEventTileBadgeCount, so a click is recorded
        /// only for a badge that could be shown.
        /// </summary>
        public void ClickTodayBadge(int tile)
        {
            if (!_settings.GetNotificationSetting(MapTileType(tile), HerdNotificationSettingStyle.Badge))
            {
                return;
            }

            if (!_settings.GetNotificationSettingForHerd(MapTileType(tile), _session.CurrentHerd?.AnimalGroupBPNumber))
            {
                return;
            }
            _dataContext.Notifications.TodaysAppTileEventClicked(_session.CurrentHerd?.AnimalGroupBPNumber, tile);
        }
        
        /// <summary>
        /// Any other tile gives null, and the null is passed on to the settings lookups.
        /// </summary>
        private HerdNotificationSettingType? MapTileType(int tile)
        {
            switch (tile)
            {
                case (int) HomeCardOrderings.TreatmentsDueAdministration:
                    return HerdNotificationSettingType.DosesDue;
                case (int) HomeCardOrderings.HeatAlerts:
                    return HerdNotificationSettingType.WearableHeat;
            }
            return null;
        }

        /// <summary>
        /// Types with no tile give 0.
        /// </summary>
        private int MapSettingType(HerdNotificationSettingType settingType)
        {
            switch (settingType)
            {
                case HerdNotificationSettingType.DosesDue:
                    return (int) HomeCardOrderings.TreatmentsDueAdministration;
                case HerdNotificationSettingType.WearableHeat:
                    return (int) HomeCardOrderings.HeatAlerts;
            }
            return 0;
        }
    }
}
