/*
 * Manages which animals from a group belong to the current checklist. Removing an animal
 * soft-deletes its live memberships, and adding creates new memberships at the front of the
 * checklist's list. Both paths change the in-memory session checklist first. SaveChecklist then
 * sets the checklist to Editing and saves the changed memberships, plus the status if it changed,
 * on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>A checklist's animals chosen from a group: the ticked animals join the checklist, which goes back to editing.</summary>
    public class ChecklistSelectGroupAnimalsViewModel : EventSelectGroupAnimalsViewModel
    {
        public ChecklistSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// Deleted memberships are ignored, and the result is an empty list when no checklist is
        /// current.
        /// </summary>
        protected override List<int> AlreadyAddedAnimalKeys =>
            _session.CurrentChecklist?.Animals.Where(x => !x.Deleted).Select(x => x.AnimalKey).ToList() ?? new List<int>();

        protected override void RemoveAnimalKeyFromEvent(int animalKey)
        {
            var now = DateTime.Now;
            // ToList captures the live memberships before they are flagged. Every live membership
            // for the animal is soft-deleted with one timestamp and user.
            var removed = _session.CurrentChecklist.Animals.Where(x => x.AnimalKey == animalKey && !x.Deleted).ToList();
            foreach (var membership in removed)
            {
                membership.Deleted = true;
                membership.LastModifiedByUserId = membership.LastDeletedChangedByUserId = _settings.UserID;
                membership.LastModifiedDate = now;
                membership.LastDeletedChangedDate = now;
            }

            // The null-conditional skips the id list when the session has none.
            _session.CurrentChecklistAnimalIds?.Remove(animalKey);
            SaveChecklist(() => _dataContext.Checklists.SaveAnimals(removed));
        }

        public void AddSelectedAnimals()
        {
            var checklist = _session.CurrentChecklist;
            var animalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber;
            var now = DateTime.Now;
            // Each selected animal gets a new Guid, and all the memberships share one creation
            // time.
            var memberships = SelectedAnimals.Select(animal => new ChecklistMembership
            {
                Id = Guid.NewGuid(),
                AnimalGroupBPNumber = animalGroupBPNumber,
                ChecklistId = checklist.Id,
                AnimalKey = animal.AnimalKey,
                CreatedByUserId = _settings.UserID,
                CreatedDate = now,
                LastModifiedByUserId = _settings.UserID,
                LastModifiedDate = now
            }).ToList();

            // New memberships go to the front of the checklist's list.
            checklist.Animals.InsertRange(0, memberships);
            SaveChecklist(() => _dataContext.Checklists.SaveAnimals(memberships));
        }

        private void SaveChecklist(Action saveAnimals)
        {
            var checklist = _session.CurrentChecklist;
            // The old status is read before it is overwritten, so the database status is written
            // only when the checklist was not already Editing.
            var statusChanged = checklist.Status != ChecklistStatus.Editing;
            checklist.Status = ChecklistStatus.Editing;

            // The save is queued and not awaited, so the caller returns before the rows are
            // written.
            ThreadPool.QueueUserWorkItem(w =>
            {
                saveAnimals();
                if (statusChanged)
                {
                    _dataContext.Checklists.SetStatus(checklist.Id, checklist.AnimalGroupBPNumber, ChecklistStatus.Editing);
                }
            });
        }
    }
}
