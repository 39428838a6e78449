/*
 * Backs a screen that shows the animals of the group whose id is held in the session, and lets the
 * user search, add and remove them. LoadAnimals must run first: it reads the group and its animal
 * keys, sorts them into the full list, and keeps the starting keys in the session as the baseline
 * for change checks. Add and DeleteSelected write each change to the data context at once and then
 * update the in-memory list under a shared lock. Filter builds the visible subset on a thread-pool
 * thread and raises AnimalsChanged when that subset is current. FinishGroup or
 * ClearGroupFromSession sets the group's final status and clears the group from the session.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class ManageGroupAnimalsViewModel : FindAnAnimalViewModel
{
    private Group? _group;
    /// <summary>
    /// Full membership in display order; Add inserts at the front and DeleteSelected removes, both
    /// under _animalsLock.
    /// </summary>
    private List<GroupAnimalModel> _allAnimals = new List<GroupAnimalModel>();
    /// <summary>
    /// Visible subset from the last finished filter run. With an empty search it is the same list
    /// instance as _allAnimals, not a copy.
    /// </summary>
    private List<GroupAnimalModel> _filteredAnimals = new List<GroupAnimalModel>();
    /// <summary>
    /// Guards _allAnimals between Add/DeleteSelected and the filter work item that reads it on a
    /// thread-pool thread.
    /// </summary>
    private readonly object _animalsLock = new object();

    /// <summary>
    /// Scope and filter text of the last queued filter run, used to skip repeat runs and to drop
    /// stale results.
    /// </summary>
    private LookupScope? _filteredScope;
    private string? _filteredId;
    /// <summary>
    /// Status read in Edit mode before BeginEditing, restored when the edit finishes with no
    /// membership change.
    /// </summary>
    private GroupStatus _originalStatus;

    public readonly DialogContent DiscardDialog = new DialogContent
    {
        Title = "Discard group",
        Message = "Are you sure you want to discard the changes made to the group?",
        PositiveButtonText = "Discard",
        NegativeButtonText = "Cancel",
        Destructive = true
    };

    #region Constructors & Overrides 

    public ManageGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
    {
    }

    public override string PlaceholderText => "Search animals";

    protected override bool ShouldAutofillBirthIdPrefix => false;

    #endregion

    #region View Model Properties / Methods

    public Guid GroupId
    {
        get => _session.CurrentGroupId ?? Guid.Empty;
    }

    public string? GroupName => _group!.Name;

    public SetType GroupType => _group!.Type;

    public GroupAnimalScreenMode Mode => _session.CurrentGroupMode;

    public bool IsEditing => Mode != GroupAnimalScreenMode.ViewOnly;

    public bool HasLoadedAnimals { get; private set; } = false;

    /// <summary>
    /// Backed by the session. When the session value is null the getter returns a new empty list
    /// each time, so changes made to that list are not kept.
    /// </summary>
    private List<int> _originalAnimalKeys
    {
        get => _session.CurrentGroupOriginalAnimals ?? [];
        set => _session.CurrentGroupOriginalAnimals = value;
    }

    /// <summary>
    /// Fetches the group; in Edit mode it records the status before BeginEditing is called so it
    /// can be restored later.
    /// </summary>
    public void LoadAnimals(bool clearHistory = true)
    {
        _group = _dataContext.Groups.Get(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!);

        if (Mode == GroupAnimalScreenMode.Edit)
        {
            _originalStatus = _group.Status;
            _dataContext.Groups.BeginEditing(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!);
        }

        GroupLoaded?.Invoke(this, EventArgs.Empty);

        // With clearHistory false and animals already loaded, the in-memory list, unsaved
        // additions included, is kept and only filtered again.
        if (clearHistory || !_allAnimals.Any())
        {
            var allAnimalKeys = _dataContext.Groups.GetAnimals(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!);

            _allAnimals = _dataContext.Animals.GetWithIds(allAnimalKeys).Select(x => new GroupAnimalModel(x))
                    .OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer())
                    .ToList();

            // This key set becomes the baseline for HaveUnsavedChanges, FinishGroup's counts and
            // DiscardChanges.
            _originalAnimalKeys = _allAnimals.Select(x => x.AnimalKey).ToList();
        }

        HasLoadedAnimals = true;

        // Forced, because the list may have changed while the search inputs stayed the same.
        Filter(true);
    }

    public List<GroupAnimalModel> Animals => _filteredAnimals;
    public bool FilterActive { get; private set; }

    public override string Title => Mode switch
    {
        GroupAnimalScreenMode.Create => "Animals",
        GroupAnimalScreenMode.Edit => "Edit group",
        _ => "View group"
    };

    public event EventHandler? AnimalsChanged;
    public event EventHandler? GroupLoaded;

    public bool HaveUnsavedChanges
    {
        get
        {
            if (Mode == GroupAnimalScreenMode.Edit)
            {
                // Set comparison, so order and duplicates don't count. For example, original [3,5]
                // and current [5,3] mean no changes. Outside Edit mode the result is always false.
                return !new HashSet<int>(_originalAnimalKeys).SetEquals(_allAnimals.Select(x => x.AnimalKey));
            }

            return false;
        }
    }

    public string BackText => HaveUnsavedChanges ? "Discard" : "Back";
    public string DoneText => "Finish";
    public override bool CanNext => true;
    public string AnimalCountDisplay => $"Animal count: {_allAnimals.Count}";

    public string NoAnimalsMessage => _allAnimals.Any() ? "No animals match the search" : "No animals in this group";

    public int AnimalsSelected => Animals.Count(x => x.Selected);

    public bool AllFilteredAnimalsSelected => Animals.Any() && Animals.All(x => x.Selected);

    /// <summary>
    /// The "all" arm is tested before the 1 arm, so a group of one with its animal selected reads
    /// "Remove all animals". The count is of filtered animals and is compared to the full group;
    /// for example, 3 selected out of 3 animals gives "Remove all animals".
    /// </summary>
    public string RemoveButtonText => AnimalsSelected switch
    {
        0 => "Remove animals",
        _ when AnimalsSelected == _allAnimals.Count => "Remove all animals",
        1 => "Remove 1 animal",
        _ => $"Remove {AnimalsSelected} animals"
    };

    public string SelectAllText => FilterActive ? "Select filtered" : "Select all";

    public void UpdateGroupFromDownload()
    {
        try
        {
            var originalKeys = _dataContext.Groups.GetAnimals(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!);

            // Returns without change before the first load, or when the stored keys, sorted, match
            // the current keys, sorted. For example, [5,3] and [3,5] match, so there is no
            // refresh.
            if (!HasLoadedAnimals ||
                originalKeys.OrderBy(x => x).SequenceEqual(_allAnimals.Select(x => x.AnimalKey).OrderBy(x => x)))
            {
                return;
            }

            var selectedAnimals = _allAnimals.Where(x => x.Selected).Select(x => x.AnimalKey).ToList();

            // Keys added during this edit that were not in the baseline. Evaluation is deferred,
            // but the source list is bound here, before _allAnimals is replaced.
            var addedFromEdit = _allAnimals.Select(x => x.AnimalKey).Except(_originalAnimalKeys);

            _group = _dataContext.Groups.Get(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!);

            GroupLoaded?.Invoke(this, EventArgs.Empty);

            var animalsWithIds = _dataContext.Animals.GetWithIds(originalKeys);

            // Rebuilds the list from the stored keys. Animals added in this edit stay at the
            // front, in their current order, and only if they are still in the stored group; the
            // rest follow, sorted by identifier.
            _allAnimals = addedFromEdit.Select(a => animalsWithIds.FirstOrDefault(x => x.AnimalKey == a))
                    .Where(x => x != null).Select(x => new GroupAnimalModel(x!))
                    .Concat(animalsWithIds.Where(x => !addedFromEdit.Contains(x.AnimalKey)).Select(x => new GroupAnimalModel(x))
                        .OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer())).ToList();

            // Carries the selection over by key, because every model in the list has been
            // recreated.
            foreach (var selectedAnimal in _allAnimals.Where(x => selectedAnimals.Contains(x.AnimalKey)))
            {
                selectedAnimal.Selected = true;
            }
        }
        catch (Exception e)
        {
            LogHelper.Error(nameof(ManageGroupAnimalsViewModel), $"Unexpected error updating group {GroupId} from download", e);
            throw;
        }

        Filter(true);
    }

    protected override FindCowResult GetFindAnimalResultInternal()
    {
        // When Animal is null, its key is null and matches no int key, so the check falls through
        // to the base lookup.
        if (_allAnimals.Any(x => x.AnimalKey == Animal?.AnimalKey))
        {
            // Animal is already in the current full list.
            return FindCowResult.AlreadyAdded;
        }

        return base.GetFindAnimalResultInternal();
    }

    /// <summary>
    /// Changes only the filtered animals, so hidden animals keep their selection.
    /// </summary>
    public void SetAllFilteredAnimalsSelected(bool newValue)
    {
        foreach (var element in Animals)
        {
            element.Selected = newValue;
        }

        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, newValue ? "Select all" : "Deselect all", FilterActive ? "Filtered" : "Not filtered", Animals.Count);
    }

    public int? LastEidScanAnimalKey { get; private set; }

    public void Add(Animal? animal)
    {
        if (animal == null) return;

        try
        {
            _dataContext.Groups.AddAnimal(_session.CurrentHerd.AnimalGroupBPNumber!, animal.AnimalKey, GroupId);

            var model = new GroupAnimalModel(animal);

            // Remembers the animal only when it came from an EID scan, so DeleteSelected can tell
            // when that animal is removed on its own. The scan flag is then cleared for the next
            // lookup.
            LastEidScanAnimalKey = EidWasScanned ? animal.AnimalKey : null;
            if (EidWasScanned)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Animal added via EID scan");
            }

            EidWasScanned = false;

            lock (_animalsLock)
            {
                // Inserted at the front so the newest animal shows first. This does not refilter;
                // with an empty search the visible list is this same list.
                _allAnimals.Insert(0, model);
            }
            AnimalsChanged?.Invoke(this, null);
        }
        catch (Exception e)
        {
            LogHelper.Error(nameof(ManageGroupAnimalsViewModel), $"Unexpected error adding animal {animal.AnimalKey} to group {GroupId}", e);
            throw;
        }
    }

    public void DeleteSelected()
    {
        var count = -1;
        try
        {                
            var selected = Animals.Where(x => x.Selected).ToList();

            count = selected.Count;

            if (selected.Count == 1 && selected.First().AnimalKey == LastEidScanAnimalKey)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Last scanned animal removed");
            }

            LastEidScanAnimalKey = null;

            // Measured against the filtered list, so "All animal(s)" means all visible animals,
            // not the whole group.
            var allSelected = selected.Count == Animals.Count;

            // Deletes from storage before changing the in-memory list; if this throws, the list is
            // left unchanged.
            _dataContext.Groups.DeleteAnimals(_session.CurrentHerd.AnimalGroupBPNumber!, selected.Select(x => x.AnimalKey).ToList(),
                GroupId);

            lock (_animalsLock)
            {
                foreach (var model in selected)
                {
                    _allAnimals.Remove(model);
                }
            }

            // Clears the search inputs; the override then calls Filter to rebuild the visible
            // list.
            SetDefaults(true, false, "");

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Animals removed", allSelected ? "All animal(s)" : $"{selected.Count} animal(s)", selected.Count);
        }
        catch (Exception e)
        {
            LogHelper.Error(nameof(ManageGroupAnimalsViewModel), $"Unexpected error deleting {count} selected animals from group {GroupId}", e);
            throw;
        }
    }

    public void FinishGroup()
    {
        switch (Mode)
        {
            case GroupAnimalScreenMode.Create:
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Group created", $"{_allAnimals.Count} animal(s)");

                // int.Parse throws FormatException if aqm.UserID is not numeric, and the status is
                // then not set.
                _dataContext.Groups.SetCreatedBy(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!, int.Parse(aqm.UserID!));
                _dataContext.Groups.SetStatus(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!, GroupStatus.ReadyForUpload);
                break;

            case GroupAnimalScreenMode.Edit:
                // Set differences against the baseline. For example, baseline {1,2,3} and current
                // {2,3,4,5} give 2 added and 1 removed, which is logged as "3 animal(s)
                // add/remove".
                var numAdded = _allAnimals.Select(x => x.AnimalKey).Except(_originalAnimalKeys).Count();
                var numRemoved = _originalAnimalKeys.Except(_allAnimals.Select(x => x.AnimalKey)).Count();
                var numChanged = numAdded + numRemoved;

                var changeType = (numAdded > 0 && numRemoved == 0) ? "added" :
                    (numAdded == 0 && numRemoved > 0) ? "removed" :
                    "add/remove";

                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Group edited", $"{numChanged} animal(s) {changeType}");

                if (HaveUnsavedChanges)
                {
                    _dataContext.Groups.SetModifiedBy(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!, int.Parse(aqm.UserID!));
                }

                // A changed membership is marked for upload; otherwise the status captured in
                // LoadAnimals is put back.
                _dataContext.Groups.SetStatus(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!, HaveUnsavedChanges ? GroupStatus.ReadyForUpload :
                    _originalStatus);
                break;
        }

        // Clearing these makes GroupId return Guid.Empty and the baseline read back as empty.
        _session.CurrentGroupId = null;
        _session.CurrentGroupOriginalAnimals = null;
    }

    public void Filter(bool force = false)
    {
        if (!HasLoadedAnimals)
        {
            return;
        }

        // The filter text combines the identifier parts so one string can be compared. For
        // example, empty Birth ID parts give "--", while FilterActive stays false.
        var filter = "";

        try
        {
            // Each branch only picks the filter and records it; the actual filtering runs later on
            // the work item.
            var performSort = () => { };

            switch (Scope)
            {
                case LookupScope.Tag:
                    filter = CowNumber;
                    performSort = () =>
                        FilterSortByTag(_allAnimals, CowNumber!);
                    FilterActive = !string.IsNullOrEmpty(CowNumber);
                    break;
                case LookupScope.BirthId:
                    BirthIDParticipantCode = BirthIDParticipantCode?.Trim();

                    filter = $"{BirthIDParticipantCode}-{BirthIDYear}-{BirthIDSequenceNumber}";
                    performSort = () =>
                        FilterSortByBirthId(_allAnimals, BirthIDParticipantCode!, BirthIDYear!, BirthIDSequenceNumber!);
                    FilterActive = !string.IsNullOrEmpty(BirthIDParticipantCode + BirthIDYear + BirthIDSequenceNumber);
                    break;
                case LookupScope.Eid:
                    filter = Eid;
                    performSort = () =>
                        FilterSortByEid(_allAnimals, Eid!);
                    FilterActive = !string.IsNullOrEmpty(Eid);
                    break;
                case LookupScope.AhbId:
                    filter = $"{AhbIDHerdCode}-{AhbIDYear}-{AhbIDSequenceNumber}";
                    performSort = () =>
                        FilterSortByAhbId(_allAnimals, AhbIDHerdCode!, AhbIDYear!, AhbIDSequenceNumber!);
                    FilterActive = !string.IsNullOrEmpty(AhbIDHerdCode + AhbIDYear + AhbIDSequenceNumber);
                    break;
            }

            // An unforced call with the same scope and filter text as the last run does nothing,
            // which saves repeat runs as the inputs change.
            if (!force && _filteredScope == Scope && _filteredId == filter)
            {
                return;
            }

            _filteredScope = Scope;
            _filteredId = filter;

            // Runs on a thread-pool thread, so AnimalsChanged is raised off the calling thread. If
            // the scope or text changed while the item waited, the event is skipped because a
            // newer run has been queued.
            ThreadPool.QueueUserWorkItem(w =>
            {
                lock (_animalsLock)
                {
                    performSort();
                }

                if (_filteredScope != Scope || _filteredId != filter)
                {
                    return;
                }

                AnimalsChanged?.Invoke(this, null);
            });
        }
        catch (Exception e)
        {
            LogHelper.Error(nameof(ManageGroupAnimalsViewModel), $"Unexpected error filtering group {GroupId} with filter {filter}", e);
            throw;
        }
    }

    public void DiscardChanges()
    {
        // Writes the baseline keys back to storage.
        _dataContext.Groups.SetAnimals(_session.CurrentHerd.AnimalGroupBPNumber!, GroupId, _originalAnimalKeys);

        // Rebuilds the in-memory models from keys alone, so their identifier values are not set.
        _allAnimals = _originalAnimalKeys.Select(x => new GroupAnimalModel(new AnimalWithIds { AnimalKey = x }))
                .ToList();
    }

    public void ClearGroupFromSession()
    {
        // IsEditing is true in both Create and Edit modes. In Create mode HaveUnsavedChanges is
        // always false, so the status becomes _originalStatus.
        if (IsEditing)
        {
            _dataContext.Groups.SetStatus(GroupId, _session.CurrentHerd.AnimalGroupBPNumber!, HaveUnsavedChanges ?
                GroupStatus.ReadyForUpload : _originalStatus);
        }

        _session.CurrentGroupId = null;
        _session.CurrentGroupOriginalAnimals = null;
    }

    private void FilterSortByTag(List<GroupAnimalModel> list, string tag)
    {
        if (string.IsNullOrWhiteSpace(tag))
        {
            _filteredAnimals = list;
        }
        else
        {
            // Tag matches keep the helper's order; the other three filters sort by relevance,
            // highest first.
            _filteredAnimals = DomainHelper.FilterByTag(list, x => x.PrimaryIdentifier, tag).Select(x => x.Item).ToList();
        }
    }

    private void FilterSortByBirthId(List<GroupAnimalModel> list, string prefix, string year, string sequence)
    {
        if (string.IsNullOrWhiteSpace(prefix) && string.IsNullOrWhiteSpace(year) && string.IsNullOrWhiteSpace(sequence))
        {
            _filteredAnimals = list;
        }
        else
        {
            _filteredAnimals = DomainHelper.FilterByBirthId(list, x => x.BirthId, prefix, year, sequence).OrderByDescending(x => x.Relevance)
                    .Select(x => x.Item).ToList();
        }
    }

    private void FilterSortByEid(List<GroupAnimalModel> list, string eid)
    {
        if (string.IsNullOrWhiteSpace(eid))
        {
            _filteredAnimals = list;
        }
        else
        {
            _filteredAnimals = DomainHelper.FilterByEid(list, x => x.EId, eid).OrderByDescending(x => x.Relevance).Select(x => x.Item).ToList();
        }
    }

    private void FilterSortByAhbId(List<GroupAnimalModel> list, string prefix, string year, string sequence)
    {
        if (string.IsNullOrWhiteSpace(prefix) && string.IsNullOrWhiteSpace(year) && string.IsNullOrWhiteSpace(sequence))
        {
            _filteredAnimals = list;
        }
        else
        {
            _filteredAnimals = DomainHelper.FilterByAhbId(list, x => x.AhbId, prefix, year, sequence).OrderByDescending(x => x.Relevance)
                    .Select(x => x.Item).ToList();
        }
    }

    #endregion

    #region Inherited View Model Properties/Methods

    /// <summary>
    /// Every reset of the search inputs also refilters, but without force, so it does nothing if
    /// the scope and text are unchanged.
    /// </summary>
    public override void SetDefaults(bool resetBirthIdParticipant = true, bool keepCurrentIdentifier = false, string defaultYear = "")
    {
        base.SetDefaults(resetBirthIdParticipant, keepCurrentIdentifier, defaultYear);
        Filter();
    }


    #endregion

    #region Dialogs

    /// <summary>
    /// Builds the text from the current selection. For example, 2 selected gives "Are you sure you
    /// want to remove 2 animals from the group?"
    /// </summary>
    public DialogContent MakeRemoveAnimalsDialog() => new DialogContent
    {
        Title = RemoveButtonText,
        Message = "Are you sure you want to " + RemoveButtonText.ToLower() + " from the group?",
        PositiveButtonText = "Yes",
        NegativeButtonText = "No"
    };

    public DialogContent CheckAddAnimalsDialog
    {
        get
        {
            // The title uses the identifier that matches the search scope. For an EID that was
            // scanned it falls back to the primary or secondary identifier.
            var id = Animal!.PrimaryIdentifier ?? Animal.SecondaryIdentifier;

            if (Scope == LookupScope.BirthId)
            {
                id = Animal.BirthId;
            }
            else if (Scope == LookupScope.AhbId)
            {
                id = Animal.AhbId;
            }
            else if (Scope == LookupScope.Eid && !EidWasScanned)
            {
                // No need to repeat scanned Eid
                id = Animal.EId;
            }

            var title = !String.IsNullOrEmpty(id) ? "Add animal " + id : "Add animal";

            return new DialogContent
            {
                Title = title,
                Message = "Do you want to add this animal to the group?",
                PositiveButtonText = "Add",
                NegativeButtonText = "Don't add"
            };
        }
    }

    #endregion

}
