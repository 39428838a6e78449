/*
 * Loads the current herd's animals that are in meat withholding and filters them by search text.
 * LoadMeatWithholdingAnimals wraps each loaded record in a model and forces a first Filter. Filter
 * records search events, works out whether the text is a full EID, and hands off to QueueFilter,
 * which searches on a thread-pool thread. The worker publishes into _filteredAnimals and raises
 * ItemsChanged only if FilterText still equals the text it searched. MeatWithholdingModels
 * regroups that list into dated sections on every read, and NoAnimalsInSearchMessage reads the
 * flags the worker set to explain an empty result.
 */
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class MeatWitholdingTabViewModel
    {
        private DataContext _dataContext;
        private ApplicationSettings _settings;
        /// <summary>
        /// Set by LoadMeatWithholdingAnimals; IsEmptyList is based on these raw records, not on the
        /// search result.
        /// </summary>
        private List<MeatWithholdingAnimal> _animalsWithIds;
        /// <summary>
        /// Replaced as a whole by the search worker, never changed in place.
        /// </summary>
        private List<MeatWithholdingAnimalModel> _filteredAnimals = new();
        /// <summary>
        /// Every loaded animal as a model; each search runs over this list.
        /// </summary>
        private List<MeatWithholdingAnimalModel> _unfilteredAnimals = new();
        /// <summary>
        /// Running row count used while sections are built: one header row plus one row per animal
        /// for each date.
        /// </summary>
        private int _numberOfRows;
        /// <summary>
        /// Lets a non-empty search be recorded only once after the text has been seen empty.
        /// </summary>
        private bool _filterTextWasEmpty = false;
        /// <summary>
        /// Filter compares this with _currentFilter to skip repeated searches of the same text.
        /// </summary>
        public string FilterText;
        private string _currentFilter;
        /// <summary>
        /// These three flags are set by the search worker when nothing matched, and they choose the
        /// NoAnimalsInSearchMessage text.
        /// </summary>
        private bool _filterMatchesAnimalInHerd;
        private bool _filterEidMatchesAnimalInHerd;
        private bool _filterEidDoesntMatchAnimalInHerd;
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        /// <summary>
        /// EIDs in the current result, with null EIDs dropped.
        /// </summary>
        protected IEnumerable<string> AlreadyAddedEids => _filteredAnimals.Select(x => x.EId).Where(x => x != null);

        public bool IsEmptyList
        {
            get
            {
                return !_animalsWithIds.Any();
            }
        }

        public bool HasLoadedAnimals
        {
            get;
            private set;
        }

        public int TodayPosition
        {
            get;
            private set;
        }
        public int TodaySectionPosition
        {
            get;
            private set;
        }

        public bool IsEmptySearch
        {
            get
            {
                // Rebuilds the sections on each read, so this is true exactly when the filtered
                // list is empty.
                return !MeatWithholdingModels.Any();
            }
        }

        public List<GenericSectionModel<MeatWithholdingAnimalModel>> MeatWithholdingModels
        {
            get
            {
                List<GenericSectionModel<MeatWithholdingAnimalModel>> sessionsGroupedByDate = new List<GenericSectionModel<MeatWithholdingAnimalModel>>();
                TodayPosition = 0;
                TodaySectionPosition = 0;
                // Groups by the local calendar date of the withholding time; sorting first makes
                // the groups come out in date order.
                List<IGrouping<DateTime, MeatWithholdingAnimalModel>> mwDates = _filteredAnimals.OrderBy(x => x.WithholdingTime).GroupBy(x => x.WithholdingTime.ToLocalTime().Date).ToList();
                foreach (var grouping in mwDates)
                {
                    // Within a day, animals are sorted by primary identifier, falling back to
                    // secondary, using the domain's ID comparer.
                    var sortedEventsList = grouping.OrderBy(x=>x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer()).ToList();
                    sessionsGroupedByDate.Add(new GenericSectionModel<MeatWithholdingAnimalModel>
                    {
                        Header = $"{grouping.Key.GetDateTheWayEliLikesIt()} ({sortedEventsList.Count} {(sortedEventsList.Count == 1 ? "animal" : "animals")})",
                        Items = sortedEventsList,
                        HideHeader = false
                    });

                    // For example, a first section of 3 animals takes rows 0 to 3, leaving
                    // _numberOfRows at 4.
                    _numberOfRows += 1 + sortedEventsList.Count;

                    // Each section dated today or earlier overwrites both positions, so they end
                    // on the last row of the latest such section. Sections of 3 then 2 past
                    // animals give counts 4 then 7, so TodayPosition is 6 and TodaySectionPosition
                    // is 1; if every section is in the future both stay 0.
                    if (grouping.Key <= DateTime.Today)
                    {
                        TodayPosition = _numberOfRows - 1;
                        TodaySectionPosition = sessionsGroupedByDate.Count - 1;
                    }
                }

                _numberOfRows = 0;
                return sessionsGroupedByDate;
            }
        }
        public string EmptyMessage
        {
            get
            {
                return "There are no animals with approved meat withholding events - try a sync to see if this changes.";
            }
        }
        public string MeatWithholdingLabel
        {
            get
            {
                return "Meat withholding";
            }
        }

        public string LastDownloadedMessage
        {
            get
            {
                // A last-downloaded date of DateTime.MinValue is treated as never downloaded.
                if (_session.CurrentHerd?.LastDownloaded.Date == DateTime.MinValue)
                    return "Last downloaded: Never";

                return $"Last downloaded: {_session.CurrentHerd?.LastDownloaded.GetDifferenceStringWithHours(DateTime.Now, "ago", "time", true)}";
            }
        }

        public string NoAnimalsInSearchMessage
        {
            get
            {
                // The EID-specific messages are checked before the tag and birth ID messages.
                if(_filterEidMatchesAnimalInHerd)
                    return "This animal is not in meat withholding";
                if(_filterEidDoesntMatchAnimalInHerd)
                    return "This EID is not on an animal in this herd";
                if(_filterMatchesAnimalInHerd)
                    return "No animals in this list have matching Tag Numbers or Birth IDs";
                return "No animals in this herd have matching Tag Numbers or Birth IDs";
            }
        }

        public event EventHandler ItemsChanged;

        public MeatWitholdingTabViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        public void LoadMeatWithholdingAnimals()
        {
            if (_session.CurrentHerd != null)
            {
                // Reads the animals for the current herd's group BP number.
                _animalsWithIds = _dataContext.Animals.GetMeatWithholdingAnimals(_session.CurrentHerd.AnimalGroupBPNumber);
                // Each model is built from the record and its meat withholding return date.
                _unfilteredAnimals = _animalsWithIds.Select(x => new MeatWithholdingAnimalModel(x, x.MeatWithholdingReturnDate)).ToList();
                HasLoadedAnimals = true;
                // Forced so that the first pass runs even when FilterText equals _currentFilter,
                // for example when both are null.
                Filter(true);
            }
        }

        public void Filter(bool force = false, bool isFullEid = false)
        {
            // Nothing to filter until animals have been loaded.
            if (!HasLoadedAnimals) return;
            // Skips the search when the text is unchanged since the last one, unless forced.
            if (!force && _currentFilter == FilterText)
                return;
            if (string.IsNullOrEmpty(FilterText))
                _filterTextWasEmpty = true; //only track an empty search event if it has been storked and then cleared again - otherwise we'll log an empty search event every time anyone pulls up this tab
            else
            {
                if (_filterTextWasEmpty)
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Searched animal in meat withholding");
                    _filterTextWasEmpty = false;
                }
            }

            _currentFilter = FilterText;
            if (_currentFilter != null)
                isFullEid = isFullEid || DomainHelper.EIDRegex.IsMatch(_currentFilter);
            QueueFilter(isFullEid);
        }

        private void QueueFilter(bool isFullEid = false)
        {
            // Captures the text now, so the worker searches the value from this call even if
            // _currentFilter changes before it runs.
            var filter = _currentFilter;
            ThreadPool.QueueUserWorkItem((w) =>
            {
                // Cleared on every run so the message reflects only this search.
                _filterMatchesAnimalInHerd = false;
                _filterEidMatchesAnimalInHerd = false;
                _filterEidDoesntMatchAnimalInHerd = false;
                // Matches on primary identifier, birth ID, AHB ID and EID, then sorts the same way
                // as the sections.
                var filteredAnimals = _unfilteredAnimals.Search(x => x.PrimaryIdentifier, x => x.BirthId, x => x.AhbId, x => x.EId, filter, true).OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer()).ToList();
                // When nothing in the withholding list matches, the herd is queried to pick
                // between the empty-result messages; an empty filter is not queried.
                if (!filteredAnimals.Any() && !string.IsNullOrEmpty(filter))
                {
                    if (isFullEid)
                    {
                        if (_dataContext.Animals.AnyAnimalsInHerdMatchEid(filter, _session.CurrentHerd.AnimalGroupBPNumber))
                            _filterEidMatchesAnimalInHerd = true;
                        else
                            _filterEidDoesntMatchAnimalInHerd = true;
                    }
                    else if (_dataContext.Animals.AnyAnimalsInHerdMatchSearch(filter, _session.CurrentHerd.AnimalGroupBPNumber))
                        _filterMatchesAnimalInHerd = true;
                }
                // Drops a stale result when the text changed while this ran; the search queued for
                // the newer text publishes instead.
                if (filter != FilterText)
                    return;
                _filteredAnimals = filteredAnimals;
                // Raised on the thread-pool thread after the new list is in place.
                ItemsChanged?.Invoke(this, null);
            });
        }
    }
}
