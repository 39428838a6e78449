/*
 * Builds up to two groups from the session's current checklist: one for its checked animals and
 * one for its unchecked ones, each counting only memberships that aren't deleted. The constructor
 * fills in default names from the checklist name and selects each kind that has at least one
 * animal. ModifyGroupsToCreate then changes that selection. CreateGroups walks the selection in
 * enum order, gives each name a free "(n)" suffix where needed, stores the group and raises
 * GroupsCreated. The animal lists are rebuilt from the session on every read, so they always match
 * the checklist as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Makes groups from a checklist in use: one of its checked animals, one of its unchecked animals, or both.
    /// </summary>
    public class ChecklistAnimalsCreateGroupsViewModel
    {
        /// <summary>
        /// Only InvalidGroupNameDialog's message reads this here; no name in this class is compared
        /// against it.
        /// </summary>
        public const int MIMIMUM_GROUP_NAME_LENGTH = 3;

        /// <summary>
        /// The declared order matters: CHECKED (0) sorts before UNCHECKED (1), so CreateGroups and
        /// NamesToCreate always handle the checked group first.
        /// </summary>
        public enum GroupsToCreate
        {
            CHECKED,
            UNCHECKED
        }

        private DataContext _dataContext;
        private ApplicationSettings _settings;
        /// <summary>
        /// Resolved from the container on each access rather than stored, so every read sees the
        /// session as it is at that time.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        /// <summary>
        /// A set, so selecting the same kind twice keeps one entry. It starts empty and the
        /// constructor fills it.
        /// </summary>
        private readonly HashSet<GroupsToCreate> _groupsToCreate = new HashSet<GroupsToCreate>();
        /// <summary>
        /// Replaced at the start of each CreateGroups, so GroupCreatedToastText names only the
        /// groups from the latest run.
        /// </summary>
        private List<string> _createdGroupNames = new List<string>();

        /// <summary>
        /// Invoked once, after every selected group has been created; nothing happens when no
        /// handler is set.
        /// </summary>
        public Action GroupsCreated;

        public ChecklistAnimalsCreateGroupsViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;

            // These names are set before any selection is made. With no current checklist,
            // ChecklistName is empty and the default name is just " checked".
            CheckedGroupName = $"{ChecklistName} checked";
            UncheckedGroupName = $"{ChecklistName} unchecked";

            // Only kinds that have animals are preselected, so a checklist with no checked animals
            // starts with only the unchecked group chosen.
            if (ShouldDisplayCheckedList())
            {
                _groupsToCreate.Add(GroupsToCreate.CHECKED);
            }

            if (ShouldDisplayUncheckedList())
            {
                _groupsToCreate.Add(GroupsToCreate.UNCHECKED);
            }
        }

        public string Title => "Create groups";

        public string CheckedGroupName { get; set; }

        public string UncheckedGroupName { get; set; }

        private string ChecklistName => _session.CurrentChecklist?.Name ?? string.Empty;

        /// <summary>
        /// Deleted memberships are skipped, and with no checklist the result is an empty list. Each
        /// read builds a new list.
        /// </summary>
        private List<ChecklistMembership> Animals => _session.CurrentChecklist?.Animals.Where(x => !x.Deleted).ToList() ?? new List<ChecklistMembership>();

        /// <summary>
        /// Distinct keeps a repeated animal from being counted twice. For example, checked
        /// memberships with keys 5, 5 and 7 give [5, 7], and CheckedListCount shows "2 animals".
        /// </summary>
        private List<int> CheckedAnimalKeys => Animals.Where(x => x.Checked).Select(x => x.AnimalKey).Distinct().ToList();

        private List<int> UncheckedAnimalKeys => Animals.Where(x => !x.Checked).Select(x => x.AnimalKey).Distinct().ToList();

        public string CheckedListCount() => AnimalCountText(CheckedAnimalKeys.Count);

        public string UncheckedListCount() => AnimalCountText(UncheckedAnimalKeys.Count);

        public bool ShouldDisplayCheckedList() => CheckedAnimalKeys.Any();

        public bool ShouldDisplayUncheckedList() => UncheckedAnimalKeys.Any();

        public void ModifyGroupsToCreate(bool create, GroupsToCreate group)
        {
            if (create)
            {
                _groupsToCreate.Add(group);
            }
            else
            {
                _groupsToCreate.Remove(group);
            }
        }

        public bool ShouldEnableCreateButton() => _groupsToCreate.Any();

        /// <summary>
        /// One name gives "\"A\" group created"; two names give "\"A\" and \"B\" groups created".
        /// These are the names actually stored, including any "(n)" suffix.
        /// </summary>
        public string GroupCreatedToastText => _createdGroupNames.Count == 1
            ? $"\"{_createdGroupNames[0]}\" group created"
            : $"{string.Join(" and ", _createdGroupNames.Select(x => $"\"{x}\""))} groups created";

        public DialogContent InvalidGroupNameDialog => new DialogContent
        {
            Title = "Invalid name",
            Message = $"Group names must be at least {MIMIMUM_GROUP_NAME_LENGTH} characters.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// The message quotes the names as entered; CreateGroups may still add a "(n)" suffix if a
        /// name is already taken.
        /// </summary>
        public DialogContent CreateGroupConfirmationDialog => new DialogContent
        {
            Title = _groupsToCreate.Count == 1 ? "Create group" : "Create groups",
            Message = $"Are you sure you want to create {string.Join(" and ", NamesToCreate().Select(x => $"group \"{x}\""))}?",
            PositiveButtonText = "Create",
            NegativeButtonText = "Cancel"
        };

        public void CreateGroups()
        {
            _createdGroupNames = new List<string>();

            foreach (var group in _groupsToCreate.OrderBy(x => x))
            {
                var animalKeys = group == GroupsToCreate.CHECKED ? CheckedAnimalKeys : UncheckedAnimalKeys;
                // Each kind is paired with its own key list and name, and the name is made unique
                // before the group is stored.
                var name = UniqueGroupName(group == GroupsToCreate.CHECKED ? CheckedGroupName : UncheckedGroupName);

                // Every group gets new DatabaseId and Id values and is marked ReadyForUpload. If
                // UserID isn't an integer string, int.Parse throws before this group is stored.
                _dataContext.Groups.CreateGroupFromAnimalKeys(new Group
                {
                    DatabaseId = Guid.NewGuid(),
                    Id = Guid.NewGuid(),
                    Name = name,
                    Status = GroupStatus.ReadyForUpload,
                    Type = SetType.PickYourOwn,
                    AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                    CreatedById = int.Parse(_settings.UserID)
                }, animalKeys);

                _createdGroupNames.Add(name);
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Group created from checklist", group == GroupsToCreate.CHECKED ? "Checked" : "Unchecked", animalKeys.Count);
            }

            // Raised only when the loop finishes; an exception part way through leaves the earlier
            // groups stored and no event raised.
            GroupsCreated?.Invoke();
        }

        private IEnumerable<string> NamesToCreate()
        {
            return _groupsToCreate.OrderBy(x => x).Select(x => x == GroupsToCreate.CHECKED ? CheckedGroupName : UncheckedGroupName);
        }

        /// <summary>The name, or the name with the first free "(n)" after it when the herd already has a group so named.</summary>
        private string UniqueGroupName(string groupName)
        {
            // Fetches the herd's pick-your-own groups whose names start with the name; a null
            // result counts as none.
            var groups = _dataContext.Groups.GetAllStartsWithNameByType(groupName, SetType.PickYourOwn, _session.CurrentHerd.AnimalGroupBPNumber) ?? new List<Group>();
            var name = groupName;
            var num = 0;

            // Names are compared ignoring case, and the suffix has no space before it. For
            // example, if "Herd checked" and "herd checked(1)" both exist, num reaches 2 and the
            // result is "Herd checked(2)".
            while (groups.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                num++;
                name = $"{groupName}({num})";
            }

            return name;
        }

        /// <summary>
        /// For example, 1 gives "1 animal" and 0 gives "0 animals".
        /// </summary>
        private static string AnimalCountText(int count) => $"{count} animal{(count == 1 ? string.Empty : "s")}";
    }
}
