/*
 * Runs the animal-picking list for the NAIT-only event held in the application session. Initialise
 * builds the list of the herd's available NAIT-only animals, leaves out EIDs already used on other
 * events, and merges in the current event's own associated EIDs. Selections can be changed by
 * tapping, by scanning or by holding-pen replacement, and each change is written to the session
 * event through DataContext. A snapshot taken at load time lets CanDiscardChanges detect edits and
 * lets DiscardChanges restore the event. Initialise must run first, because the lists, the
 * snapshot and the sanitised exclusion list stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using static DORVIREN.MINDAMobile.Core.Domain.MobileAppConstants;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class NaitOnlyRemovalAnimalViewModel
{
    private readonly DataContext _dataContext;
    private readonly ApplicationSettings _settings;
    private readonly string TAG = $"{DORVIREN.MINDAMobile.Core.Domain.MobileAppConstants.TAG} {nameof(NaitOnlyRemovalAnimalViewModel)}";
    /// <summary>
    /// The session is fetched from the IoC container on every read, so it always reflects the
    /// container's current ApplicationSession.
    /// </summary>
    private ApplicationSession _session => IoC.Get<ApplicationSession>();
    public string Title => "Animals";
    public string VisualIdLabel => "Visual Id";
    public bool HasLoadedEvents { get; set; }
    public string Eid { get; set; } = "";
    public string VisualId { get; set; } = "";
    /// <summary>
    /// True when the event has an UnsentEditId that points to a record other than itself. In that
    /// case toggles are persisted even while editing unsent, and the EIDs held by that other record
    /// are made selectable again.
    /// </summary>
    private bool _isRecoveredGhostEvent =>
        Event.UnsentEditId.HasValue && Event.UnsentEditId.Value != Event.Id;
    /// <summary>
    /// Uses the session herd when one is set and falls back to the herd BP number stored in
    /// settings.
    /// </summary>
    private string _animalGroupBpNumber => _session.CurrentHerd == null
        ? _settings.SelectedHerdBPNumber
        : _session.CurrentHerd.AnimalGroupBPNumber;
    public bool IsEditingHoldingPenEvent => _session.CurrentEditHoldingPenEvent != null;

    private string _lastEidScanned;
    /// <summary>
    /// Starting at MinValue means the 500 ms duplicate-scan window can never block the first scan.
    /// </summary>
    private DateTime _lastTimeScanned = DateTime.MinValue;
    /// <summary>
    /// Holds the sanitised forms of EIDs used on other events, so ScanToEid can report
    /// AlreadyRegistered for tags that are not in the working list.
    /// </summary>
    private List<string> _alreadySanitisedRemovalEids;
    /// <summary>
    /// A copy of the session event taken at load, before any toggle. DiscardChanges writes it back.
    /// </summary>
    private NaitOnlyRemovalEvent _originalEvent;

    public readonly DialogContent EidUncheckDialog = new DialogContent
    {
        Title = "Animal already selected",
        Message = "This animal has already been selected. Do you want to uncheck the animal?",
        PositiveButtonText = "Uncheck",
        NegativeButtonText = "Cancel"
    };

    public readonly DialogContent DiscardDialog = new DialogContent
    {
        Title = "Discard changes",
        Message = "Are you sure you want to discard the changes made to the animal list?",
        PositiveButtonText = "Discard",
        NegativeButtonText = "Cancel",
        Destructive = true
    };

    public NaitOnlyRemovalAnimalViewModel(
        DataContext dataContext,
        ApplicationSettings settings
    )
    {
        _dataContext = dataContext;
        _settings = settings;
    }

    public virtual NaitOnlyEvent Event => _session.CurrentNaitOnlyEvent;
    public Herd CurrentHerd => _session.CurrentHerd;
    public AssignEidScope Scope { get; set; }
    /// <summary>
    /// The working list and the original list are built from the same rows as separate view model
    /// objects, so toggling the working list leaves the original selections untouched for
    /// comparison.
    /// </summary>
    private List<NaitOnlyRegisteredEidViewModel> _eidViewModelList;
    private List<NaitOnlyRegisteredEidViewModel> _originalModelList;

    /// <summary>
    /// Compares the selected EIDs in the load-time list with the selected associated EIDs now on
    /// the session event. For example, original {A,B} against current {A,C} returns true as soon as
    /// C is seen, and original {A,B} against current {A} returns true because B is left over. Equal
    /// sets return false. A selected EID that appears twice on the event also returns true, because
    /// the first occurrence already removed it from the set.
    /// </summary>
    public bool CanDiscardChanges()
    {
        if (_originalModelList == null || !HasLoadedEvents)
        {
            return false;
        }

        //superset to start with
        var eids = new HashSet<string>();
        foreach (var animal in _originalModelList)
        {
            if (animal.Selected)
            {
                eids.Add(animal.EidText);
            }
        }

        foreach (var eid in _session.CurrentNaitOnlyEvent.AssociatedEids)
        {
            if (eid.Selected)
            {
                if (eids.Contains(eid.EID))
                {
                    eids.Remove(eid.EID);
                }
                else
                {
                    //the current event has a selection that was not in the original
                    return true;
                }
            }
        }

        //any original selection left over means the lists differ
        return eids.Count > 0;
    }

    public string LastEidScanned { get; set; }
    /// <summary>
    /// Shows the typed EID length against 15, the length FormatEid treats as a full tag. For
    /// example, "982" shows "3 / 15".
    /// </summary>
    public string EidCounterDisplay => $"{Eid.Length} / {15}";
    public EidValidationResult ValidationResult { get; private set; }
    public bool CanNext => !IsEditingHoldingPenEvent && EidsSelectedCount > 0;
    public List<NaitOnlyRegisteredEidViewModel> FilteredUnassignedEidList { get; private set; }
    public string ListHeader => "NAIT only animals";
    public string EmptySearchMessage => "No NAIT only animals match this Id";
    public string NoNAITAnimalsText => "No NAIT only animals are registered to this herd";
    /// <summary>
    /// EmptyListMessage checks this first, which also covers the state before load, since
    /// FilteredUnassignedEidList is only assigned after the original list exists.
    /// </summary>
    private bool _isEmptyList => _originalModelList == null || !_originalModelList.Any();
    private bool _isEmptyFilter => !FilteredUnassignedEidList.Any();
    public string EmptyListMessage
    {
        get
        {
            if (_isEmptyList)
            {
                return NoNAITAnimalsText;
            }

            if (_isEmptyFilter)
            {
                return EmptySearchMessage;
            }

            return string.Empty;
        }
    }

    public event EventHandler ChecksChanged;

    public string SelectedAnimalLabel
    {
        get
        {
            if (!IsEditingHoldingPenEvent)
            {
                return $"Animals selected:";
            }
            else
            {
                return $"Current animal:";
            }
        }
    }

    /// <summary>
    /// Returns 0 before load, and afterwards counts the selected rows in the working list,
    /// including rows added by scanning.
    /// </summary>
    public int EidsSelectedCount => _eidViewModelList == null || !_eidViewModelList.Any()
        ? 0
        : _eidViewModelList.Where(x => x.Selected).Count();

    public string SelectedEidCount
    {
        get
        {
            if (!IsEditingHoldingPenEvent)
            {
                return this.EidsSelectedCount.ToString();
            }
            else
            {
                // In holding-pen edit mode the event carries one animal, which is the first
                // associated EID, and its EID is shown in place of a count.
                return this.Event.AssociatedEids.First().EID;
            }
        }
    }

    public void Initialise()
    {
        // The scope is restored before loading, so the first ApplyFilter inside the load uses it.
        this.Scope = _session.LastUsedAssignEidScope;
        LoadUnassignedEids();
    }

    private void LoadUnassignedEids()
    {
        // These are EIDs already used by other events for this herd. The current event is excluded
        // so that its own animals stay in the list.
        var recentRemovalEids = _dataContext.NaitOnly.GetAssociatedEidsUsedExcludingCurrent(_animalGroupBpNumber, _session.CurrentNaitOnlyEvent.Id);
        if (_isRecoveredGhostEvent)
        {
            // For a recovered event, the EIDs used by the unsent record named by UnsentEditId are
            // removed from the exclusion, so those animals remain pickable here.
            var unsentUsedIds = _dataContext.NaitOnly.GetAssociatedEidsUsedByUnsent(_animalGroupBpNumber, Event.UnsentEditId.Value);
            recentRemovalEids.RemoveAll(x => unsentUsedIds.Contains(x));
        }

        _alreadySanitisedRemovalEids = recentRemovalEids.Select(x => DomainHelper.SanitiseEid(x)).ToList();

        // Available animals are matched against the exclusion list by exact, unsanitised EId.
        var unselected = _dataContext.NaitOnlyAnimals
            .GetAllAvailable(_animalGroupBpNumber)
            .Where(u => !recentRemovalEids.Contains(u.EId))
            .ToList();

        //the item we selected before or the hp editing event
        if (_session.CurrentNaitOnlyEvent.AssociatedEids.Any())
        {
            // In holding-pen edit mode only the first associated EID is used. It is matched by
            // substring and marked selected, and a selected row is added for it when it is not
            // among the available animals.
            if (IsEditingHoldingPenEvent)
            {
                var hpEID = _session.CurrentNaitOnlyEvent.AssociatedEids.First();
                var match = unselected.Where(x => x.EId.Contains(hpEID.EID)).FirstOrDefault();
                if (match == null)
                {
                    unselected.Add(new NaitOnlyAnimalWithSelection
                    {
                        EId = hpEID.EID,
                        AnimalGroupBPNumber = hpEID.AnimalGroupBpNumber,
                        VisualId = hpEID.BirthId,
                        Selected = true
                    });
                }
                else
                {
                    match.Selected = true;
                }

                // The event's own animal is taken off the sanitised exclusion list, so a scan of
                // it is not reported as used elsewhere.
                _alreadySanitisedRemovalEids.RemoveAll(x => x.Contains(DomainHelper.SanitiseEid(hpEID.EID)));
            }
            else //standard holding pen or removal event recovery
            {
                // Each associated EID copies its Selected flag onto the row with an exactly equal
                // EId. A selected EID with no row gets a new one, so it still appears. An
                // unselected EID with no row is skipped.
                foreach (var associatedEid in _session.CurrentNaitOnlyEvent.AssociatedEids)
                {
                    var existing = unselected.Where(x => x.EId == associatedEid.EID).FirstOrDefault();
                    if (existing != null)
                    {
                        existing.Selected = associatedEid.Selected;
                    }
                    else if (associatedEid.Selected)
                    {
                        unselected.Add(new NaitOnlyAnimalWithSelection
                        {
                            EId = associatedEid.EID,
                            VisualId = associatedEid.BirthId,
                            Selected = true,
                            AnimalGroupBPNumber = _animalGroupBpNumber
                        });
                    }
                }
            }
        }

        _originalEvent = NaitOnlyRemovalEvent.CopyFrom(_session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent);
        // The working list and the original list are separate objects; see the field comment
        // above.
        _eidViewModelList = unselected.Select(x => new NaitOnlyRegisteredEidViewModel(x, x.Selected)).ToList();
        _originalModelList = unselected.Select(x => new NaitOnlyRegisteredEidViewModel(x, x.Selected)).ToList();
        this.HasLoadedEvents = true;
        ApplyFilter();
    }

    public void ApplyFilter()
    {
        this.FilteredUnassignedEidList = FilterUnassignedEids();
    }

    public List<NaitOnlyRegisteredEidViewModel> FilterUnassignedEids()
    {
        // Any scope other than Eid filters on the VisualId text.
        return this.Scope == AssignEidScope.Eid
            ? FilterSortByEid(_eidViewModelList, this.Eid)
            : FilterSortByVisualId(_eidViewModelList, this.VisualId);
    }

    public static List<NaitOnlyRegisteredEidViewModel> FilterSortByEid(List<NaitOnlyRegisteredEidViewModel> list, string eid)
    {
        // Matches are ordered by descending Relevance from FilterByEid, and ties are ordered by
        // EID text.
        return DomainHelper.FilterByEid(list, x => x.EidText, eid)
            .OrderByDescending(x => x.Relevance)
            .ThenBy(x => x.Item.EidText)
            .Select(x => x.Item)
            .ToList();
    }

    public static List<NaitOnlyRegisteredEidViewModel> FilterSortByVisualId(List<NaitOnlyRegisteredEidViewModel> list, string visualId)
    {
        // Results are ordered by visual id text in descending order, then by EID text.
        return DomainHelper.Search(
                list,
                x => x.VisualIdText,
                x => x.VisualIdText,
                x => x.VisualIdText,
                x => x.EidText,
                visualId,
                false
            )
            .OrderByDescending(x => x.VisualIdText)
            .ThenBy(x => x.EidText)
            .Select(x => x)
            .ToList();
    }

    /// <summary>
    /// Unselected associated EIDs are deleted from storage while they are still on the event. The
    /// event is then reduced to its selected EIDs and UpdateData runs on it.
    /// </summary>
    public void UpdateEvent()
    {
        // delete all unselected tags
        var unselected = _session.CurrentNaitOnlyEvent.AssociatedEids
            .Where(x => !x.Selected);
        _dataContext.NaitOnly.DeleteAssociatedEids(unselected);
        _session.CurrentNaitOnlyEvent.AssociatedEids = _session.CurrentNaitOnlyEvent.AssociatedEids
            .Where(x => x.Selected).ToList();
        _session.CurrentNaitOnlyEvent.UpdateData();
    }

    public void SetLastUsedAssignEidScope()
    {
        _session.LastUsedAssignEidScope = this.Scope;
    }

    /// <summary>
    /// Flips the tapped item and copies the new state onto the working-list row with the same EID
    /// text. If no such row exists, only the item is flipped and nothing is saved. An EID new to
    /// the event is added as a Pending associated EID of the current event type. An EID already on
    /// the event only has its Selected flag updated.
    /// </summary>
    public void ToggleSelection(NaitOnlyRegisteredEidViewModel item, bool isEditingUnsent)
    {
        item.Selected = !item.Selected;
        var eid = _eidViewModelList.FirstOrDefault(x => x.EidText == item.EidText);
        if (eid == null)
        {
            return;
        }

        eid.Selected = item.Selected;
        _session.CurrentNaitOnlyEvent.LastModifiedTime = DateTime.Now;

        NaitOnlyAssociatedEid newEid;
        var tagNos = _session.CurrentNaitOnlyEvent.AssociatedEids.Any()
            ? _session.CurrentNaitOnlyEvent.AssociatedEids.Select(x => x.EID)
            : new List<string>();

        if (!tagNos.Contains(eid.EidText))
        {
            newEid = new NaitOnlyAssociatedEid
            {
                Id = Guid.NewGuid(),
                EventID = _session.CurrentNaitOnlyEvent.Id,
                EID = eid.EidText,
                BirthId = eid.VisualIdText,
                AnimalGroupBpNumber = _animalGroupBpNumber,
                Selected = eid.Selected,
                Status = EventStatus.Pending,
                NaitOnlyType = _session.CurrentNaitOnlyEventType
            };
            _session.CurrentNaitOnlyEvent.AssociatedEids.Add(newEid);

            // While editing an unsent event that is not recovered, the change stays on the
            // in-memory session event only. The same rule governs AddAssociatedEid below.
            if (!isEditingUnsent || _isRecoveredGhostEvent)
            {
                _dataContext.NaitOnly.Update(_session.CurrentNaitOnlyEvent);
            }
        }
        else
        {
            newEid = _session.CurrentNaitOnlyEvent.AssociatedEids
                .Where(x => x.EID == eid.EidText)
                .First();
            newEid.Selected = eid.Selected;
        }

        if (!isEditingUnsent || _isRecoveredGhostEvent)
        {
            _dataContext.NaitOnly.AddAssociatedEid(newEid);
        }

        // The list is refiltered and ChecksChanged is raised last, so listeners see the updated
        // selection.
        ApplyFilter();

        ChecksChanged?.Invoke(this, null);
    }

    public void ToggleEidSelection(NaitOnlyRegisteredEidViewModel model, bool isEditingUnsent)
    {
        ToggleSelection(model, isEditingUnsent);
    }

    /// <summary>
    /// Swaps the holding-pen event's single animal for the chosen one. If the current animal is not
    /// already stored as a NAIT-only animal for its herd, it is added back to that store. The
    /// associated EID is then replaced in storage, and its EID and Selected flag are updated in
    /// memory.
    /// </summary>
    public void HoldingPenEditSelectAnimal(NaitOnlyRegisteredEidViewModel item)
    {
        item.Selected = !item.Selected;
        var eid = _eidViewModelList.FirstOrDefault(x => x.EidText == item.EidText);
        if (eid == null)
        {
            return;
        }

        eid.Selected = item.Selected;
        _session.CurrentNaitOnlyEvent.LastModifiedTime = DateTime.Now;

        var associatedEidOrig = _session.CurrentNaitOnlyEvent.AssociatedEids
            .First();

        if (!_dataContext.NaitOnlyAnimals.EIDExists(associatedEidOrig.EID, associatedEidOrig.AnimalGroupBpNumber))
        {
            _dataContext.NaitOnlyAnimals.Add(new NaitOnlyAnimal
            {
                VisualId = associatedEidOrig.BirthId,
                EId = associatedEidOrig.EID,
                AnimalGroupBPNumber = associatedEidOrig.AnimalGroupBpNumber
            });
        }

        _dataContext.NaitOnly.ReplaceAssociatedEid(associatedEidOrig, eid.EidText, eid.VisualIdText);

        associatedEidOrig.EID = eid.EidText;
        associatedEidOrig.Selected = true;

        _session.CurrentNaitOnlyEvent.UpdateData();
    }

    public NaitOnlyRegisteredEidViewModel SearchScannedEid(string eid)
    {
        var query = DomainHelper.SearchByEid(
            _eidViewModelList,
            x => x.EidText,
            eid,
            true
        );
        return query.FirstOrDefault();
    }

    public NaitOnlyScanResult ScanToEid(string eid)
    {
        NaitOnlyScanResult result;

        // One timestamp is used for both the debounce check and the stored scan time.
        var now = DateTime.Now;

        //stop fast duplicate scans regardless of result (like a bottle of tags)
        if (_lastEidScanned == eid && _lastTimeScanned.AddMilliseconds(500) > now)
        {
            _lastTimeScanned = now;
            return NaitOnlyScanResult.Ignore;
        }

        var search = DomainHelper.SearchByEid(
            _eidViewModelList,
            x => x.EidText,
            eid,
            true
        );

        var match = search.FirstOrDefault();

        if (match != null)
        {
            // The result reports match.Selected as it was at scan time, and this method does not
            // toggle anything. Scanning the same animal twice in a row gives a Duplicate result
            // and clears LastEidScanned, so a third scan counts as new.
            if (LastEidScanned == match.EidText)
            {
                result = match.Selected ? NaitOnlyScanResult.DuplicateChecked : NaitOnlyScanResult.DuplicateUnchecked;
                LastEidScanned = null; //undone, can't undo again unless we scan something else
            }
            else
            {
                result = match.Selected ? NaitOnlyScanResult.Checked : NaitOnlyScanResult.Unchecked;
                LastEidScanned = match.EidText; //scanned new, can undo if needed
            }
        }
        else if (_alreadySanitisedRemovalEids.Contains(eid))
        {
            result = NaitOnlyScanResult.AlreadyRegistered;
        }
        else if (_dataContext.Animals.AnyAnimalsInHerdMatchEid(eid, _animalGroupBpNumber))
        {
            result = NaitOnlyScanResult.AlreadyAssigned;
        }
        else //new!
        {
            // An unknown tag gets an unselected row in the working list, so scanning it again
            // finds a match.
            result = NaitOnlyScanResult.NotInTagBucket;
            _eidViewModelList.Add(new NaitOnlyRegisteredEidViewModel(FormatEid(eid), false));
        }

        _lastTimeScanned = now;
        // Only the raw string and time are stored here. LastEidScanned separately holds the
        // matched EID text.
        _lastEidScanned = eid; //update last scanned regardless of result, except undone

        //log actual result
        TroubleshootingSupportService.Instance.RecordEvent(
            EventCategory.NaitOnly,
            "EID scanner used",
            result.DescriptionMiddleOfSentenceCase()
        );

        return result;
    }

    /// <summary>
    /// Only 15-character input is reformatted: whitespace is dropped and a single space goes after
    /// the first three characters, so "982000123456789" becomes "982 000123456789". Any other
    /// length is returned unchanged.
    /// </summary>
    private string FormatEid(string eid)
    {
        if (eid.Length != 15)
        {
            return eid;
        }

        var noWhitespace = eid.Where(c => !char.IsWhiteSpace(c));

        var chunk1 = string.Join("", noWhitespace.Take(3));
        var chunk2 = string.Join("", noWhitespace.Skip(3));

        return chunk1 + " " + chunk2;
    }

    public void LogScannedAnimalRetoggled()
    {
        TroubleshootingSupportService.Instance.RecordEvent(
            EventCategory.NaitOnly,
            "Last automatic EID action undone"
        );
    }

    /// <summary>
    /// Deletes every associated EID currently on the event from storage, then writes back the
    /// snapshot event and its associated EIDs. The snapshot object itself becomes the session
    /// event, so after this the snapshot and the session event are the same instance.
    /// </summary>
    public void DiscardChanges()
    {
        var associatedEids = _session.CurrentNaitOnlyEvent.AssociatedEids;
        _dataContext.NaitOnly.DeleteAssociatedEids(associatedEids);

        _originalEvent.UpdateData();
        _dataContext.NaitOnly.Update(_originalEvent);
        _dataContext.NaitOnly.UpdateAssociatedEids(_originalEvent.AssociatedEids);
        _session.CurrentNaitOnlyEvent = _originalEvent;
        _session.CurrentNaitOnlyEvent.UpdateData();
    }

    /// <summary>
    /// Each read builds a new dialog, unlike the two readonly dialog fields above, which are shared
    /// instances.
    /// </summary>
    public DialogContent EidExistsInHerdOtherAnimalDialog => new DialogContent
    {
        Title = "This animal is recorded in your herd",
        Message = "Record a MINDA Remove Animal event for this animal.",
        PositiveButtonText = "OK"
    };

    public DialogContent EidExistsOnDeviceOtherAnimalDialog => new DialogContent
    {
        Title = "Animal already removed",
        Message = "This animal has been removed in another session.",
        PositiveButtonText = "OK"
    };

    /// <summary>
    /// The EID text is placed in the message exactly as passed in.
    /// </summary>
    public DialogContent EidAnimalNotFoundDialog(string eid)
    {
        return new DialogContent
        {
            Title = "EID not in tag bucket",
            Message = $"EID {eid} does not exist in the current herd.",
            PositiveButtonText = "OK"
        };
    }

    public DialogContent AlreadySelectedDialog => new DialogContent
    {
        Title = "Animal already on event",
        Message = "This animal is already on the event. Do you want to continue?",
        PositiveButtonText = "Continue",
        NegativeButtonText = "Cancel"
    };
}
