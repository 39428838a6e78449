/*
 * Turns the current session checklist into a list of ChecklistAnimalModel rows that the user can
 * search, check off by tapping or by EID scan, then save, complete or discard. LoadAnimals fills
 * _allAnimals from the session or the database and stores the current checklist, its animal id
 * lookup and an original database snapshot back into the shared _session. Filter then hands the
 * search to QueueFilter, which publishes _filteredAnimals from a thread-pool worker.
 * ToggleSelection updates both the model and its membership, then persists the change on a worker.
 * CanDiscardChanges compares the current memberships with the snapshot, and that decides whether
 * StoreChecklist saves or restores the original status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using AutoMapper;
using ThreadPool = System.Threading.ThreadPool;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public abstract class GenericViewChecklistAnimalsViewModel : FindAnAnimalViewModel
    {
        /// <summary>
        /// Set by the background filter when the search found nothing in the checklist but some
        /// animal in the herd matches. NoAnimalsMessage uses it to choose between its last two
        /// texts.
        /// </summary>
        private bool _filterMatchesAnimalInHerd;

        //Animals from the currently loaded checklist, before filtering, including their current checked values (which have been updated on toggle selection)
        private List<ChecklistAnimalModel> _allAnimals = new List<ChecklistAnimalModel>();

        //Animals from the currently loaded checklist, including their current checked values (which have been updated on toggle selection)
        private List<ChecklistAnimalModel> _filteredAnimals = new List<ChecklistAnimalModel>();

        /// <summary>
        /// Written by the view. Filter compares it with _currentFilter, and the filter worker drops
        /// its result if this has changed since the work was queued.
        /// </summary>
        public string FilterText;

        /// <summary>
        /// Filter text last handed to QueueFilter, so that repeat Filter calls with unchanged text
        /// can be skipped unless forced.
        /// </summary>
        private string _currentFilter;

        /// <summary>
        /// Tracks the move from empty to non-empty filter text, so "Searched animal in checklist"
        /// is recorded once per new search and not on every keystroke. It starts false, so a
        /// non-empty filter is only logged after an empty one has been seen.
        /// </summary>
        private bool _filterTextWasEmpty;

        private bool _isShowCheckedSwitchOn;

        /// <summary>
        /// Together with _lastEidScanned, lets ScanToEid ignore the same EID read again within 500
        /// ms. MinValue means the first scan is never ignored.
        /// </summary>
        private DateTime _lastTimeScanned = DateTime.MinValue;

        private string _lastEidScanned;

        /// <summary>
        /// Row distance GetListScrollPosition searches on each side of the top visible row for an
        /// unchecked animal; the wider pass uses twice this value.
        /// </summary>
        public readonly int UncheckedScrollOffset = 5; //Purely for aesthetics

        /// <summary>
        /// Holds the fromSync argument of the last LoadAnimals call. While it is true,
        /// ToggleSelection ignores taps; the filter worker clears it once it has published results.
        /// </summary>
        private bool _updatingFromSync;
        private ApplicationSettings Settings => aqm;

        /// <summary>
        /// Dialog contents for the view to show. Only the text is defined here, plus the
        /// destructive flag on the discard dialog's positive action.
        /// </summary>
        public readonly DialogContent DiscardDialog = new DialogContent
        {
            Title = "Discard changes",
            Message = "Are you sure you want to discard the changes made to the checklist?",
            PositiveButtonText = "Discard",
            NegativeButtonText = "Cancel",
            Destructive = true
        };

        public readonly DialogContent SaveCompleteDialog = new DialogContent
        {
            Title = "All animals checked",
            Message = "You have checked all the animals, do you want to complete or just save the checklist?",
            PositiveButtonText = "Complete",
            NegativeButtonText = "Just save"
        };

        public readonly DialogContent SaveBeforeEditOrCreateDialog = new()
        {
            Title = "Save changes",
            Message = "You have made changes to some animals in this checklist, do you want to save these changes?",
            PositiveButtonText = "Save",
            NegativeButtonText = "Cancel"
        };

        public readonly DialogContent NotCompleteDialog = new DialogContent
        {
            Title = "Not all animals checked",
            Message =
                "Not all animals have been checked off. Are you sure you want to mark the checklist as completed?",
            PositiveButtonText = "Complete",
            NegativeButtonText = "Just save"
        };

        public readonly DialogContent EidUncheckDialog = new DialogContent
        {
            Title = "Animal is checked off",
            Message = "This animal has already been checked off. Do you want to uncheck the animal?",
            PositiveButtonText = "Uncheck",
            NegativeButtonText = "Cancel"
        };

        public DialogContent EidNotInChecklistDialog = new DialogContent
        {
            Title = "Animal not in checklist",
            Message = "This animal is not in this checklist.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// Supplied by each subclass.
        /// </summary>
        public abstract string DoneText { get; }

        /// <summary>
        /// Implemented by subclasses and not called from this class.
        /// </summary>
        public abstract void UpdateUseChecklistFromDownload();

        public GenericViewChecklistAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(
            dataContext, settings)
        {
            // Restores the last show-checked choice; the setter writes every change back to the
            // same setting.
            _isShowCheckedSwitchOn = settings.ChecklistShowChecked;
        }

        public bool HasAnimals
        {
            // When there is no current checklist, the lifted comparison with null gives false.
            get { return _session.CurrentChecklist?.Animals.Count > 0; }
        }

        public override bool CanNext
        {
            get { return true; }
        }

        public override string PlaceholderText
        {
            get { return "Search animals"; }
        }

        /// <summary>
        /// The checklist properties below dereference this without a null check, so they need a
        /// current checklist in the session. After ClearChecklistFromSession they fail until a new
        /// one is set.
        /// </summary>
        private ChecklistWithChecklistMembership _checklist
        {
            get { return _session.CurrentChecklist; }
        }

        public string ChecklistName
        {
            get { return _checklist.Name; }
        }

        public ChecklistType ChecklistType
        {
            get { return _checklist.Type; }
        }

        public string ChecklistDescription
        {
            get { return _checklist.Description; }
        }

        public bool ChecklistCompleted
        {
            get { return _checklist.Completed; }
        }

        /// <summary>
        /// Set only at the end of LoadAnimals. Until then Filter does nothing and CanDiscardChanges
        /// returns false.
        /// </summary>
        public bool HasLoadedAnimals { get; protected set; }

        /// <summary>
        /// The list the view shows: all filtered animals when the switch is on, otherwise only the
        /// unchecked ones.
        /// </summary>
        public List<ChecklistAnimalModel> SwitchedAnimals => IsShowCheckedSwitchOn ? Animals : UncheckedAnimals;

        public virtual bool IsShowCheckedSwitchOn
        {
            get { return _isShowCheckedSwitchOn; }
            set
            {
                _isShowCheckedSwitchOn = value;
                Settings.ChecklistShowChecked = value;
            }
        }

        public List<ChecklistAnimalModel> Animals
        {
            // Each read returns a new copy of _filteredAnimals, which the filter worker replaces
            // as a whole rather than edits in place.
            get { return _filteredAnimals.ToList(); }
        }

        public List<ChecklistAnimalModel> UncheckedAnimals
        {
            get { return _filteredAnimals.Where(x => !x.Checked).ToList(); }
        }

        protected ChecklistWithChecklistMembership OriginalChecklist
        {
            get { return _session.OriginalChecklist; }
            set { _session.OriginalChecklist = value; }
        }

        protected Dictionary<int, ChecklistAnimalIdViewModel> SessionChecklistAnimalIdLookup
        {
            get { return _session.CurrentChecklistAnimalIds; }
            set { _session.CurrentChecklistAnimalIds = value; }
        }

        public bool FilterActive { get; private set; }

        /// <summary>
        /// Counts are over every loaded animal, not only those the current filter shows.
        /// </summary>
        public string AnimalCountDisplay
        {
            get { return $"Animals checked: {AnimalsChecked} / {_allAnimals.Count}"; }
        }

        public int AnimalTotalDisplay
        {
            get { return _allAnimals.Count; }
        }

        public string NoAnimalsMessage
        {
            get
            {
                // Checks run in order, and the first match wins. For example, with the switch off,
                // three animals all checked and no match for the filter, the result is "All
                // animals in this checklist have been checked".
                if (SwitchedAnimals.Any())
                {
                    return string.Empty;
                }

                if (_allAnimals.Count == 0)
                {
                    return "No animals in this checklist";
                }

                if (!IsShowCheckedSwitchOn)
                {
                    if (_allAnimals.All(x => x.Checked))
                    {
                        return "All animals in this checklist have been checked";
                    }
                }

                if (!IsShowCheckedSwitchOn)
                {
                    // The filter matched animals, but all of them are checked and therefore hidden
                    // while the switch is off.
                    if (!string.IsNullOrEmpty(FilterText) && _filteredAnimals.Any())
                    {
                        return "No unchecked animals have matching Tag Numbers or Birth IDs";
                    }
                }

                // Reached when the filter matched nothing in the checklist; the flag tells whether
                // the text matches some other animal in the herd.
                if (_filterMatchesAnimalInHerd)
                {
                    return "No animals in this checklist have matching Tag Numbers or Birth IDs";
                }

                return "No animals in this herd have matching Tag Numbers or Birth IDs";
            }
        }

        public int AnimalsChecked
        {
            // Counted over _allAnimals, so hidden and filtered-out animals are included.
            get { return _allAnimals.Count(x => x.Checked); }
        }

        public event EventHandler AnimalsChanged;

        public event EventHandler ChecksChanged;

        public event EventHandler ChecklistLoaded;

        [Obsolete("To be used for unit testing")]
        public virtual bool OldCanDiscardChanges
        {
            get
            {
                // Compares each non-deleted current membership with the first original of the same
                // Id. A membership missing from the original counts as changed, because null
                // differs from its Checked value.
                return OriginalChecklist != null &&
                       _session.CurrentChecklist.Animals.Any(x => !x.Deleted && OriginalChecklist.Animals.FirstOrDefault(o => o.Id == x.Id)?.Checked != x.Checked);
            }
        }

        /// <summary>
        /// Can the user discard changes to the checklist.
        /// </summary>
        public virtual bool CanDiscardChanges()
        {
            // Without a snapshot or loaded animals there is nothing to compare, so nothing is
            // treated as discardable.
            if (OriginalChecklist == null || !HasLoadedAnimals)
            {
                return false;
            }

            // Ids of non-deleted original memberships, split by their original checked state.
            HashSet<Guid> originallyCheckedIds = new HashSet<Guid>();
            HashSet<Guid> originallyUncheckedIds = new HashSet<Guid>();

            foreach (ChecklistMembership originalMembership in OriginalChecklist.Animals)
            {
                if (!originalMembership.Deleted)
                {
                    if (originalMembership.Checked)
                    {
                        originallyCheckedIds.Add(originalMembership.Id);
                    }
                    else
                    {
                        originallyUncheckedIds.Add(originalMembership.Id);
                    }
                }
            }

            // Each current membership must find its Id in the set for its current state, and
            // matched Ids are removed. Example: originally A checked and B unchecked, now A
            // unchecked, so A is not in the unchecked set and the method returns true. A repeated
            // Id is no longer found the second time and also returns true.
            foreach (ChecklistMembership currentMembership in _session.CurrentChecklist.Animals)
            {
                if (!currentMembership.Deleted)
                {
                    if (currentMembership.Checked) //If current membership is checked, check for matching original membership that is also checked, otherwise it will return false for CanDiscard
                    {
                        if (originallyCheckedIds.Contains(currentMembership.Id))
                        {
                            originallyCheckedIds.Remove(currentMembership.Id);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (originallyUncheckedIds.Contains(currentMembership.Id))
                        {
                            originallyUncheckedIds.Remove(currentMembership.Id);
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }

            // Ids left over were in the original but are missing or deleted now, which also counts
            // as a change.
            if (originallyCheckedIds.Count > 0)
            {
                return true;
            }

            return originallyUncheckedIds.Count > 0;
        }

        /// <summary>
        /// If true, the overall Checklist status should be Ready for upload, and the status in the DB should reflect that
        /// </summary>
        public bool ResetStatusOnBack
        {
            // True when nothing has effectively changed, including before loading or without a
            // snapshot. StoreChecklist then restores the original status instead of saving.
            get { return !CanDiscardChanges(); }
        }

        /// <summary>
        /// If true, the overall Checklist status should be editing, and the status in the DB should reflect that
        /// </summary>
        public virtual bool ShouldSaveChecklist
        {
            // A checklist with no status, or a missing checklist, is treated as Editing, so this
            // is true in that case.
            get { return CanDiscardChanges() || (_checklist?.Status ?? ChecklistStatus.Editing) == ChecklistStatus.Editing; }
        }

        public bool AllFilteredAnimalsChecked
        {
            // False for an empty filtered list, even though every shown animal is then trivially
            // checked.
            get { return Animals.Any() && Animals.All(x => x.Checked); }
        }

        public bool AllAnimalsChecked
        {
            // AnyChecked looks only at the filtered list, so this is false when the current filter
            // shows no checked animal, even if every animal is checked.
            get { return AnyChecked && AnimalsChecked == _allAnimals.Count; }
        }

        /// <summary>
        /// Key of the animal found by the last ScanToEid. A second scan of the same animal in a row
        /// reports a duplicate and clears it.
        /// </summary>
        public int? LastEidScanAnimalKey { get; set; }

        public bool AnyChecked
        {
            get { return Animals.Any(x => x.Checked); }
        }

        public void LoadAnimals(bool clearHistory = true, bool fromSync = false)
        {
            // Nothing is loaded and no event is raised without a current checklist.
            if (_checklist == null)
            {
                return;
            }

            ChecklistLoaded?.Invoke(this, EventArgs.Empty);

            // A sync load blocks toggles until QueueFilter publishes the first result.
            _updatingFromSync = fromSync;

            // Works on locals, which are written back to the session together only after loading
            // succeeds.
            ChecklistWithChecklistMembership session = _checklist;

            Dictionary<int, ChecklistAnimalIdViewModel> session2 = SessionChecklistAnimalIdLookup ??
                                                                   new Dictionary<int, ChecklistAnimalIdViewModel>();

            ChecklistWithChecklistMembership session3 = OriginalChecklist;

            List<Animal> animals;

            // The session checklist already carries its memberships, so only the models and the id
            // lookup need refreshing.
            if (session.Animals.Count > 0)
            {
                // Pairs memberships with models by AnimalKey for RefreshAnimals.
                Func<ChecklistMembership, ChecklistAnimalModel, bool> isMatch =
                    delegate(ChecklistMembership membership, ChecklistAnimalModel model) { return membership.AnimalKey == model.AnimalKey; };
                IEnumerable<int> enumerable = session.Animals.Select((ChecklistMembership x) => x.AnimalKey).Distinct();
                // The id lookup is rebuilt from the database only when the sorted distinct keys
                // differ from the cached keys. Keys 3, 1, 3 against a lookup holding 1 and 3 give
                // [1,3] on both sides, so the cache is reused.
                if (!enumerable.OrderBy((int x) => x).ToList()
                    .SequenceEqual(session2.Keys.OrderBy((int x) => x).ToList()))
                {
                    session2 = _dataContext.Animals.GetWithIds(enumerable).ToDictionary((AnimalWithIds x) => x.AnimalKey, (AnimalWithIds x) => new ChecklistAnimalIdViewModel(x));
                }
                // The existing models, the checklist, the lookup and the matcher go to
                // RefreshAnimals, and its result replaces _allAnimals.
                _allAnimals = ChecklistHelper.RefreshAnimals(_allAnimals, session, session2, isMatch);
                // The database snapshot is reloaded when history is cleared or none exists, but
                // never for a sync. A sync therefore keeps the earlier baseline for
                // CanDiscardChanges.
                if ((clearHistory || session3 == null) && !fromSync)
                {
                    session3 = LoadOriginalChecklistFromDatabase(session);
                }
            }
            else
            {
                // If it is passed in as auto, it only has _checklist.ID and animalHerd, but here we need the animal memberships that are stored in the DataContext not in the MasterSession _checklist
                // So we retrieve them here
                session = _dataContext.Checklists.GetChecklistWithMemberships(session.Id, session.AnimalGroupBPNumber, true);
                // Loads the memberships and their animals with ids, then builds the lookup keyed
                // by AnimalKey.
                List<ChecklistMembership> memberships = session.Animals.ToList();
                List<AnimalWithIds> source = _dataContext.Animals.GetWithIds(memberships.Select(x => x.AnimalKey));
                session2 = source.ToDictionary((AnimalWithIds x) => x.AnimalKey, (AnimalWithIds x) => new ChecklistAnimalIdViewModel(x));
                
                // One model per animal returned, paired with the first membership with its key;
                // memberships whose animal is not returned get no model. Rows are sorted by
                // PrimaryIdentifier, falling back to SecondaryIdentifier, using IdComparer.
                _allAnimals = source.Select(x => new ChecklistAnimalModel(x, memberships.First(y => y.AnimalKey == x.AnimalKey))).OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer()).ToList();
                
                
                // Copies the checked state and audit fields from each membership onto the first
                // model with its key. If a key repeats, the later membership's values win.
                foreach (ChecklistMembership animal in memberships)
                {
                    ChecklistAnimalModel checklistAnimalModel =
                        _allAnimals.FirstOrDefault((ChecklistAnimalModel x) => x.AnimalKey == animal.AnimalKey);

                    if (checklistAnimalModel != null)
                    {
                        checklistAnimalModel.CreatedByUserId = animal.CreatedByUserId;
                        checklistAnimalModel.CreatedDate = animal.CreatedDate;
                        checklistAnimalModel.Checked = animal.Checked;
                        checklistAnimalModel.LastCheckedChangedByUserId = animal.LastCheckedChangedByUserId;
                        checklistAnimalModel.LastCheckedChangedDate = animal.LastCheckedChangedDate;
                        checklistAnimalModel.LastModifiedByUserId = animal.LastModifiedByUserId;
                        checklistAnimalModel.LastModifiedDate = animal.LastModifiedDate;
                    }
                    
                }
                
                // Same snapshot rule as in the other branch.
                if ((clearHistory || session3 == null) && !fromSync)
                {
                    session3 = LoadOriginalChecklistFromDatabase(session);
                }
            }
            
            // Stops before the withholding flags and session writes if the session checklist is
            // now null; _allAnimals has already been replaced by then.
            if (_checklist == null)
            {
                return;
            }
            
            // Fetches all animals in one query and matches them per model. A model with no
            // matching animal gets both withholding flags false.
            animals = _dataContext.Animals.GetByAnimalKeys(_allAnimals.Select(x => x.AnimalKey));
            
            
            foreach (ChecklistAnimalModel animal in _allAnimals)
            {
                animal.ShowMeatWithholding =
                    ShouldShowMeatWithHoldingIcon(animals.FirstOrDefault((Animal x) =>
                        x.AnimalKey == animal.AnimalKey));
                animal.ShowMilkWithholding =
                    ShouldShowMilkWithHoldingIcon(animals.FirstOrDefault((Animal x) =>
                        x.AnimalKey == animal.AnimalKey));
            }
            
            
            // Publishes the loaded state. HasLoadedAnimals is set before Filter, which would
            // otherwise return at once.
            _session.CurrentChecklist = session;
            SessionChecklistAnimalIdLookup = session2;
            OriginalChecklist = session3;
            HasLoadedAnimals = true;

            // Forced, so the list refreshes even when the filter text has not changed.
            Filter(true);
        }

        /// <summary>
        /// Fresh database copy of the checklist, used as the baseline that CanDiscardChanges
        /// compares against.
        /// </summary>
        public ChecklistWithChecklistMembership LoadOriginalChecklistFromDatabase(Checklist checklist)
        {
            return _dataContext.Checklists.GetChecklistWithMemberships(checklist.Id, checklist.AnimalGroupBPNumber, true);
        }

        public void ToggleSelection(ChecklistAnimalModel animalModel)
        {
            // Taps during a sync load are dropped rather than queued.
            if (!_updatingFromSync) 
            {
                // Both lookups go by AnimalKey, so the passed model may come from either
                // _allAnimals or _filteredAnimals.
                ChecklistAnimalModel checklistAnimalModel = _allAnimals.FirstOrDefault(x => x.AnimalKey == animalModel.AnimalKey);
                ChecklistMembership checklistMembership =
                    _session.CurrentChecklist.Animals.FirstOrDefault(x => x.AnimalKey == animalModel.AnimalKey);
                // An animal missing from the loaded models or from the current memberships leaves
                // everything unchanged.
                if (checklistAnimalModel == null || checklistMembership == null)
                {
                    return;
                }

                // The new state is the inverse of the passed model's Checked value. It is written,
                // with user and time stamps, to both the model and the membership, so
                // CanDiscardChanges sees it.
                checklistMembership.Checked = checklistAnimalModel.Checked = !animalModel.Checked;
                checklistMembership.LastCheckedChangedByUserId = checklistAnimalModel.LastCheckedChangedByUserId = Settings.UserID;
                checklistMembership.LastCheckedChangedDate = checklistAnimalModel.LastCheckedChangedDate = DateTime.Now;
                checklistMembership.LastModifiedByUserId = checklistAnimalModel.LastModifiedByUserId = Settings.UserID;
                checklistMembership.LastModifiedDate = checklistAnimalModel.LastModifiedDate = DateTime.Now;

                // Records whether the status was anything other than Editing before forcing it, so
                // the database status is written only on that transition.
                bool checklistStatusChanged = _session.CurrentChecklist.Status != ChecklistStatus.Editing;

                //Can't know if downloading or something that happens when editing
                _session.CurrentChecklist.Status = ChecklistStatus.Editing;

                //Popping the save on a thread helps prevent stutter on tablet devices, but with this many individual animals being saved, it will use a lot of memory
                //At some point, it may be easier to just save the entire checklist on exiting the checklist
                var checklistId = _checklist.Id;
                // The checklist id and herd number are captured now. The worker reads
                // animalModel.Id and Checked when it runs.
                var animalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber;
                ThreadPool.QueueUserWorkItem(w =>
                {
                    _dataContext.Checklists
                        .SaveCheckedStatusForAnimal(checklistId, animalModel.Id, animalGroupBPNumber,
                            Settings.UserID, animalModel.Checked);

                    if (checklistStatusChanged)
                    {
                        _dataContext.Checklists.SetStatus(checklistId, animalGroupBPNumber,
                            ChecklistStatus.Editing);
                    }
                });

                // Raised straight after queuing, without waiting for the save to finish.
                ChecksChanged?.Invoke(this, null);
            }
        }

        public ChecklistAnimalModel SearchScannedEid(string eid)
        {
            // Uses the same four identifiers as the filter and returns the first match, or null.
            return DomainHelper.Search(_allAnimals, (ChecklistAnimalModel x) => x.PrimaryIdentifier,
                (ChecklistAnimalModel x) => x.BirthId, (ChecklistAnimalModel x) => x.AhbId, (ChecklistAnimalModel x) => x.EId, eid).FirstOrDefault();
        }

        public void ToggleEidSelection(ChecklistAnimalModel animal)
        {
            // Goes through ToggleSelection, so it is ignored while a sync load is pending.
            ToggleSelection(animal);
        }

        /// <summary>
        /// Overrides the base to do nothing.
        /// </summary>
        public override void UpdateEvent(Animal animal)
        {
        }

        private bool ShouldShowMeatWithHoldingIcon(Animal animal)
        {
            // No animal record means no icon.
            if (animal == null)
            {
                return false;
            }

            
            // Takes the latest return date among approved records. Nullable dates sort below any
            // value in descending order, so a null wins only if every date is null. A date of
            // today or later shows the icon; yesterday does not.
            DateTime? dateTime = animal.HealthRecords
                .Where(x => !x.IsPendingApproval).OrderByDescending((HealthRecord i) => i.MeatWithholdingReturnDate)
                .FirstOrDefault()?.MeatWithholdingReturnDate;
            if (dateTime.HasValue)
            {
                return dateTime.Value.Date >= DateTime.Now.Date;
            }

            return false;
        }

        private bool ShouldShowMilkWithHoldingIcon(Animal animal)
        {
            if (animal == null)
            {
                return false;
            }

            // Only animals with at least one calving can show the milk icon.
            if (!animal.Calvings.Any())
            {
                return false;
            }

            // Same latest-date rule as the meat icon, using ReturnToVatDate.
            DateTime? dateTime = animal.HealthRecords
                .Where(x => !x.IsPendingApproval).OrderByDescending((HealthRecord i) => i.ReturnToVatDate)
                .FirstOrDefault()?.ReturnToVatDate;
            if (dateTime.HasValue)
            {
                return dateTime.Value.Date >= DateTime.Now.Date;
            }

            return false;
        }

        protected override FindCowResult GetFindAnimalResultInternal()
        {
            // An animal already in the checklist reports AlreadyAdded. With no Animal, the
            // nullable comparison is false for every row, so the base result is used.
            if (_allAnimals.Any((ChecklistAnimalModel x) => x.AnimalKey == Animal?.AnimalKey))
            {
                return FindCowResult.AlreadyAdded;
            }

            return base.GetFindAnimalResultInternal();
        }

        public void SaveChecklist()
        {
            // Integer percentage, e.g. 2 of 3 checked gives 66.
            int checkedPercentage = GetCheckedPercentage();
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                "Checklist saved, percent checked:", checkedPercentage.ToString());
            // Passes every animal's checked state, keyed by membership Id, with complete set to
            // false.
            StoreChecklist(_allAnimals.ToDictionary((ChecklistAnimalModel x) => x.Id, (ChecklistAnimalModel x) => x.Checked), false);
        }

        public void MarkCompleted(bool completed, bool fromSync = false)
        {
            // Logs every call. Only a non-sync call writes to the database and clears the session,
            // so a sync keeps the checklist loaded.
            int checkedPercentage = GetCheckedPercentage();
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                "Checklist " + (completed ? "completed" : "uncompleted") + ", percent checked:",
                checkedPercentage.ToString());
            //Users coming in and out of the activity don't trigger a save event, so we need to save the complete state here
            if (!fromSync)
            {
                _dataContext.Checklists.SetChecklistCompleted(_checklist.Id, completed,
                    _session.CurrentHerd.AnimalGroupBPNumber, Settings.UserID);
                ClearChecklistFromSession();
            }
        }

        private void StoreChecklist(Dictionary<Guid, bool> animals, bool complete)
        {
            // No effective change means the original status is restored; otherwise all states are
            // saved as ReadyForUpload. Either way the session is cleared afterwards, so the
            // checklist properties cannot be used until the next load.
            if (ResetStatusOnBack)
            {
                //User undid all the actions via the UI. Upload photos won't hurt, but bring back to only ready for upload instead of Editing, restoring the original status
                ResetOriginalStatus();
            }
            else
            {
                _dataContext.Checklists.SaveUsedChecklist(_checklist.Id, animals, _session.CurrentHerd.AnimalGroupBPNumber,
                    Settings.UserID, complete, ChecklistStatus.ReadyForUpload);
            }

            ClearChecklistFromSession();
        }

        public void ResetOriginalStatus()
        {
            // Only a checklist in Editing status is handed back to DiscardUsedChecklist with the
            // original snapshot.
            if (_session.CurrentChecklist.Status == ChecklistStatus.Editing)
            {
                _dataContext.Checklists.DiscardUsedChecklist(this.OriginalChecklist);
            }
        }

        private int GetCheckedPercentage()
        {
            // The empty-list guard avoids dividing by zero.
            if (_allAnimals.Count == 0)
            {
                return 0;
            }

            return AnimalsChecked * 100 / _allAnimals.Count;
        }

        public void Filter(bool force = false, bool isFullEid = false)
        {
            // Does nothing before LoadAnimals has finished.
            if (!HasLoadedAnimals)
            {
                return;
            }

            // Unless forced, unchanged text does not start another search.
            if (!force && _currentFilter == FilterText)
            {
                return;
            }

            if (string.IsNullOrEmpty(FilterText))
            {
                _filterTextWasEmpty = true;
            }
            else if (_filterTextWasEmpty)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Searched animal in checklist");
                _filterTextWasEmpty = false;
            }

            // Stored before queuing, so the next unchanged call is skipped even while this search
            // is still running.
            _currentFilter = FilterText;
            QueueFilter(isFullEid);
        }

        private void QueueFilter(bool isFullEid = false)
        {
            // Captures the text so the worker can tell whether its result is still wanted.
            string filter = _currentFilter;
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool flag = false;

                List<ChecklistAnimalModel> filteredAnimals = DomainHelper.Search(_allAnimals,
                    (ChecklistAnimalModel x) => x.PrimaryIdentifier, (ChecklistAnimalModel x) => x.BirthId,
                    (ChecklistAnimalModel x) => x.AhbId, (ChecklistAnimalModel x) => x.EId, filter).ToList();

                // The herd database is only queried when a non-empty filter matched nothing in the
                // checklist.
                if (!filteredAnimals.Any())
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        if (_dataContext.Animals.AnyAnimalsInHerdMatchSearch(filter,
                                _session.CurrentHerd.AnimalGroupBPNumber))
                        {
                            flag = true;
                        }
                    }
                }

                // Stale results are dropped. If "12" was queued and the user has since typed
                // "123", this run returns and the later run publishes instead.
                if (filter != FilterText)
                {
                    return;
                }

                // AnimalsChanged handlers run on this thread-pool thread.
                _filterMatchesAnimalInHerd = flag;
                _filteredAnimals = filteredAnimals;
                AnimalsChanged?.Invoke(this, null);
                _updatingFromSync = false;
            });
        }

        public void ClearChecklistFromSession()
        {
            // Clears all three session entries together; a new LoadAnimals needs a current
            // checklist set first.
            _session.CurrentChecklist = null;
            _session.OriginalChecklist = null;
            _session.CurrentChecklistAnimalIds = null;
        }

        public void DiscardChanges()
        {
            // Counts for logging only. checksAdded covers animals originally unchecked and now
            // checked; checksRemoved covers animals originally checked and now unchecked or no
            // longer loaded, since a missing model counts as unchecked.
            int checksAdded = 0;
            int checksRemoved = 0;

            if (OriginalChecklist != null)
            {
                checksAdded = OriginalChecklist.Animals.Where(x => !x.Checked)
                    .Select(x => _allAnimals.FirstOrDefault(a => a.AnimalKey == x.AnimalKey)?.Checked ?? false)
                    .Count(x => x);
                checksRemoved = OriginalChecklist.Animals.Where(x => x.Checked)
                    .Select(x => _allAnimals.FirstOrDefault(a => a.AnimalKey == x.AnimalKey)?.Checked ?? false)
                    .Count(x => !x);

                // The database discard and its log entry happen only while the status is Editing.
                if (_session.CurrentChecklist.Status == ChecklistStatus.Editing)
                {
                    _dataContext.Checklists.DiscardUsedChecklist(OriginalChecklist);
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                        "Checklist discarded, checks changed:", (checksAdded + checksRemoved).ToString());
                }
            }
        }

        public override void SetDefaults(bool resetBirthIdParticipant = true, bool keepCurrentIdentifier = false,
            string defaultYear = "")
        {
            base.SetDefaults(resetBirthIdParticipant, keepCurrentIdentifier, defaultYear);
            // Re-runs the filter only if FilterText differs from the last applied text.
            Filter(false);
        }

        public ScanResult ScanToEid(string eid)
        {
            ScanResult item;
            DateTime now = DateTime.Now;
            // The same EID within 500 ms is ignored, and the timestamp is refreshed, so a steady
            // stream keeps being ignored. Reads at 0, 300 and 700 ms: the second is ignored, and
            // so is the third, because 700 is under 300 + 500.
            if (_lastEidScanned == eid && _lastTimeScanned.AddMilliseconds(500.0) > now)
            {
                _lastTimeScanned = now;
                return ScanResult.Ignore;
            }

            // Same search as the filter; only the first match is used.
            ChecklistAnimalModel checklistAnimalModel = DomainHelper.Search(_allAnimals,
                (ChecklistAnimalModel x) => x.PrimaryIdentifier, (ChecklistAnimalModel x) => x.BirthId,
                (ChecklistAnimalModel x) => x.AhbId, (ChecklistAnimalModel x) => x.EId, eid).FirstOrDefault();
            if (checklistAnimalModel != null)
            {
                // A second scan of the same animal in a row reports a duplicate and clears the
                // key, so a third scan counts as new again. The result reflects the current state;
                // nothing is toggled here.
                if (LastEidScanAnimalKey == checklistAnimalModel.AnimalKey)
                {
                    item = (checklistAnimalModel.Checked ? ScanResult.DuplicateChecked : ScanResult.DuplicateUnchecked);
                    LastEidScanAnimalKey = null;
                }
                else
                {
                    item = (checklistAnimalModel.Checked ? ScanResult.Checked : ScanResult.Unchecked);
                    LastEidScanAnimalKey = checklistAnimalModel.AnimalKey;
                }
            }
            else if (_dataContext.Animals.AnyAnimalsInHerdMatchEid(eid, _session.CurrentHerd.AnimalGroupBPNumber))
            {
                item = ScanResult.NotInChecklist;
            }
            else
            {
                item = ScanResult.NotInHerd;
            }

            // Every result except Ignore updates the debounce state.
            _lastTimeScanned = now;
            _lastEidScanned = eid;
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "EID scanner used", item.DescriptionMiddleOfSentenceCase());
            return item;
        }

        public void LogScannedAnimalRetoggled()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Last automatic EID action undone");
        }

        public ChecklistAnimalModel GetListScrollPosition(int topViewRowNumber)
        {
            // The row number must be a valid index into the switched list.
            List<ChecklistAnimalModel> switchedAnimals = SwitchedAnimals;
            // With checked rows shown, looks for an unchecked row near the top one: up to 5 rows
            // up, then 5 down, then 10 up, then 10 down, and gives null if the last pass still
            // lands on a checked row.
            if (IsShowCheckedSwitchOn && switchedAnimals.Count > 0)
            {
                ChecklistAnimalModel closestUnchecked =
                    GetClosestUnchecked(switchedAnimals, topViewRowNumber, -UncheckedScrollOffset);
                if (closestUnchecked is null || closestUnchecked.Checked)
                {
                    closestUnchecked =
                        GetClosestUnchecked(switchedAnimals, topViewRowNumber, UncheckedScrollOffset);
                } 
                if (closestUnchecked is null || closestUnchecked.Checked)
                {
                    closestUnchecked =
                        GetClosestUnchecked(switchedAnimals, topViewRowNumber, -2 * UncheckedScrollOffset);
                }

                if (closestUnchecked is null || closestUnchecked.Checked)
                {
                    closestUnchecked =
                        GetClosestUnchecked(switchedAnimals, topViewRowNumber, 2 * UncheckedScrollOffset);
                }
                
                if (closestUnchecked.Checked)
                {
                    return null;
                }
                
                return closestUnchecked;
            }

            // With the switch off, the list holds only unchecked rows, so the top row is returned
            // directly.
            if (switchedAnimals.Count == 0)
            {
                return null;
            }
            
            return switchedAnimals[topViewRowNumber];
        }

        private ChecklistAnimalModel GetClosestUnchecked(List<ChecklistAnimalModel> animals,
            int topViewAdapterPosition, int maxOffset)
        {
            // Steps one row at a time in the direction of maxOffset's sign until it reaches an
            // unchecked row, steps |maxOffset| rows, or reaches the first or last index. Example:
            // top 3, maxOffset -5, rows 3 to 1 checked, so it moves to rows 2, 1 and 0 and returns
            // row 0. The returned row can still be checked, and callers test it.
            ChecklistAnimalModel checklistAnimalModel = animals[topViewAdapterPosition];
            for (int num = 0;
                 checklistAnimalModel.Checked && num != maxOffset && topViewAdapterPosition + num > 0 &&
                 topViewAdapterPosition + num < animals.Count - 1;
                 checklistAnimalModel = animals[topViewAdapterPosition + num])
            {
                if (maxOffset > 0)
                {
                    num++;
                }
                else
                {
                    num--;
                }
            }

            return checklistAnimalModel;
        }

        public DialogContent EidAnimalNotFoundDialog(string eid)
        {
            // Built on each call so the title can include the scanned EID.
            return new DialogContent
            {
                Title = "EID " + eid + " not found",
                Message = "That EID does not exist in the current herd.",
                PositiveButtonText = "OK"
            };
        }
    }
}
