/*
 * Base view model for checklist animal screens. It keeps a list of display rows (_allAnimals) in
 * step with the session's current checklist memberships and its animal-id lookup. LoadAnimals
 * rebuilds the rows from the session checklist, sets the withholding flags, and stores the current
 * checklist, the original checklist and the id lookup back into the session. Add, RemoveAnimal and
 * RemoveAll change the rows and the session memberships on the calling thread, set the checklist
 * to Editing, queue the database writes on the thread pool, and then raise AnimalsChanged.
 * CanDiscardChanges compares non-deleted membership ids between the current and original
 * checklists. Subclasses supply the download update and the finish step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public abstract class GenericChecklistAnimalsViewModel : FindAnAnimalViewModel
    {
        /// <summary>
        /// LoadAnimals replaces this list, while Add, RemoveAnimal and RemoveAll change it in
        /// place. Animals returns whichever instance is current, so a caller holding an earlier
        /// reference will not see a reload.
        /// </summary>
        List<ChecklistAnimalModel> _allAnimals = new();

        /// <summary>
        /// LoadAnimals raises this with null arguments. Add, RemoveAnimal and RemoveAll raise it
        /// with EventArgs.Empty, after their in-memory changes but before the queued saves may have
        /// finished.
        /// </summary>
        public event EventHandler AnimalsChanged;

        public abstract void UpdateChecklistFromDownload();

        public abstract void FinishChecklist();

        public GenericChecklistAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool HasAnimals => _allAnimals.Count > 0;

        public override bool CanNext => true;

        public virtual bool ShowCheckMarks => false;

        public override string PlaceholderText => "Search animals";

        /// <summary>
        /// Reads the session on every access. ChecklistName and ChecklistType dereference it, so a
        /// current checklist must be set before they are read.
        /// </summary>
        public ChecklistWithChecklistMembership Checklist => _session.CurrentChecklist;

        public string ChecklistName => Checklist.Name;

        public ChecklistType ChecklistType => Checklist.Type;

        public bool HasLoadedAnimals { get; private set; }

        /// <summary>
        /// Keyed by animal key. ClearChecklistFromSession sets this to null. LoadAnimals copes with
        /// null, but Add and RemoveAnimal use it directly, so it must be reloaded before they run.
        /// </summary>
        protected Dictionary<int, ChecklistAnimalIdViewModel> SessionChecklistAnimalIdLookup
        {
            get => _session.CurrentChecklistAnimalIds;
            set => _session.CurrentChecklistAnimalIds = value;
        }

        public List<ChecklistAnimalModel> Animals => _allAnimals;

        /// <summary>
        /// Builds a new list on every read and gives an empty list when there is no original
        /// checklist. OldCanDiscardChanges therefore rebuilds it inside each lambda call.
        /// </summary>
        protected List<ChecklistMembership> OriginalAnimals => _session.OriginalChecklist?.Animals.ToList() ?? new List<ChecklistMembership>();

        public string AnimalCountDisplay => $"Animal count: {_allAnimals.Count}";

        public string NoAnimalsMessage
        {
            get
            {
                // If the unfiltered list has rows, an empty display can only come from the search,
                // so the message says so.
                return _allAnimals.Any() ? "No animals match the search" : "No animals in this checklist";
            }
        }

        public string SelectAllText => "Select all";

        public event EventHandler ChecklistLoaded;

        public override string Title => "Animals";

        [Obsolete("To be used for unit testing")]
        public bool OldCanDiscardChanges =>
            _session.CurrentChecklist != null &&
            (_session.CurrentChecklist.Animals.Count(x => !x.Deleted) != OriginalAnimals.Count(x => !x.Deleted) ||
             _session.CurrentChecklist.Animals.Any(x => !x.Deleted && !OriginalAnimals.Any(o => o.Id == x.Id)) ||
             OriginalAnimals.Any(o => !o.Deleted && !_session.CurrentChecklist.Animals.Any(x => x.Id == o.Id)));

        /// <summary>
        /// Returns true when the sets of non-deleted membership ids differ. Example: original {A,B}
        /// and current {A,C}: A is removed from the set, then C is not found, so the result is
        /// true. Current {A} leaves {B} in the set, so the result is also true. Equal sets give
        /// false.
        /// </summary>
        public bool CanDiscardChanges()
        {
            if (_session.CurrentChecklist == null)
            {
                return false;
            }

            var originalIds = new HashSet<Guid>();
            foreach (var o in OriginalAnimals)
            {
                if (!o.Deleted)
                {
                    originalIds.Add(o.Id);
                }
            }

            foreach (var x in _session.CurrentChecklist.Animals)
            {
                if (!x.Deleted)
                {
                    // Removing each matched id means a second non-deleted membership with the same
                    // id counts as a change.
                    if (originalIds.Contains(x.Id))
                    {
                        originalIds.Remove(x.Id);
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // Ids still in the set are original memberships that are now missing or deleted.
            return originalIds.Count > 0;
        }

        /// <summary>
        /// With no checklist, CanDiscardChanges gives false, but the null Status falls back to
        /// Editing, so this still returns true.
        /// </summary>
        public virtual bool ShouldSaveChecklist => CanDiscardChanges() || (Checklist?.Status ?? ChecklistStatus.Editing) == ChecklistStatus.Editing;

        public virtual string DoneText => "Finish";

        public readonly DialogContent DiscardDialog = new()
        {
            Title = "Discard changes",
            Message = "Are you sure you want to discard the changes made to the checklist?",
            PositiveButtonText = "Discard",
            NegativeButtonText = "Cancel",
            Destructive = true,
        };

        /// <summary>
        /// Any() is needed because All() is true for an empty list; with no animals this returns
        /// false.
        /// </summary>
        public bool AllAnimalsChecked => Animals.Any() && Animals.All(x => x.Checked);

        /// <summary>
        /// Holds the key only when the last Add came from an EID scan. Every RemoveAnimal call
        /// clears it.
        /// </summary>
        public int? LastEidScanAnimalKey { get; private set; }

        public string RemoveButtonText => "Remove all animals";

        public void LoadAnimals(bool clearHistory = true, bool fromSync = false)
        {
            // Raised before the rows are rebuilt, so handlers see the state from before the load.
            ChecklistLoaded?.Invoke(this, EventArgs.Empty);
            var checklist = Checklist;
            var allAnimalIds =
                SessionChecklistAnimalIdLookup ??
                new Dictionary<int, ChecklistAnimalIdViewModel>();

            var orginalChecklist = _session.OriginalChecklist;

            // Rows are matched to memberships by membership Id, not by animal key.
            Func<ChecklistMembership, ChecklistAnimalModel, bool> AnimalDelta = (ChecklistMembership membership, ChecklistAnimalModel model) => membership.Id == model.Id;

            // Uses every membership, deleted ones included. Example: keys {5,3,5} become {3,5}. If
            // the lookup keys sorted are also {3,5}, the cached lookup is reused; otherwise ids
            // are fetched again for all keys.
            var member_keys = checklist.Animals.Select(x => x.AnimalKey).Distinct();
            if (!member_keys.OrderBy(x => x).ToList().SequenceEqual(allAnimalIds.Keys.OrderBy(x => x).ToList()))
            {
                allAnimalIds = _dataContext.Animals.GetWithIds(member_keys).ToDictionary(x => x.AnimalKey, x => new ChecklistAnimalIdViewModel(x));
            }

            // Identify animals to add and remove
            _allAnimals = ChecklistHelper.RefreshAnimals(_allAnimals, checklist, allAnimalIds, AnimalDelta);

            // All row animals are fetched in one query. A row whose animal is not found gets null,
            // which sets both flags to false.
            var animals = _dataContext.Animals.GetByAnimalKeys(_allAnimals.Select(x => x.AnimalKey));
            foreach (var item in _allAnimals)
            {
                item.ShowMeatWithholding = ShouldShowMeatWithHoldingIcon(animals.FirstOrDefault(x => x.AnimalKey == item.AnimalKey));
                item.ShowMilkWithholding = ShouldShowMilkWithHoldingIcon(animals.FirstOrDefault(x => x.AnimalKey == item.AnimalKey));
            }

            // During a sync, the stored original is kept as it is, even if it is null. Otherwise
            // it is reloaded when history is cleared or none is stored.
            if (clearHistory || orginalChecklist == null)
            {
                if (!fromSync)
                {
                    orginalChecklist = LoadOriginalChecklistFromDatabase(checklist);
                }
            }

            // Update the checklist animals
            _session.CurrentChecklist = checklist;

            // Update the animal ids
            SessionChecklistAnimalIdLookup = allAnimalIds;
            // Together with CurrentChecklist, this is the baseline that CanDiscardChanges compares
            // against.
            _session.OriginalChecklist = orginalChecklist;
            HasLoadedAnimals = true;
            AnimalsChanged?.Invoke(this, null);
        }

        private bool ShouldShowMeatWithHoldingIcon(Animal animal)
        {
            if (animal == null)
            {
                return false;
            }

            // Health records pending approval are ignored. The record with the latest meat return
            // date decides. With no records, the date is null and the comparison is false.
            var latestMeatWithholdingDate = animal.HealthRecords.Where(x => !x.IsPendingApproval).OrderByDescending(i => i.MeatWithholdingReturnDate).FirstOrDefault()?.MeatWithholdingReturnDate;

            // Compares dates only. A return date of today shows the icon; a date of yesterday does
            // not.
            if (latestMeatWithholdingDate?.Date >= DateTime.Now.Date)
            {
                return true;
            }

            return false;
        }

        private bool ShouldShowMilkWithHoldingIcon(Animal animal)
        {
            if (animal == null)
            {
                return false;
            }

            // Milk withholding is only checked for animals with at least one calving.
            if (!animal.Calvings.Any())
            {
                return false;
            }

            var latestMilkWithholdingDate = animal.HealthRecords.Where(x => !x.IsPendingApproval).OrderByDescending(i => i.ReturnToVatDate).FirstOrDefault()?.ReturnToVatDate;

            if (latestMilkWithholdingDate?.Date >= DateTime.Now.Date)
            {
                return true;
            }

            return false;
        }

        public ChecklistWithChecklistMembership LoadOriginalChecklistFromDatabase(Checklist checklist)
        {
            return _dataContext.Checklists.GetChecklistWithMemberships(checklist.Id, checklist.AnimalGroupBPNumber, true);
        }

        /// <summary>
        /// Memberships are marked deleted rather than removed, so the save records the deletions.
        /// Unlike Add and RemoveAnimal, the status write is always queued.
        /// </summary>
        public void RemoveAll()
        {
            _allAnimals.Clear();
            var now = DateTime.Now;
            foreach (var x in _session.CurrentChecklist.Animals)
            {
                x.LastModifiedByUserId = aqm.UserID;
                x.LastModifiedDate = now;
                x.Deleted = true;
                x.LastDeletedChangedByUserId = aqm.UserID;
                x.LastDeletedChangedDate = now;
            }
            _session.CurrentChecklist.Status = ChecklistStatus.Editing;
            // The memberships, id and BP number are copied before queuing, so the background work
            // does not read the session later.
            var animalsToSave = _session.CurrentChecklist.Animals.ToList();
            var checklistId = _session.CurrentChecklist.Id;
            var bpNumber = _session.CurrentHerd.AnimalGroupBPNumber;
            ThreadPool.QueueUserWorkItem(w =>
            {
                _dataContext.Checklists.SaveAnimals(animalsToSave);
                _dataContext.Checklists.SetStatus(checklistId, bpNumber, ChecklistStatus.Editing);
            });
            AnimalsChanged?.Invoke(this, EventArgs.Empty);
        }

        public override void UpdateEvent(Animal animal)
        {
        }

        protected override FindCowResult GetFindAnimalResultInternal()
        {
            // Only looks at the display rows; an animal with a deleted membership and no row is
            // not reported as already added.
            if (_allAnimals.Any(x => x.AnimalKey == Animal?.AnimalKey))
            {
                return FindCowResult.AlreadyAdded;
            }

            return base.GetFindAnimalResultInternal();
        }

        public void RemoveAnimal(ChecklistAnimalModel animal)
        {
            // Matches the first membership with the same animal key. If there is none, the error
            // is logged and nothing is changed or saved.
            var sessionAnimal = _session.CurrentChecklist.Animals.FirstOrDefault(a => a.AnimalKey == animal.AnimalKey);
            if (sessionAnimal == null)
            {
                var ex = new Exception("Tried to remove an animal that is no longer on this checklist");
                LogHelper.Error("GenericChecklistAnimalsViewModel", ex);
                return;
            }

            if (animal.AnimalKey == LastEidScanAnimalKey)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Last scanned animal removed");
            }

            // Cleared for every removal, not only when the removed animal was the last scanned
            // one.
            LastEidScanAnimalKey = null;

            _allAnimals.Remove(animal);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Animal removed");

            _session.CurrentChecklistAnimalIds.Remove(animal.AnimalKey);

            sessionAnimal.LastModifiedByUserId = aqm.UserID;
            sessionAnimal.LastModifiedDate = DateTime.Now;
            sessionAnimal.Deleted = true;
            sessionAnimal.LastDeletedChangedByUserId = aqm.UserID;
            sessionAnimal.LastDeletedChangedDate = DateTime.Now;

            // The status is always set in memory, but it is only written to the database when it
            // was not already Editing.
            var checklistStatusChanged = _session.CurrentChecklist.Status != ChecklistStatus.Editing;
            _session.CurrentChecklist.Status = ChecklistStatus.Editing;

            var checklistId = _session.CurrentChecklist.Id;
            var bpNumber = _session.CurrentHerd.AnimalGroupBPNumber;
            ThreadPool.QueueUserWorkItem(w =>
            {
                _dataContext.Checklists.SaveAnimals(new List<ChecklistMembership>() { sessionAnimal });

                if (checklistStatusChanged)
                {
                    _dataContext.Checklists.SetStatus(checklistId, bpNumber, ChecklistStatus.Editing);
                }
            });

            AnimalsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Add(Animal animal)
        {
            // A null animal is ignored; no row, membership or event is created.
            if(animal == null)
            {
                return;
            }

            var vm = new ChecklistAnimalIdViewModel(animal);
            // The id is generated here and passed to AddAnimal, so the stored membership has the
            // same id as the one kept in memory.
            var membershipId = Guid.NewGuid();
            var now = DateTime.Now;

            var membership = new ChecklistMembership()
            {
                Id = membershipId,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                ChecklistId = Checklist.Id,
                AnimalKey = animal.AnimalKey,
                CreatedByUserId = aqm.UserID,
                CreatedDate = now,
                LastModifiedByUserId = aqm.UserID,
                LastModifiedDate = now,
            };

            var changeMembershipViewModel = new ChecklistAnimalModel(vm, membership)
            {
                ShowMilkWithholding = ShouldShowMilkWithHoldingIcon(animal),
                ShowMeatWithholding = ShouldShowMeatWithHoldingIcon(animal),
            };


            // EidWasScanned is read for the key and the event, then reset, so the next Add is not
            // treated as a scan.
            LastEidScanAnimalKey = EidWasScanned ? animal.AnimalKey : (int?)null;
            if (EidWasScanned)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Animal added via EID scan");
            }

            EidWasScanned = false;
            // New animals go first in both the rows and the memberships.
            _allAnimals.Insert(0, changeMembershipViewModel);

            // Dictionary.Add throws on an existing key, so an entry that is already there is kept.
            if (!_session.CurrentChecklistAnimalIds.ContainsKey(changeMembershipViewModel.AnimalKey))
            {
                _session.CurrentChecklistAnimalIds.Add(vm.AnimalKey, vm);
            }

            _session.CurrentChecklist.Animals.Insert(0, membership);

            var checklistStatusChanged = _session.CurrentChecklist.Status != ChecklistStatus.Editing;
            _session.CurrentChecklist.Status = ChecklistStatus.Editing;

            var checklistId = _session.CurrentChecklist.Id;
            var bpNumber = _session.CurrentHerd.AnimalGroupBPNumber;
            ThreadPool.QueueUserWorkItem(w =>
            {
                _dataContext.Checklists.AddAnimal(bpNumber, membershipId, animal.AnimalKey, checklistId, aqm.UserID);
                if (checklistStatusChanged)
                {
                    _dataContext.Checklists.SetStatus(checklistId, bpNumber, ChecklistStatus.Editing);
                }
            });

            AnimalsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearChecklistFromSession()
        {
            // Clears all three session values. The next LoadAnimals needs a new current checklist
            // and will fetch ids again, because the lookup is then null.
            _session.CurrentChecklist = null;
            _session.OriginalChecklist = null;
            _session.CurrentChecklistAnimalIds = null;
        }

        /// <summary>
        /// Builds a new instance on each read, whereas DiscardDialog is one shared readonly
        /// instance.
        /// </summary>
        public DialogContent RemoveAllAnimalsDialog =>
        new()
        {
            Title = "Remove all animals",
            Message = "Are you sure you want to remove all animals from the checklist?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true,
        };

        public DialogContent RemoveAnimalDialog =>
        new()
        {
            Title = "Remove animal",
            Message = "Are you sure you want to remove this animal from the checklist?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true,
        };

        public DialogContent CheckAddAnimalsDialog
        {
            get
            {
                // Defaults to the primary identifier, then the secondary. The lookup scope can
                // override this. A scanned EID keeps the default; a typed EID is sanitised first.
                // A null or empty id leaves the title as "Add animal".
                var idAdding = Animal.PrimaryIdentifier ?? Animal.SecondaryIdentifier;

                if (Scope == LookupScope.BirthId)
                {
                    idAdding = Animal.BirthId;
                }
                else if (Scope == LookupScope.AhbId)
                {
                    idAdding = Animal.AhbId;
                }
                else if (Scope == LookupScope.Eid && !EidWasScanned)
                {
                    idAdding = DomainHelper.SanitiseEid(Animal.EId);
                }

                var title = !string.IsNullOrEmpty(idAdding) ? $"Add animal {idAdding}" : $"Add animal";

                return new()
                {
                    Title = title,
                    Message = "Do you want to add this animal to the checklist?",
                    PositiveButtonText = "Add",
                    NegativeButtonText = "Don't add",
                };
            }
        }
    }
}
