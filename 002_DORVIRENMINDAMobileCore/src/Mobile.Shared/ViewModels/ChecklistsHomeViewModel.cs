/*
 * Backs the checklists home page for the session's current herd. LoadChecklists reads the herd's
 * checklists, newest first, into _allChecklists. Filter then narrows them by Search into
 * _filteredChecklists, which FilteredChecklistsModels splits into "In progress" and "Completed"
 * sections. ItemsChanged is raised after every Filter, and ViewChecklist puts the chosen checklist
 * into the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ChecklistsHomeViewModel
    {
        private DataContext _dataContext;
        private List<ChecklistModel> _allChecklists;
        private List<ChecklistModel> _filteredChecklists;
        /// <summary>
        /// Resolved from IoC on each use rather than held in a field.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        private readonly TimeSpan ChecklistsMaxTimeBetweenDownloads = TimeSpan.FromHours(1);

        public Action ItemsChanged;

        public ChecklistsHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            _allChecklists = new List<ChecklistModel>();
            _filteredChecklists = new List<ChecklistModel>();
        }

        private Herd CurrentHerd => _session.CurrentHerd;

        public bool HasLoadedChecklists { get; set; }

        public string Search { get; set; }

        private bool _isSearching => !string.IsNullOrWhiteSpace(Search);

        public bool HasAnyChecklists => _allChecklists.Any();

        public List<GenericSectionModel<ChecklistModel>> FilteredChecklistsModels
        {
            get
            {
                // ChecklistsModel makes the split into the two sections; both sections are
                // returned even when empty.
                var checklists = new ChecklistsModel(_filteredChecklists);

                return new List<GenericSectionModel<ChecklistModel>>
                {
                    new GenericSectionModel<ChecklistModel> { Header = "In progress", Items = checklists.InProgressChecklists.ToList() },
                    new GenericSectionModel<ChecklistModel> { Header = "Completed", Items = checklists.CompletedChecklists.ToList() }
                };
            }
        }

        public string ChecklistsDownloadedMessage => CurrentHerd?.ChecklistsLastDownloadedDisplay ?? string.Empty;

        private int UnsentChecklistsCount => _allChecklists.Count(x => x.Status != ChecklistStatus.Uploaded);

        public string UnsentChecklistsMessage
        {
            get
            {
                // Counts all checklists, not only those that match the search; for example, 1
                // gives "1 unsent checklist" and 3 gives "3 unsent checklists".
                if (UnsentChecklistsCount == 0)
                {
                    return "All checklists uploaded";
                }

                return $"{UnsentChecklistsCount} unsent checklist{(UnsentChecklistsCount == 1 ? string.Empty : "s")}";
            }
        }

        public string EmptySectionMessage => _isSearching ? "No checklists match the search" : "No checklists";

        public void LoadChecklists()
        {
            // With no current herd, the lists and HasLoadedChecklists stay as they were and
            // ItemsChanged is not raised.
            if (CurrentHerd == null)
            {
                return;
            }

            _allChecklists = _dataContext.Checklists.GetAllForHerd(CurrentHerd.AnimalGroupBPNumber)
                .OrderByDescending(x => x.LastModifiedDate)
                .ToList();
            HasLoadedChecklists = true;
            Filter();
        }

        public void Filter()
        {
            if (!_isSearching)
            {
                // Without a search both fields share one list, so in RemoveChecklist the second
                // RemoveAll finds nothing left to remove.
                _filteredChecklists = _allChecklists;
            }
            else
            {
                // A case-insensitive substring match on the name or the description; a null
                // description is treated as empty.
                var lowerSearch = Search.ToLowerInvariant();
                _filteredChecklists = _allChecklists
                    .Where(x => x.Name.ToLowerInvariant().Contains(lowerSearch) || (x.Description ?? string.Empty).ToLowerInvariant().Contains(lowerSearch))
                    .ToList();
            }

            ItemsChanged?.Invoke();
        }

        public void ViewChecklist(ChecklistModel checklist)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, checklist.Completed ? "View completed checklist" : "Use checklist");

            // The checklist is reloaded with its memberships instead of using the list item; the
            // original copy and the animal ids are cleared, so nothing from a checklist viewed
            // earlier remains.
            _session.CurrentChecklist = _dataContext.Checklists.GetChecklistWithMemberships(checklist.Id, checklist.AnimalGroupBPNumber, true);
            _session.OriginalChecklist = null;
            _session.CurrentChecklistAnimalIds = null;
        }

        public void RemoveChecklist(Guid id)
        {
            _allChecklists.RemoveAll(x => x.Id == id);
            _filteredChecklists.RemoveAll(x => x.Id == id);

            // Removes the checklist from both in-memory lists before deleting it from the
            // database; ItemsChanged is not raised here.
            _dataContext.Checklists.Delete(CurrentHerd.AnimalGroupBPNumber, id);
        }

        public bool ShouldDownloadChecklists(string animalGroupBPNumber)
        {
            // True when more than an hour has passed since the herd's last checklist download; for
            // example, 61 minutes gives true and exactly 60 gives false.
            return DateTime.Now - _dataContext.Herds.Get(animalGroupBPNumber).ChecklistsLastDownloaded > ChecklistsMaxTimeBetweenDownloads;
        }

        public DialogContent GetRemoveChecklistDialog(string checklistName)
        {
            return new DialogContent
            {
                Title = "Delete checklist",
                Message = $"Are you sure you want to delete the '{checklistName}' checklist?",
                PositiveButtonText = "Delete",
                NegativeButtonText = "Cancel",
                Destructive = true,
            };
        }
    }
}
