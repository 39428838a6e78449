/*
 * Drives the selection of unassigned EIDs for the NAIT-only event held in the application session.
 * Initialise loads the herd's available EIDs, leaving out those used by other events and marking
 * those already on the event, and keeps a second copy of that list plus a copy of the event so
 * that changes can be detected and discarded. The toggle methods mirror each check change into the
 * session event's AssociatedEids and, in most cases, write it through the data context before
 * refiltering. ScanToEid classifies a scanned tag against the same lists. Initialise must run
 * before filtering, toggling, scanning or discarding, because those read the lists and the event
 * copy it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyRegisterAnimalsViewModel
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRegisterAnimalsViewModel)}";

        /// <summary>
        /// Starting at MinValue puts the 500 ms repeat window in ScanToEid well in the past, so the
        /// first scan is not debounced.
        /// </summary>
        private DateTime _lastTimeScanned = DateTime.MinValue;

        private DataContext _dataContext;
        private ApplicationSettings _settings;
        private string _prefix;
        /// <summary>
        /// Raw scanned string used only for debouncing, unlike LastEidScanned, which holds the
        /// matched EidText and drives duplicate detection.
        /// </summary>
        private string _lastEidScanned;
        /// <summary>
        /// Sanitised EIDs used by other events. ScanToEid checks it to report AlreadyRegistered for
        /// tags that are missing from the selectable list.
        /// </summary>
        private List<string> _alreadySanitisedRegisteredEids;
        /// <summary>
        /// Copy of the session event taken at load time; DiscardChanges writes it back and puts it
        /// in the session.
        /// </summary>
        protected NaitOnlyEvent _originalEvent;

        /// <summary>
        /// Working list whose Selected flags follow the user's checks; filtering and scanning
        /// search it.
        /// </summary>
        private List<NaitOnlyUnassignedEidViewModel> _eidViewModelList;

        protected ApplicationSession _session => IoC.Get<ApplicationSession>();
        /// <summary>
        /// Load-time selection state, read by CanDiscardChanges as the baseline.
        /// </summary>
        private List<NaitOnlyUnassignedEidViewModel> _originalModelList;

        public string Title => "Animals";
        public string NoAvailableEIDText => "No available EIDs";

        public bool HasLoadedEvents { get; set; }

        /// <summary>
        /// True when the event carries an UnsentEditId that differs from its own Id.
        /// ToggleSelection uses it to decide whether to persist while editing unsent.
        /// </summary>
        private bool _isRecoveredGhostEvent => Event.UnsentEditId.HasValue && Event.UnsentEditId.Value != Event.Id;

        public bool IsEditingHoldingPenEvent => _session.CurrentEditHoldingPenEvent != null;
        /// <summary>
        /// Uses the session's current herd when there is one, otherwise the herd selected in
        /// settings.
        /// </summary>
        private string _animalGroupBpNumber => _session.CurrentHerd == null ? _settings.SelectedHerdBPNumber : _session.CurrentHerd.AnimalGroupBPNumber;
        public string Eid { get; set; } = "";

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

        public NaitOnlyRegisterAnimalsViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        public virtual NaitOnlyEvent Event => _session.CurrentNaitOnlyEvent;

        public Herd CurrentHerd => _session.CurrentHerd;
        public AssignEidScope Scope { get; set; }

        /// <summary>
        /// Compares the set of EIDs selected at load with the EIDs selected on the session event.
        /// Example: originally {A,B}, now {A,C}: C is not in the set, so true. Now {A}: B is left
        /// over, so true. Returns false until loading has finished.
        /// </summary>
        public bool CanDiscardChanges()
        {
            if (_originalModelList == null || !HasLoadedEvents)
                return false;

            var selected = new HashSet<string>();
            foreach (var item in _originalModelList)
                if (item.Selected)
                    selected.Add(item.EidText);

            foreach (var eid in _session.CurrentNaitOnlyEvent.AssociatedEids)
                if (eid.Selected)
                {
                    if (selected.Contains(eid.EID))
                        selected.Remove(eid.EID);
                    else
                        return true;
                }

            return selected.Count > 0;
        }

        public string LastEidScanned { get; set; }

        public event EventHandler BirthIdPrefixValueChanged;

        public string BirthIdPrefix
        {
            get { return _prefix; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Each uppercased character is tested on its own against IsValidPtptPartial,
                    // so characters that fail are dropped rather than rejecting the whole value.
                    // Null or empty input clears the prefix, and the change event fires in both
                    // cases.
                    var input = value.ToUpper().Where(x => DomainHelper.IsValidPtptPartial.IsMatch(x.ToString()));
                    _prefix = new string(input.ToArray());
                }
                else _prefix = null;

                BirthIdPrefixValueChanged?.Invoke(this, new EventArgs());
            }
        }
        public string BirthIdYear { get; set; }
        public string BirthIdSequence { get; set; }
        /// <summary>
        /// Shows how many EID characters have been typed against a fixed length of 15.
        /// </summary>
        public string EidCounterDisplay => $"{Eid.Length} / {15}";
        public EidValidationResult ValidationResult { get; private set; }

        /// <summary>
        /// Blocked while editing a holding pen event, which swaps a single animal instead of
        /// building a selection.
        /// </summary>
        public virtual bool CanNext => !IsEditingHoldingPenEvent && EidsSelectedCount > 0;

        public List<NaitOnlyUnassignedEidViewModel> FilteredUnassignedEidList { get; private set; }

        public string ListHeader => "Available EIDs";

        public event EventHandler ChecksChanged;

        public string SelectedAnimalLabel => IsEditingHoldingPenEvent ? "Current animal:" : "Animals selected:";

        public int EidsSelectedCount
        {
            get
            {
                if (_eidViewModelList == null || !_eidViewModelList.Any()) return 0;
                return _eidViewModelList.Where(x => x.Selected).Count();
            }
        }

        /// <summary>
        /// In holding pen editing, shows the event's first associated EID rather than a count, so
        /// the event needs at least one associated EID there.
        /// </summary>
        public string SelectedEidCount => IsEditingHoldingPenEvent ? Event.AssociatedEids.First().EID : EidsSelectedCount.ToString();

        public void Initialise()
        {
            // Scope must be restored first, because the ApplyFilter call at the end of loading
            // chooses its filter by Scope.
            Scope = _session.LastUsedAssignEidScope;
            LoadUnassignedEids();
        }

        private void LoadUnassignedEids()
        {
            // Starts from the EIDs used by other events for this herd, which are excluded from the
            // selectable list.
            var alreadyUsedEids = _dataContext.NaitOnly.GetAssociatedEidsUsedExcludingCurrent(_animalGroupBpNumber, _session.CurrentNaitOnlyEvent.Id);
            // When an unsent edit is involved, EIDs used by the unsent event are taken out of the
            // exclusion so they stay selectable here.
            if ((Event.UnsentEditId.HasValue && Event.Status == EventStatus.PendingEditingUnsent) || (_session.IsEditingUnsent && Event.Status == EventStatus.Pending))
            {
                var unsentUsedIds = _dataContext.NaitOnly.GetAssociatedEidsUsedByUnsent(_animalGroupBpNumber, Event.UnsentEditId.Value);
                alreadyUsedEids.RemoveAll(x => unsentUsedIds.Contains(x));
            }
            _alreadySanitisedRegisteredEids = alreadyUsedEids.Select(x => DomainHelper.SanitiseEid(x)).ToList();

            var unassignedWithReplacement = _dataContext.AvailableEids.GetNaitOnlyForHerdWithReplacement(_animalGroupBpNumber);

            // Exclusion uses the raw EID strings, while the sanitised copy above is kept only for
            // scan checks.
            var unassignedWithReplacementNotAlreadyUsed = unassignedWithReplacement.Where(u => !alreadyUsedEids.Contains(u.Eid)).ToList();
            if (_session.CurrentNaitOnlyEvent.AssociatedEids.Any())
            {
                // The holding pen animal is found by substring match; if absent it is added as a
                // selected entry. Either way it is removed from the registered list so scanning it
                // is not reported as AlreadyRegistered.
                if (IsEditingHoldingPenEvent)
                {
                    var hpEID = _session.CurrentNaitOnlyEvent.AssociatedEids.First();
                    var eidWithSameBirthId = unassignedWithReplacementNotAlreadyUsed.FirstOrDefault(x => x.Eid.Contains(hpEID.EID));
                    if (eidWithSameBirthId == null)
                    {
                        // add the hp eid to the list if it's not already there
                        unassignedWithReplacementNotAlreadyUsed.Add(new Domain.QueryPerformanceModels.NaitOnlyUnassignedEidWithReplacement
                        {
                            Eid = hpEID.EID,
                            AnimalGroupBPNumber = hpEID.AnimalGroupBpNumber,
                            BirthId = hpEID.BirthId,
                            Selected = true
                        });
                    }
                    else
                    {
                        // select the eid that was already on the list and is in the holding pen
                        eidWithSameBirthId.Selected = true;
                    }

                    _alreadySanitisedRegisteredEids.RemoveAll(x => x.Contains(hpEID.EID));
                }
                else
                {
                    // Copies each associated EID's Selected flag onto the entry with the exact
                    // same EID. Associated EIDs with no matching entry are ignored.
                    foreach (var eid in _session.CurrentNaitOnlyEvent.AssociatedEids)
                    {
                        var eidToSelect = unassignedWithReplacementNotAlreadyUsed.FirstOrDefault(x => x.Eid == eid.EID);
                        if (eidToSelect != null)
                        {
                            eidToSelect.Selected = eid.Selected;
                        }
                    }
                }
            }



            // Snapshot is taken before any selection can change, so DiscardChanges restores the
            // event as loaded.
            CopyOriginalEventFromSession();

            // Working and baseline lists are built as separate view model instances from the same
            // rows, with the same initial selection.
            _eidViewModelList = unassignedWithReplacementNotAlreadyUsed.Select(x => new NaitOnlyUnassignedEidViewModel(x, x.Selected)).ToList();
            _originalModelList = unassignedWithReplacementNotAlreadyUsed.Select(x => new NaitOnlyUnassignedEidViewModel(x, x.Selected)).ToList();

            HasLoadedEvents = true;

            ApplyFilter();
        }

        protected virtual void CopyOriginalEventFromSession()
        {
            // Casts the session event to NaitOnlyRegisterEvent; it is virtual so derived view
            // models can copy other event types.
            _originalEvent = NaitOnlyRegisterEvent.CopyFrom(_session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent);
        }

        public void ApplyFilter()
        {
            FilteredUnassignedEidList = FilterUnassignedEids();
        }

        /// <summary>
        /// Scope decides between matching on the typed EID and matching on the three birth ID
        /// parts.
        /// </summary>
        public List<NaitOnlyUnassignedEidViewModel> FilterUnassignedEids()
        {
            if (Scope == AssignEidScope.Eid)
                return FilterSortByEid(_eidViewModelList, Eid);
            else
                return FilterSortByBirthId(_eidViewModelList, BirthIdPrefix, BirthIdYear, BirthIdSequence);
        }

        /// <summary>
        /// Matches are ordered by relevance, highest first, with ties broken by EID text.
        /// </summary>
        public static List<NaitOnlyUnassignedEidViewModel> FilterSortByEid(List<NaitOnlyUnassignedEidViewModel> list, string eid)
        {
            return DomainHelper.FilterByEid(list, x => x.EidText, eid)
                .OrderByDescending(x => x.Relevance)
                .ThenBy(x => x.Item.EidText)
                .Select(x => x.Item).ToList();
        }

        /// <summary>
        /// Same as the EID filter, but ties are broken by birth ID using DomainHelper.IdComparer.
        /// </summary>
        public static List<NaitOnlyUnassignedEidViewModel> FilterSortByBirthId(List<NaitOnlyUnassignedEidViewModel> list, string prefix, string year, string sequence)
        {
            return DomainHelper.FilterByBirthId(list, x => x.BirthIdText, prefix, year, sequence)
                .OrderByDescending(x => x.Relevance)
                .ThenBy(x => x.Item.BirthIdText, new DomainHelper.IdComparer())
                .Select(x => x.Item).ToList();
        }

        /// <summary>
        /// Unchecked associated EIDs are deleted from storage, then dropped from the event's list
        /// before the event data is refreshed.
        /// </summary>
        public void UpdateEvent()
        {
            var toRemove = _session.CurrentNaitOnlyEvent.AssociatedEids.Where(x => !x.Selected);
            _dataContext.NaitOnly.DeleteAssociatedEids(toRemove);
            _session.CurrentNaitOnlyEvent.AssociatedEids = _session.CurrentNaitOnlyEvent.AssociatedEids.Where(x => x.Selected).ToList();
            _session.CurrentNaitOnlyEvent.UpdateData();
        }

        public void SetLastUsedAssignEidScope()
        {
            _session.LastUsedAssignEidScope = Scope;
        }

        /// <summary>
        /// Flips the item, then the entry with the same EidText in the working list; if there is
        /// none, only the item changes. An EID not yet on the event becomes a new Pending
        /// associated EID, otherwise the existing one takes the new flag. Storage writes are
        /// skipped when editing unsent, unless the event is a recovered ghost. Example:
        /// isEditingUnsent true and UnsentEditId equal to Id means no writes, so the change lives
        /// only in the session event.
        /// </summary>
        public void ToggleSelection(NaitOnlyUnassignedEidViewModel item, bool isEditingUnsent)
        {
            item.Selected = !item.Selected;
            var eid = _eidViewModelList.FirstOrDefault(x => x.EidText == item.EidText);
            if (eid == null) return;
            eid.Selected = item.Selected;

            _session.CurrentNaitOnlyEvent.LastModifiedTime = DateTime.Now;

            NaitOnlyAssociatedEid associatedEid;
            if (!_session.CurrentNaitOnlyEvent.AssociatedEids.Any() || !_session.CurrentNaitOnlyEvent.AssociatedEids.Select(x => x.EID).Contains(eid.EidText))
            {
                associatedEid = new NaitOnlyAssociatedEid
                {
                    Id = Guid.NewGuid(),
                    EventID = _session.CurrentNaitOnlyEvent.Id,
                    EID = eid.EidText,
                    BirthId = eid.BirthIdText,
                    AnimalGroupBpNumber = _animalGroupBpNumber,
                    Selected = eid.Selected,
                    Status = EventStatus.Pending,
                    NaitOnlyType = _session.CurrentNaitOnlyEventType
                };
                _session.CurrentNaitOnlyEvent.AssociatedEids.Add(associatedEid);
                if (!(isEditingUnsent && !_isRecoveredGhostEvent))
                {
                    _dataContext.NaitOnly.Update(_session.CurrentNaitOnlyEvent);
                }
            }
            else
            {
                associatedEid = _session.CurrentNaitOnlyEvent.AssociatedEids.Where(x => x.EID == eid.EidText).First();
                associatedEid.Selected = eid.Selected;
            }

            // Runs for both new and existing associated EIDs, so an existing row is written again
            // with its new Selected flag.
            if (!(isEditingUnsent && !_isRecoveredGhostEvent))
            {
                _dataContext.NaitOnly.AddAssociatedEid(associatedEid);
            }

            // The list is refiltered and listeners are told after the session event has been
            // updated.
            ApplyFilter();
            ChecksChanged?.Invoke(this, null);
        }

        public void ToggleEidSelection(NaitOnlyUnassignedEidViewModel model, bool isEditingUnsent)
        {
            ToggleSelection(model, isEditingUnsent);
        }

        /// <summary>
        /// Replaces the holding pen event's single EID with the chosen one. The old EID goes back
        /// into the herd's available EIDs when it is not already there, then storage and the
        /// in-memory associated EID are switched to the new EID.
        /// </summary>
        public void HoldingPenEditSelectAnimal(NaitOnlyUnassignedEidViewModel item)
        {
            item.Selected = !item.Selected;
            var eid = _eidViewModelList.FirstOrDefault(x => x.EidText == item.EidText);
            if (eid == null) return;
            eid.Selected = item.Selected;
            _session.CurrentNaitOnlyEvent.LastModifiedTime = DateTime.Now;

            var hpEid = _session.CurrentNaitOnlyEvent.AssociatedEids.First();
            if (!_dataContext.AvailableEids.EIDExists(hpEid.EID, hpEid.AnimalGroupBpNumber))
            {
                var t = new List<AvailableEidDTO>
                {
                    new AvailableEidDTO{ BirthId = hpEid.BirthId, ElectronicId = hpEid.EID}
                };
                _dataContext.AvailableEids.Add(t, hpEid.AnimalGroupBpNumber);
            }
            _dataContext.NaitOnly.ReplaceAssociatedEid(hpEid, eid.EidText, eid.BirthIdText);
            hpEid.EID = eid.EidText;
            hpEid.Selected = true;
            _session.CurrentNaitOnlyEvent.UpdateData();
        }

        /// <summary>
        /// Returns the first match in the working list, or null when nothing matches.
        /// </summary>
        public NaitOnlyUnassignedEidViewModel SearchScannedEid(string eid)
        {
            var result = DomainHelper.SearchByEid(_eidViewModelList, x => x.EidText, eid, true).FirstOrDefault();
            return result;
        }

        public NaitOnlyScanResult ScanToEid(string eid)
        {
            var now = DateTime.Now;
            // Debounce: the same raw string within 500 ms is ignored and the timestamp moves
            // forward. Example: scans at 0, 300 and 700 ms are all treated as one, because 300 <
            // 500 and 700 < 800.
            if (_lastEidScanned == eid && _lastTimeScanned.AddMilliseconds(500) > now)
            {
                _lastTimeScanned = now;
                return NaitOnlyScanResult.Ignore;
            }

            var searchResult = DomainHelper.SearchByEid(_eidViewModelList, x => x.EidText, eid, true).FirstOrDefault();

            NaitOnlyScanResult result;
            if (searchResult != null)
            {
                // A second non-debounced scan of the matched EID gives a Duplicate result and
                // clears LastEidScanned, so a third scan counts as a first scan again.
                if (LastEidScanned == searchResult.EidText)
                {
                    result = searchResult.Selected ? NaitOnlyScanResult.DuplicateChecked : NaitOnlyScanResult.DuplicateUnchecked;
                    LastEidScanned = null;
                }
                else
                {
                    result = searchResult.Selected ? NaitOnlyScanResult.Checked : NaitOnlyScanResult.Unchecked;
                    LastEidScanned = searchResult.EidText;
                }
            }
            else
            {
                // For tags not in the selectable list, the order is: used on another event, then
                // already on a herd animal, then not in the tag bucket.
                if (_alreadySanitisedRegisteredEids.Contains(eid))
                {
                    result = NaitOnlyScanResult.AlreadyRegistered;
                }
                else
                {
                    if (_dataContext.Animals.AnyAnimalsInHerdMatchEid(eid, _animalGroupBpNumber))
                    {
                        result = NaitOnlyScanResult.AlreadyAssigned;
                    }
                    else
                    {
                        result = NaitOnlyScanResult.NotInTagBucket;
                    }                    
                }
            }

            // Every scan that gets past the debounce resets the window and the comparison string.
            _lastTimeScanned = now;
            _lastEidScanned = eid;

            // Each classified scan is logged with its result for troubleshooting.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, "EID scanner used", result.DescriptionMiddleOfSentenceCase());
            return result;
        }

        public void LogScannedAnimalRetoggled()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, "Last automatic EID action undone");
        }

        /// <summary>
        /// Deletes all associated EIDs now on the session event, then writes back the event copied
        /// at load and its associated EIDs, and makes that copy the session event. This relies on
        /// Initialise having set _originalEvent.
        /// </summary>
        public void DiscardChanges()
        {
            var toRemove = _session.CurrentNaitOnlyEvent.AssociatedEids;
            _dataContext.NaitOnly.DeleteAssociatedEids(toRemove);

            _originalEvent.UpdateData();
            _dataContext.NaitOnly.Update(_originalEvent);
            _dataContext.NaitOnly.UpdateAssociatedEids(_originalEvent.AssociatedEids);
            _session.CurrentNaitOnlyEvent = _originalEvent;
            _session.CurrentNaitOnlyEvent.UpdateData();
        }

        /// <summary>
        /// These dialogs are built anew on every access, unlike the readonly dialog fields above.
        /// </summary>
        public DialogContent EidExistsInHerdOtherAnimalDialog =>
            new DialogContent
            {
                Title = "EID assigned to another animal",
                Message = "This EID is assigned to an animal in your herd.",
                PositiveButtonText = "OK"
            };

        public DialogContent EidExistsOnDeviceOtherAnimalDialog =>
            new DialogContent
            {
                Title = "EID already registered",
                Message = "This EID has been registered in another session.",
                PositiveButtonText = "OK"
            };

        public DialogContent AlreadySelectedDialog =>
            new DialogContent
            {
                Title = "Animal already on event",
                Message = "This animal is already on the event. Do you want to continue?",
                PositiveButtonText = "Continue",
                NegativeButtonText = "Cancel"
            };

        /// <summary>
        /// The message includes the scanned EID so the user can see which tag was not found.
        /// </summary>
        public DialogContent EidAnimalNotFoundDialog(string eid)
        {
            return new DialogContent
            {
                Title = "EID not in tag bucket",
                Message = $"EID {eid} not found. The EID is not in the tag bucket.",
                PositiveButtonText = "OK"
            };

        }
    }
}
