/*
 * Drives naming a pick-your-own group: it validates the entered name, creates or renames the group
 * in the data context, and deletes it when discarded. The methods share state through the
 * application session, whose CurrentGroupId tells each of them which group is being worked on;
 * CreateGroup sets it and DeleteGroup clears it. Refresh must run before BackButtonText is read,
 * since only Refresh sets GroupHasAnimals.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GroupNameViewModel
    {
        private DataContext _dataContext;

        public enum GroupNameResult
        {
            AlreadyExists,
            InsufficientLength,
            Valid
        }

        /// <summary>
        /// Resolved from the container on each access rather than cached.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        public string GroupName { get; set; } = string.Empty;
        /// <summary>
        /// True for 1 to 30 characters: 30 passes, while 31 or an empty name fails; the 3-character
        /// minimum is checked only by CheckName.
        /// </summary>
        public bool CanNext => GroupName.Length > 0 && !(GroupName.Length > MaxFieldLength);

        public int MaxFieldLength => 30;

        public bool GroupHasAnimals { get; private set; }

        public string BackButtonText => GroupHasAnimals ? "Delete" : "Back";

        public readonly DialogContent AlreadyExistsDialog = new()
        {
            Title = "Already exists",
            Message = "This group already exists in the herd.",
            PositiveButtonText = "OK"
        };

        public readonly DialogContent InsufficientLengthDialog = new()
        {
            Title = "Invalid name",
            Message = "Group names must be at least 3 characters.",
            PositiveButtonText = "OK"
        };

        public readonly DialogContent DiscardDialog = new()
        {
            Title = "Delete group",
            Message = "Are you sure you want to delete this new group?",
            NegativeButtonText = "Cancel",
            PositiveButtonText = "Delete",
            Destructive = true
        };

        public GroupNameViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public void Refresh()
        {
            // False when no group is current, so a group that does not exist yet shows Back rather
            // than Delete.
            GroupHasAnimals = _session.CurrentGroupId != null && _dataContext.Groups.GroupHasAnimals(_session.CurrentGroupId.Value, _session.CurrentHerd.AnimalGroupBPNumber);
        }

        public void CreateGroup()
        {
            Group group = null!;

            if (_session.CurrentGroupId != null)
            {
                // If the id is set but no group is found, group stays null and a new group is
                // created below.
                group = _dataContext.Groups.Get(_session.CurrentGroupId.Value, _session.CurrentHerd.AnimalGroupBPNumber)!;
            }

            if (group != null)
            {
                group.Name = GroupName;
                _dataContext.Groups.Update(group);
            }
            else
            {
                // Both ids are fresh Guids, and the group starts in Editing status under the
                // current herd.
                group = new()
                {
                    DatabaseId = Guid.NewGuid(),
                    Id = Guid.NewGuid(),
                    Name = GroupName,
                    Status = GroupStatus.Editing,
                    Type = SetType.PickYourOwn,
                    AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber
                };

                _dataContext.Groups.Add(group);
            }

            // Set the group as interested
            _dataContext.Groups.SetInterest(group.Id, _session.CurrentHerd.AnimalGroupBPNumber, true);
            // The session now points at this group in Create mode, so later calls such as
            // CheckName and DeleteGroup act on it.
            _session.CurrentGroupId = group.Id;
            _session.CurrentGroupMode = GroupAnimalScreenMode.Create;
        }

        public void DeleteGroup()
        {
            if (_session.CurrentGroupId != null)
            {
                // Does nothing when no group is current; after deleting, the session id is cleared
                // so later calls treat the group as gone.
                _dataContext.Groups.Delete(_session.CurrentGroupId.Value, _session.CurrentHerd.AnimalGroupBPNumber);
                _session.CurrentGroupId = null;
            }
        }

        public GroupNameResult CheckName()
        {
            if (GroupName.Length < 3)
            {
                return GroupNameResult.InsufficientLength;
            }

            var existingGroup = _dataContext.Groups.GetByNameType(GroupName, SetType.PickYourOwn, _session.CurrentHerd.AnimalGroupBPNumber);

            // A match that is the current group itself is ignored, so re-saving a group under its
            // own name is Valid.
            if (existingGroup != null && existingGroup.Id != _session.CurrentGroupId)
            {
                return GroupNameResult.AlreadyExists;
            }

            return GroupNameResult.Valid;
        }
        
        public void LogUserConfirmedDeleteFromDialog()
        {
            LogHelper.Info("Groups", "User confirmed delete from new group name");
        }

        public DialogContent GetDialogForResult(GroupNameResult result)
        {
            switch (result)
            {
                case GroupNameResult.AlreadyExists:
                    return AlreadyExistsDialog;
                case GroupNameResult.InsufficientLength:
                    return InsufficientLengthDialog;
            }

            // Valid has no dialog and yields null.
            return null;
        }
    }
}
