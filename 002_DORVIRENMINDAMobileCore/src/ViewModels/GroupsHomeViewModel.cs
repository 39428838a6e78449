/*
 * Backs the groups home list. LoadGroups reads every group of the session's current herd, Filter
 * narrows them by the search text and raises ItemsChanged, and FilteredGroupsModels turns the
 * narrowed list into favourite and other sections. Counts and messages are computed from the full
 * list. ShouldDownloadGroups reports whether the herd's groups were last downloaded more than one
 * hour ago.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GroupsHomeViewModel
    {
        private DataContext _dataContext;
        private List<GroupModel> _filteredGroups;
        private List<GroupModel> _allGroups;
        public Action ItemsChanged;
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(GroupsHomeViewModel)}";
        private readonly TimeSpan GroupsMaxTimeBetweenDownloads = TimeSpan.FromHours(1);

        public GroupsHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            _allGroups = new List<GroupModel>();
            _filteredGroups = new List<GroupModel>();
        }
        
        public List<GenericSectionModel<GroupModel>> FilteredGroupsModels
        {
            get
            {
                var sections = new List<GenericSectionModel<GroupModel>>();

                var interestedGroups = _filteredGroups.Where(x => x.Interested).ToList();
                var uninterestedGroups = _filteredGroups.Where(x => !x.Interested).ToList();

                // The favourites section is added even when it has no items.
                sections.Add(new GenericSectionModel<GroupModel> { Header = "Favourite groups", Items = interestedGroups });

                // Checked on the full list, so a search that matches no other groups still shows
                // the Other header with no items.
                if (_allGroups.Any(x => !x.Interested))
                {
                    sections.Add(new GenericSectionModel<GroupModel> { Header = "Other groups", Items = uninterestedGroups });
                }

                return sections;
            }
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public string GroupsDownloadedMessage
        {
            get 
            {
                return CurrentHerd?.GroupsLastDownloadedDisplay ?? string.Empty; 
            }
        }

        public int UnsentGroupsCount
        {
            // Counts every group in the herd whose status is not Uploaded, ignoring the search.
            get { return _allGroups.Count(g => g.Status != GroupStatus.Uploaded); }
        }

        public string UnsentGroupsMessage
        {
            get
            {
                if (UnsentGroupsCount == 0)
                {
                    return "All groups uploaded";
                }

                // For example, 1 gives "1 unsent group" and 3 gives "3 unsent groups".
                return $"{UnsentGroupsCount} unsent group{(UnsentGroupsCount == 1 ? string.Empty : "s")}";
            }
        }

        public bool HasLoadedGroups { get; set; } = false;
        public string? Search { get; set; }

        /// <summary>
        /// Blank or whitespace-only search text counts as no search.
        /// </summary>
        private bool _isSearching => !string.IsNullOrWhiteSpace(Search);

        public string EmptySectionMessage
        {
            get
            {
                if (!_isSearching)
                {
                    return "No favourite groups";
                }

                return "No groups match the search";
            }
        }

        public void LoadGroups()
        {
            // Without a herd nothing is loaded, and HasLoadedGroups keeps its previous value.
            if (CurrentHerd == null)
            {
                return;
            }

            _allGroups = _dataContext.Groups.GetAllForHerd(CurrentHerd.AnimalGroupBPNumber);
            Filter();
            HasLoadedGroups = true;
        }

        public void ViewGroup(GroupModel group)
        {
            _session.CurrentGroupId = group.Id;
            _session.CurrentGroupMode = GroupAnimalScreenMode.ViewOnly;
        }

        public void EditGroup(GroupModel group)
        {
            _session.CurrentGroupId = group.Id;
            _session.CurrentGroupMode = GroupAnimalScreenMode.Edit;
        }

        public void Filter()
        {
            if (!_isSearching)
            {
                // Shares the same list instance as _allGroups rather than copying it.
                _filteredGroups = _allGroups;
            }
            else
            {
                var lowerSearch = Search.ToLowerInvariant();

                // Case-insensitive substring match: the search "HEIF" finds "Heifers 2".
                _filteredGroups = _allGroups.Where(g => g.Name.ToLowerInvariant().Contains(lowerSearch)).ToList();
            }

            // Raised after every filter, whether searching or not, so listeners refresh.
            ItemsChanged?.Invoke();
        }
        
        public bool ShouldDownloadGroups(string animalGroupBPNumber)
        {
            // Uses local time: exactly one hour since the last download returns false, and
            // anything longer returns true.
            return DateTime.Now - _dataContext.Herds.Get(animalGroupBPNumber).GroupsLastDownloaded > GroupsMaxTimeBetweenDownloads;
        }
    }
}
