/*
 * Drives the animal list of one herd audit: it looks up an animal typed or scanned by tag, birth
 * ID, EID or AHB ID, sorts the lookup into a result, adds the entry and soft-deletes removed ones.
 * Nearly all state lives on the shared session: the current audit, the whole-herd and group animal
 * caches, the animal-key lookup and the animal last picked. ReloadDataCacheFromSession fills the
 * caches that the lookups read. GetFindAnimalResult stores the match that SetCurrentAnimal then
 * turns into an entry. Status and removal writes go to the data context on thread-pool work items,
 * so they finish after the method returns.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Specialises the base find-an-animal screen for audits: lookups search the audit's herd cache
    /// and results are checked against animals already on the list.
    /// </summary>
    public class HerdAuditAnimalsViewModel : FindAnAnimalViewModel
    {
        #region Events

        /// <summary>
        /// Raised at the end of LoadAnimals and RemoveAnimal, but not by SetCurrentAnimal.
        /// </summary>
        public event EventHandler AnimalsChanged;
        /// <summary>
        /// Raised at the very start of LoadAnimals, before the list is rebuilt.
        /// </summary>
        public event EventHandler HerdAuditLoaded;

        #endregion

        #region Properties

        /// <summary>
        /// Id of the entry added by the most recent EID scan; any add that was not a scan, and
        /// every removal, sets it back to null.
        /// </summary>
        public Guid? LastEidScanAnimalAuditId { get; private set; }

        public HerdAuditWithMembership HerdAudit => _session.CurrentHerdAudit;
        public string HerdAuditName => HerdAudit?.Name ?? string.Empty;
        public string HerdAuditAnimalCount => $"Animal count: {_allAnimals?.Count ?? 0}";

        #endregion

        #region Properties (FindCow)

        /// <summary>
        /// Match from the last GetFindAnimalResult call, or null when nothing matched;
        /// SetCurrentAnimal reads it to decide between a known and a not-found entry.
        /// </summary>
        private AnimalWithIds _animalWithIds;

        /// <summary>
        /// Reads the animal picked by the last lookup.
        /// </summary>
        public override int CurrentAnimalKey => _animalWithIds.AnimalKey;

        public string DoneText => "Done";

        public bool HasAnimals => _allAnimals.Count > 0;

        public override bool CanNext => true;
        public virtual bool ShowCheckMarks => false;

        public override string PlaceholderText => "Search animals";
        #endregion

        private List<HerdAuditAnimalModel> _allAnimals = new List<HerdAuditAnimalModel>();
        private ApplicationSettings AqmUser => aqm;

        public bool HasLoadedAnimals { get; private set; }

        /// <summary>
        /// Maps animal key to its identifier model and is kept on the session, so LoadAnimals can
        /// reuse it when the audit's keys have not changed.
        /// </summary>
        protected Dictionary<int, HerdAuditAnimalIdModel> SessionHerdAuditAnimalIdLookup
        {
            get { return _session.CurrentHerdAuditAnimalIds; }
            set { _session.CurrentHerdAuditAnimalIds = value; }
        }

        public List<HerdAuditAnimalModel> Animals => _allAnimals;

        /// <summary>
        /// Memberships of the audit as first loaded, or an empty list when there is none; used as
        /// the baseline for CanDiscardChanges.
        /// </summary>
        protected List<HerdAuditMembership> OriginalAnimals => _session.OriginalHerdAudit?.Animals.ToList() ?? new List<HerdAuditMembership>();

        /// <summary>
        /// Entries recorded as not found and not deleted, rebuilt on each access; null when there
        /// is no current audit or it has no animal list.
        /// </summary>
        private List<HerdAuditMembership> _currentHerdAuditNotFoundList => _session.CurrentHerdAudit?.Animals?.Where(x => x.HerdAuditAnimalState == HerdAuditAnimalState.NotFound && x.Deleted == false).ToList();

        public string AnimalCountDisplay => $"Animal count: {_allAnimals.Count}";
        /// <summary>
        /// Separates a search that filters everything out from a list that is empty.
        /// </summary>
        public string NoAnimalsMessage => _allAnimals.Any() ? "No animals match the search" : "No animals in this checklist";
        public string SelectAllText => "Select all";

        #region MvvmCross
        public override string Title => "Animals";
        #endregion


        #region Constructor

        public HerdAuditAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        #endregion
       
        #region Methods

        /// <summary>
        /// Counts every membership on the audit, deleted ones included.
        /// </summary>
        public bool IsAnimalAdded
        {
            get
            {
                return _session.CurrentHerdAudit.Animals.Count > 0;
            }
        }
        public bool IsGroupSelected
        {
            get
            {
                return _session.CurrentHerdAudit.SelectedGroupId != null;
            }
        }
        /// <summary>
        /// True only when a group was chosen and the audit has no memberships yet.
        /// </summary>
        public bool ShouldReturnToGroups
        {
            get
            {
                return IsGroupSelected && !IsAnimalAdded;
            }
        }
        public string HerdAuditGroupName
        {
            get
            {
                if (IsGroupSelected)
                    return _session.CurrentHerdAudit.GroupName;
                return "Whole herd";
            }
        }

        /// <summary>
        /// The whole-herd cache uses the herd number passed in, while the group cache uses the
        /// session herd's number and the selected group's animal keys.
        /// </summary>
        public void ReloadDataCacheFromSession(string AnimalGroupBPNumber)
        {
            if (IsGroupSelected)
            {
                List<int> animalKeys = _dataContext.Groups.GetAnimals(_session.CurrentHerdAudit.SelectedGroupId.Value, _session.CurrentHerd.AnimalGroupBPNumber);
                _session.CurrentHerdAuditSelectedGroupDataCache = _dataContext.Animals.GetWithIds(animalKeys);
            }
            _session.CurrentHerdAuditDataCache = _dataContext.Animals.GetWithIdsForHerd(AnimalGroupBPNumber);
        }

        /// <summary>
        /// With no group selected, every animal counts as in the group. Otherwise it loads the
        /// group's animals and returns true as soon as any key found by the current search is among
        /// them.
        /// </summary>
        public bool IsAnimalInGroup()
        {
            List<AnimalWithIds> huit = FindHerdAuditAnimals();
            Guid? SelectedGroupId = HerdAudit.SelectedGroupId;
            if (SelectedGroupId != null)
            {
                List<int> animalKeys = _dataContext.Groups.GetAnimals(SelectedGroupId.Value, _session.CurrentHerd.AnimalGroupBPNumber);
                var animalsInGroup = _dataContext.Animals.GetWithIds(animalKeys);
                foreach (AnimalWithIds a in huit)
                {
                    if (animalsInGroup.Any(x => x.AnimalKey == a.AnimalKey))
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the previous match first, so a failed lookup never leaves a stale animal for
        /// SetCurrentAnimal. Order of checks: no herd, then several EID matches, then no match
        /// (checked against not-found entries), then already on the list.
        /// </summary>
        public override FindCowResult GetFindAnimalResult()
        {
            _animalWithIds = null;

            if (_session.CurrentHerd == null)
            {
                return FindCowResult.NoHerd;
            }
            var foundAnimals = FindHerdAuditAnimals();
            // Only the EID scope can return more than one animal, because a partial EID can end
            // several stored EIDs; other scopes return at most one.
            if (foundAnimals?.Count > 1 && Scope == LookupScope.Eid)
            {
                return FindCowResult.MultipleMatches;
            }
            _animalWithIds = foundAnimals?.FirstOrDefault();
            if (_animalWithIds == null)
            {
                // With no cached animal, the entered ID may still match an entry already recorded
                // as not found.
                return CheckNotFoundList();
            }
            return GetFindAnimalResultInternal();
        }
        /// <summary>
        /// With no not-found list available the result is simply NotFound.
        /// </summary>
        private FindCowResult CheckNotFoundList()
        {
            if (_currentHerdAuditNotFoundList != null)
            {
                return FindNotFoundAnimals();
            }
            return FindCowResult.NotFound;
        }
        /// <summary>
        /// Returns DuplicateEvent when the same entered ID is already on a live not-found entry,
        /// and NotFound otherwise, including when fields are empty or the scope is unknown.
        /// </summary>
        private FindCowResult FindNotFoundAnimals()
        {
            if (EmptyFields)
            {
                return FindCowResult.NotFound;
            }
            switch (Scope)
            {
                case LookupScope.Tag:
                    if (string.IsNullOrEmpty(CowNumber))
                    {
                        return FindCowResult.NotFound;
                    }
                    if (_currentHerdAuditNotFoundList.FirstOrDefault(x => x.HerdAuditEnteredId == CowNumber) != null)
                    {
                        return FindCowResult.DuplicateEvent;
                    }
                    return FindCowResult.NotFound;
                case LookupScope.BirthId:
                    if (string.IsNullOrEmpty(BirthID))
                    {
                        return FindCowResult.NotFound;
                    }
                    if (_currentHerdAuditNotFoundList.FirstOrDefault(x => x.HerdAuditEnteredId == BirthID) != null)
                    {
                        return FindCowResult.DuplicateEvent;
                    }
                    return FindCowResult.NotFound;
                case LookupScope.Eid:
                    if (string.IsNullOrEmpty(Eid))
                    {
                        return FindCowResult.NotFound;
                    }
                    // Strips spaces and, if more than 12 characters are left, puts one space
                    // before the last 12. For example "123 4567 8901 2345" becomes
                    // "1234567890123456" (16 characters), then "1234 567890123456". This matches
                    // the form ParseEid stores.
                    var search = Eid?.Replace(" ", "") ?? "";
                    if (search.Length > 12)
                    {
                        search = search.Insert(search.Length - 12, " ");
                    }
                    // EndsWith lets a shortened EID match the end of a stored full one; entries
                    // with no entered ID are skipped first so EndsWith is never called on null.
                    if (_currentHerdAuditNotFoundList.Where(x => x.HerdAuditEnteredId != null).ToList().Any(x => x.HerdAuditEnteredId.EndsWith(search)))
                    {
                        return FindCowResult.DuplicateEvent;
                    }
                    return FindCowResult.NotFound;
                case LookupScope.AhbId:
                    if (string.IsNullOrEmpty(AhbID))
                    {
                        return FindCowResult.NotFound;
                    }
                    if (_currentHerdAuditNotFoundList.FirstOrDefault(x => x.HerdAuditEnteredId == AhbID) != null)
                    {
                        return FindCowResult.DuplicateEvent;
                    }
                    return FindCowResult.NotFound;
                default: break;
            }
            return FindCowResult.NotFound;
        }

        /// <summary>
        /// Reports AlreadyAdded when an entry on the list has the same animal key as the match;
        /// otherwise the match is ready to add.
        /// </summary>
        protected override FindCowResult GetFindAnimalResultInternal()
        {
            if (_allAnimals.Any(x => x.AnimalKey == _animalWithIds?.AnimalKey))
            {
                return FindCowResult.AlreadyAdded;
            }
            return FindCowResult.None;
        }

        /// <summary>
        /// Searches only the whole-herd cache, not the group cache, and returns null rather than an
        /// empty list when nothing is entered or nothing matches.
        /// </summary>
        private List<AnimalWithIds> FindHerdAuditAnimals()
        {
            if (EmptyFields)
            {
                return null;
            }
            switch (Scope)
            {
                case LookupScope.Tag:
                    if (string.IsNullOrEmpty(CowNumber))
                    {
                        return null;
                    }
                    // Tag lookups compare exactly against the animal's primary identifier.
                    AnimalWithIds Animal1 = _session.CurrentHerdAuditDataCache.FirstOrDefault(x => x.PrimaryIdentifier == CowNumber);
                    if (Animal1 != null)
                    {
                        return new List<AnimalWithIds> { Animal1 };
                    }
                    return null;
                case LookupScope.BirthId:
                    if (string.IsNullOrEmpty(BirthID))
                    {
                        return null;
                    }
                    AnimalWithIds Animal2 = _session.CurrentHerdAuditDataCache.FirstOrDefault(x => x.BirthId == BirthID);
                    if (Animal2 != null)
                    {
                        return new List<AnimalWithIds> { Animal2 };
                    }
                    return null;
                case LookupScope.Eid:
                    if (string.IsNullOrEmpty(Eid))
                    {
                        return null;
                    }
                    var search = Eid?.Replace(" ", "") ?? "";
                    if (search.Length > 12)
                    {
                        search = search.Insert(search.Length - 12, " ");
                    }
                    // Keeps every cached animal whose EID ends with the search, so the caller can
                    // spot multiple matches.
                    var animal = _session.CurrentHerdAuditDataCache.Where(x => x.EId != null).ToList().Where(x => x.EId.EndsWith(search)).ToList();
                    if (animal.Any())
                    {
                        return animal;
                    }
                    return null;
                case LookupScope.AhbId:
                    if (string.IsNullOrEmpty(AhbID))
                    {
                        return null;
                    }
                    AnimalWithIds Animal4 = _session.CurrentHerdAuditDataCache.FirstOrDefault(x => x.AhbId == AhbID);
                    if (Animal4 != null)
                    {
                        return new List<AnimalWithIds> { Animal4 };
                    }
                    return null;
                default: break;
            }
            return null;
        }

        /// <summary>
        /// Clears every lookup field, including the separate birth-ID and AHB-ID parts, before
        /// resetting the base scope state.
        /// </summary>
        public void EmptyScopeBar()
        {
            CowNumber = string.Empty;
            BirthIDYear = string.Empty;
            BirthIDSequenceNumber = string.Empty;
            Eid = string.Empty;
            AhbIDHerdCode = string.Empty;
            AhbIDYear = string.Empty;
            AhbIDSequenceNumber = string.Empty;
            SetDefaults(true, false, "");
        }

        /// <summary>
        /// Builds a new membership stamped with the current user and time. With no match the animal
        /// key stays null and only the entered ID identifies it. With a match the key and
        /// identifier model are attached.
        /// </summary>
        public void SetCurrentAnimal()
        {
            var guid = Guid.NewGuid();
            var date = DateTime.Now;
            var member = new HerdAuditMembership
            {
                Id = guid,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                HerdAuditId = HerdAudit.Id,
                AnimalKey = null,
                CreatedByUserId = AqmUser.UserID,
                CreatedDate = date,
                LastModifiedByUserId = AqmUser.UserID,
                LastModifiedDate = date,
                HerdAuditEnteredId = GetEnteredIdFromScope(),
                Scanned = Scope == LookupScope.Eid
            };

            HerdAuditAnimalModel animal;
            if (_animalWithIds == null)
            {
                animal = new HerdAuditAnimalModel(member);
            }
            else
            {
                member.AnimalKey = _animalWithIds.AnimalKey;
                animal = new HerdAuditAnimalModel(new HerdAuditAnimalIdModel(_animalWithIds), member);
            }
            // The scan flag is read for both the last-scan id and the log entry, then reset so a
            // later manual entry is not treated as a scan.
            LastEidScanAnimalAuditId = EidWasScanned ? animal.Id : (Guid?) null;
            if (EidWasScanned)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Animal added via EID scan");
            }
            EidWasScanned = false;

            // Inserted at index 0 so the newest entry appears first.
            _allAnimals.Insert(0, animal);

            // The previous status is captured before it is overwritten. The id and herd number are
            // copied into locals so the background work does not read the session later.
            var herdAuditStatusChanged = HerdAudit.Status != HerdAuditStatus.Editing;
            HerdAudit.Status = HerdAuditStatus.Editing;
            var herdAuditId = HerdAudit.Id;
            var bpNumber = _session.CurrentHerd.AnimalGroupBPNumber;
            // The database status is written only when the audit was not already in Editing, which
            // avoids a write on every add.
            ThreadPool.QueueUserWorkItem(w =>
            {
                if (herdAuditStatusChanged)
                {
                    _dataContext.HerdAudits.SetStatus(herdAuditId, bpNumber, HerdAuditStatus.Editing);
                }
            });

            _session.CurrentHerdAuditAnimal = animal;
        }

        /// <summary>
        /// A scanned EID takes precedence over the selected scope; an unknown scope also falls back
        /// to the EID.
        /// </summary>
        private string GetEnteredIdFromScope()
        {
            if (EidWasScanned)
            {
                return ParseEid(Eid);
            }
            switch (Scope)
            {
                case LookupScope.Tag:
                    return CowNumber;
                case LookupScope.BirthId:
                    return BirthID;
                case LookupScope.AhbId:
                    return AhbID;
                default:
                    return ParseEid(Eid);
            }
        }

        /// <summary>
        /// Uses the same space normalisation as the EID lookups, so stored entered IDs can later be
        /// matched with EndsWith. A null EID gives an empty string.
        /// </summary>
        private string ParseEid(string eid)
        {
            var search = eid?.Replace(" ","") ?? "";
            if (search.Length > 12)
            {
                search = search.Insert(search.Length - 12, " ");
            }
            return search;
        }

        /// <summary>
        /// Compares the non-deleted membership ids of the original and current audit. Original
        /// {A,B} and current {A} leaves B over, so the result is true. Current {A,B,C} hits C,
        /// which is not in the original, so it is true at once. Equal sets give false.
        /// </summary>
        public bool CanDiscardChanges()
        {
            if (HerdAudit == null)
                return false;

            var originalIds = new HashSet<Guid>();
            foreach (var animal in OriginalAnimals)
            {
                if (!animal.Deleted)
                {
                    originalIds.Add(animal.Id);
                }
            }
            foreach (var animal in HerdAudit.Animals)
            {
                if (!animal.Deleted)
                {
                    if (originalIds.Contains(animal.Id))
                    {
                        originalIds.Remove(animal.Id);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return originalIds.Count > 0;
        }

        /// <summary>
        /// A missing audit or one still in Editing always counts as needing a save.
        /// </summary>
        public virtual bool ShouldSaveHerdAudit => (HerdAudit?.Status ?? HerdAuditStatus.Editing) == HerdAuditStatus.Editing || CanDiscardChanges();

        #endregion

        #region Remove all

        public string RemoveButtonText => $"Remove all animals";

        #endregion

        #region Load all

        /// <summary>
        /// Rebuilds the displayed list from the session audit, reusing the cached key lookup when
        /// it still covers exactly the audit's animal keys.
        /// </summary>
        public void LoadAnimals()
        {
            HerdAuditLoaded?.Invoke(this, EventArgs.Empty);

            var audit = HerdAudit;
            var animalIdLookup = SessionHerdAuditAnimalIdLookup ?? new Dictionary<int, HerdAuditAnimalIdModel>();

            // Entries and memberships are paired by membership Id when the list is refreshed.
            Func<HerdAuditMembership, HerdAuditAnimalModel, bool> animalComparator = (HerdAuditMembership membership, HerdAuditAnimalModel model) => { return membership.Id == model.Id; };

            // Not-found entries have no key and are left out. For example keys 5, 3, 3 give [3,5];
            // a cache holding [3,5] is reused, while one holding only [3] is fetched again.
            var auditAnimalKeys = audit.Animals.Where(x => x.AnimalKey != null).Select(x => x.AnimalKey.Value).Distinct();
            var animalIdKeys = animalIdLookup.Keys;
            var auditSorted = auditAnimalKeys.OrderBy(x => x).ToList();
            var cacheSorted = animalIdKeys.OrderBy(x => x).ToList();
            var keysMatch = auditSorted.SequenceEqual(cacheSorted);
            if (!keysMatch)
            {
                animalIdLookup = _dataContext.Animals.GetWithIds(auditAnimalKeys).ToDictionary(x => x.AnimalKey, x => new HerdAuditAnimalIdModel(x));
            }
            _allAnimals = HerdAuditHelper.RefreshAnimals(_allAnimals, audit, animalIdLookup, animalComparator);
            // Both the audit and the lookup are written back so the next load can skip the fetch.
            _session.CurrentHerdAudit = audit;
            SessionHerdAuditAnimalIdLookup = animalIdLookup;
            HasLoadedAnimals = true;
            AnimalsChanged?.Invoke(this, null);
        }

        #endregion

        public override void UpdateEvent(Animal animal)
        {
        }

        #region RemoveAnimal

        /// <summary>
        /// Removes by soft delete: the membership is flagged and stamped, not taken off the audit.
        /// If it is no longer on the audit, the error is logged and nothing else changes.
        /// </summary>
        public void RemoveAnimal(HerdAuditAnimalModel animal)
        {
            var sessionAnimal = HerdAudit.Animals.FirstOrDefault(a => a.Id == animal.Id);
            if (sessionAnimal == null)
            {
                var ex = new Exception("Tried to remove an animal that is no longer on this audit");
                LogHelper.Error(nameof(HerdAuditAnimalsViewModel), ex);
                return;
            }
            if (animal.Id == LastEidScanAnimalAuditId)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Last scanned animal removed");
            }
            // Cleared on every removal, not only when the removed entry was the last scan.
            LastEidScanAnimalAuditId = null;

            _allAnimals.Remove(animal);
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Animal removed");
            sessionAnimal.LastModifiedByUserId = AqmUser.UserID;
            sessionAnimal.LastModifiedDate = DateTime.Now;
            sessionAnimal.Deleted = true;
            sessionAnimal.LastDeletedChangedByUserId = AqmUser.UserID;
            sessionAnimal.LastDeletedChangedDate = DateTime.Now;

            var checklistStatusChanged = HerdAudit.Status != HerdAuditStatus.Editing;
            HerdAudit.Status = HerdAuditStatus.Editing;
            var herdAuditId = HerdAudit.Id;
            var bpNumber = _session.CurrentHerd.AnimalGroupBPNumber;
            ThreadPool.QueueUserWorkItem(w =>
            {
                // Only this one membership is saved; the status is written as well only when it
                // actually changed.
                _dataContext.HerdAudits.SaveAnimals(new List<HerdAuditMembership>() { sessionAnimal });

                if (checklistStatusChanged)
                {
                    _dataContext.HerdAudits.SetStatus(herdAuditId, bpNumber, HerdAuditStatus.Editing);
                }
            });

            AnimalsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Entries without animal identifiers, such as not-found ones, fall back to the ID that was
        /// entered.
        /// </summary>
        public DialogContent RemoveAnimalDialog(HerdAuditAnimalModel model)
        {
            return new DialogContent()
            {
                Title = "Remove animal " + (model.AnimalIdentifiers ?? model.HerdAuditEnteredId),
                Message = "Are you sure you want to remove this animal from the audit?",
                PositiveButtonText = "Remove",
                NegativeButtonText = "Cancel",
                Destructive = true
            };
        }

        #endregion

        /// <summary>
        /// Shown when a matched animal is already on the list.
        /// </summary>
        public override DialogContent DuplicateAnimalDialog => new DialogContent()
        {
            Title = "Duplicate animal",
            Message = "An animal with this ID has already been added. Try a different type of ID.",
            PositiveButtonText = "OK"
        };
        public DialogContent NotFoundDuplicateAnimalDialog => new DialogContent()
        {
            Title = "Duplicate animal",
            Message = "This animal ID has already been added. Do you wish to continue?",
            NegativeButtonText = "Skip",
            PositiveButtonText = "Continue"
        };
        public DialogContent NotFoundEIdDuplicateAnimalDialog => new DialogContent()
        {
            Title = "Duplicate EID",
            Message = "This animal has already been added.",
            PositiveButtonText = "OK"
        };
    }
}
