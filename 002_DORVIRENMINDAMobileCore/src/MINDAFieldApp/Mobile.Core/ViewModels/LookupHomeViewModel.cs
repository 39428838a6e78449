/*
 * Backs the lookup home screen: it exposes the current herd and farm names, the enabled feature
 * sections and the herd's recent animals, and reports which sections still need a sync.
 * RecentAnimals stays empty until LoadRecentAnimals is called, and it needs another call to pick
 * up changes. Tapping a health or heat section clears its today badge through the shared badge
 * service and then fires BadgesUpdated so the view can refresh.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LookupHomeViewModel : FindAnAnimalViewModel
    {
        private SharedItemBadgeService _itemBadgeService;
        private ApplicationSettings _settings;
        public List<RecentAnimal> RecentAnimals { get; private set; }

        /// <summary>
        /// Raised after a badge is cleared; it may be null, and then no one is notified.
        /// </summary>
        public Action BadgesUpdated;
        public MindaSection CurrentSection
        {
            get;
            set;
        }

        /// <summary>
        /// Falls back to a placeholder when there is no session or no current herd.
        /// </summary>
        public string HerdLabel => GetSession()?.CurrentHerd?.DisplayName ?? "No herd available";

        public string FarmLabel => GetSession()?.CurrentFarm?.DisplayName ?? "No farm available";

        /// <summary>
        /// Herd sections are filtered by the session's visibility rule, unlike FarmFeatures, which
        /// returns the enabled farm sections unfiltered.
        /// </summary>
        public SectionStatus[] HerdFeatures => FeatureManager.EnabledHerdSections.Where(s => _session.ShouldFeatureBeVisible(s)).ToArray();

        public SectionStatus[] FarmFeatures => FeatureManager.EnabledFarmSections;

        public LookupHomeViewModel(DataContext dataContext, ApplicationSettings settings, SharedItemBadgeService itemBadgeService) : base(dataContext, settings)
        {
            _dataContext = dataContext;
            _itemBadgeService = itemBadgeService;
            _settings = settings;

            RecentAnimals = new List<RecentAnimal>();
        }

        public void LoadRecentAnimals()
        {
            // With no current herd, the lookup uses an empty group number.
            RecentAnimals = _dataContext.Animals.GetRecentAnimals(_session.CurrentHerd?.AnimalGroupBPNumber ?? string.Empty).ToList();
        }

        public bool AddAnimalToRecentAnimals(int animalKey)
        {
            return _dataContext.Animals.AddToRecentAnimals(animalKey);
        }

        /// <summary>
        /// Only Removal and Groups are checked, each against the last sync status for the current
        /// herd's group number, which must be set. Every other section returns false and so never
        /// needs a sync.
        /// </summary>
        public bool FeatureRequiresSync(MindaSection feature)
        {
            if (feature == MindaSection.Removal)
            {
                return !(_dataContext.LastSyncStatus.HasSyncedFeature(_session.CurrentHerd.AnimalGroupBPNumber, SyncFeature.Removal));
            }
            else if (feature == MindaSection.Groups)
            {
                return !(_dataContext.LastSyncStatus.HasSyncedFeature(_session.CurrentHerd.AnimalGroupBPNumber, SyncFeature.GroupsAddDatabaseId));
            }

            return false;
        }

        public ApplicationSession GetSession()
        {
            return _session;
        }

        public void ResetMindaSection()
        {
            // Writes only when the section differs, so a setting that is already Lookup is left
            // untouched.
            if (_settings.CurrentSection != MindaSection.Lookup)
            {
                _settings.CurrentSection = MindaSection.Lookup;
            }
        }

        /// <summary>
        /// Reads the stored settings, not the CurrentSection property above.
        /// </summary>
        public bool IsCurrentSection
        {
            get
            {
                return _settings.CurrentSection == MindaSection.Lookup;
            }
        }

        public void AnyBadgesAreClicked(MindaSection tappedItem)
        {
            switch (tappedItem)
            {
                case MindaSection.Health:
                case MindaSection.Heat:
                    // The section's enum value is passed as the badge id.
                    _itemBadgeService.ClickTodayBadge((int)tappedItem);
                    BadgesUpdated?.Invoke();
                    break;
                default:
                    break;
            }
        }


    }
}
