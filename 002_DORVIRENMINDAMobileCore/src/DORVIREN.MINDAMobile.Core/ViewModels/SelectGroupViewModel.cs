/*
 * Base view model for choosing a group from the current herd. LoadGroups reads the herd's groups
 * from the DataContext. Filter narrows them by a case-insensitive name search and raises
 * ItemsChanged. FilteredGroupsModels splits the result into favourite and other sections.
 * Subclasses supply the animal keys already added and whether males are excluded, and the check
 * methods compare a chosen group's animals with those keys so the caller can show the matching
 * dialog. Selecting a group writes its id to the shared ApplicationSession in view-only mode.
 */
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public abstract class SelectGroupViewModel
    {
        protected DataContext _dataContext;

        private List<GroupModel> _allGroups;
        private List<GroupModel> _filteredGroups;

        /// <summary>
        /// Invoked at the end of every Filter call; the call is null-conditional, so having no
        /// listener is fine.
        /// </summary>
        public Action ItemsChanged;

        /// <summary>
        /// Keys already picked on the subclass's screen; duplicates are tolerated because each
        /// check applies Distinct first.
        /// </summary>
        protected abstract List<int> AlreadyAddedAnimalKeys { get; }
        public abstract bool ShouldExcludeMaleAnimals { get; }

        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public List<GenericSectionModel<GroupModel>> FilteredGroupsModels
        {
            get
            {
                var sections = new List<GenericSectionModel<GroupModel>>();

                var interestedGroups = _filteredGroups.Where(x => x.Interested).ToList();
                var notInterestedGroups = _filteredGroups.Where(x => !x.Interested).ToList();

                // The favourite section is added even when it is empty, so the view always has a
                // place to show EmptySectionMessage.
                sections.Add(new GenericSectionModel<GroupModel> { Header = "Favourite groups", Items = interestedGroups });

                // Tested against all groups, not the filtered ones. A search that hides every
                // non-favourite group therefore still shows an empty Other groups section.
                if (_allGroups.Any(x => !x.Interested))
                {
                    sections.Add(new GenericSectionModel<GroupModel> { Header = "Other groups", Items = notInterestedGroups });
                }

                return sections;
            }
        }

        public bool HasLoadedGroups { get; set; }

        //---Search---
        public string Search { get; set; }
        /// <summary>
        /// A null, empty or whitespace-only search counts as not searching.
        /// </summary>
        private bool _isSearching => !string.IsNullOrWhiteSpace(Search);
        

        public SelectGroupViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;

            _allGroups = new List<GroupModel>();
            _filteredGroups = new List<GroupModel>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public string EmptySectionMessage
        {
            get
            {
                if (!_isSearching)
                {
                    return "No favourite groups";
                }
                else
                {
                    return "No groups match the search";
                }
            }
        }

        //---MVP Methods---

        public void LoadGroups()
        {
            // With no herd selected, nothing is loaded and HasLoadedGroups keeps its previous
            // value.
            if (CurrentHerd == null)
            {
                return;
            }

            _allGroups = _dataContext.Groups.GetAllForHerd(CurrentHerd.AnimalGroupBPNumber);
            // Must follow the reload, because until Filter runs _filteredGroups still holds the
            // previous herd's list.
            Filter();

            HasLoadedGroups = true;
        }

        public virtual void SelectGroup(GroupModel group)
        {
            _session.CurrentGroupId = group.Id;
            _session.CurrentGroupMode = GroupAnimalScreenMode.ViewOnly;
        }

        public void Filter()
        {
            if (!_isSearching)
            {
                // Assigns the same list instance as _allGroups rather than a copy.
                _filteredGroups = _allGroups;
            }
            else
            {
                // Both the search and the names are lower-cased with the invariant culture, so
                // "calves" matches "Spring Calves".
                var lowerSearch = Search.ToLowerInvariant();
                _filteredGroups = _allGroups.Where(g => g.Name.ToLowerInvariant().Contains(lowerSearch)).ToList();
            }

            ItemsChanged?.Invoke();
        }

        public bool GroupHasAnimals(GroupModel selectedGroup)
        {
            return selectedGroup.AnimalCount > 0;
        }

        public DialogContent GroupHasNoAnimalsDialog(GroupModel group)
        {
            return new DialogContent
            {
                Title = "No animals",
                Message = $"There are no animals in the '{group.Name}' group.",
                PositiveButtonText = "OK",
            };
        }

        public bool GroupAnimalsAllAlreadyAdded(GroupModel selectedGroup)
        {
            var alreadyAdded = AlreadyAddedAnimalKeys.Distinct().ToList();

            // With nothing added yet, the group cannot be fully covered, so the database is not
            // queried.
            if (!alreadyAdded.Any())
            {
                return false;
            }

            var groupAnimals = _dataContext.Groups.GetAnimals(selectedGroup.Id, selectedGroup.AnimalGroupBPNumber);

            // For example, added keys [5,7,7] become [5,7]. A group holding 5 and 7 gives true,
            // and one holding 5 and 9 gives false. A group with no animals gives true, because All
            // over an empty sequence is true.
            return groupAnimals.All(a => alreadyAdded.Contains(a));
        }

        public bool GroupAnimalsAllFemalesAlreadyAdded(GroupModel selectedGroup)
        {
            var alreadyAdded = AlreadyAddedAnimalKeys.Distinct().ToList();

            if (!alreadyAdded.Any())
            {
                return false;
            }

            // Same test as GroupAnimalsAllAlreadyAdded, but only female animals need to be
            // covered, so any male animals in the group are ignored.
            var groupAnimals = _dataContext.Groups.GetFemaleAnimals(selectedGroup.Id, selectedGroup.AnimalGroupBPNumber);

            return groupAnimals.All(a => alreadyAdded.Contains(a));
        }

        public bool GroupHasOnlyMaleAnimals(GroupModel selectedGroup)
        {
            var groupAnimals = _dataContext.Groups.GetFemaleAnimals(selectedGroup.Id, selectedGroup.AnimalGroupBPNumber);

            // Any group with no female animals counts as male-only, including a group with no
            // animals at all.
            return !groupAnimals.Any();
        }

        public DialogContent GroupAnimalsAllAlreadyAddedDialog(GroupModel group)
        {
            return new DialogContent
            {
                Title = "No animals to add",
                Message = $"All animals in the '{group.Name}' group have already been added.",
                PositiveButtonText = "OK",
            };
        }

        public DialogContent GroupAnimalsAllFemalesAlreadyAddedDialog(GroupModel group)
        {
            return new DialogContent
            {
                Title = "No animals to add",
                Message = $"All female animals in the '{group.Name}' group have already been added.",
                PositiveButtonText = "OK",
            };
        }

        public DialogContent GroupAnimalsOnlyAddingMalesToFemaleOnlyEventDialog(GroupModel group)
        {
            return new DialogContent
            {
                Title = "No animals to add",
                Message = $"There are only male animals in the '{group.Name}' group.",
                PositiveButtonText = "OK",
            };
        }
    }
}
