/*
 * Holds the app's in-memory session state: the selected herd and farm, the animal event batch in
 * progress, and the screen state for checklists, groups, herd audits, the holding pen and
 * NAIT-only events. Setting the herd, farm or paddock-loaded flag raises the matching event so
 * that listeners can react. Per-herd sync level and NAIT enrolment are cached in dictionaries
 * keyed by the herd's AnimalGroupBPNumber, and `UpdateCachedHerdDetails` is the method that fills
 * them. The `LastSyncedFeature`, `NaitEnrolled`, `ShouldEnableSection` and
 * `ShouldFeatureBeVisible` members read those caches through the current herd to decide which
 * sections are enabled and visible. Json.NET attributes control which parts survive when the
 * session is serialized.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core
{
    public class ApplicationSession
    {
        private Herd _currentHerd;

        private Farm _currentFarm;
        bool _paddocksLoaded;

        private EventBatch _currentEventBatch;
        private bool _isEditingUnsent;

		public bool IsNavagatingHome;

		public virtual Herd CurrentHerd
		{
			get => _currentHerd;
			set
			{
				// HerdChanged fires only when the new value differs from the current one under
				// `!=`, so assigning the same herd again raises no event.
				if (_currentHerd != value)
				{
					_currentHerd = value;
					OnHerdChange(value);
				}
			}
		}

        public event Action<Herd> HerdChanged;

        /// <summary>
        /// The attribute makes Json.NET serialize this private field, so cached sync levels per
        /// herd persist along with the session.
        /// </summary>
        [JsonPropertyAttribute]
        private Dictionary<string, SyncFeature> _lastSyncedFeatureDict = new Dictionary<string, SyncFeature>();
        /// <summary>
        /// Maps AnimalGroupBPNumber to NAIT enrolment. It is written by UpdateCachedHerdDetails and
        /// read by NaitEnrolled for the current herd.
        /// </summary>
        public Dictionary<string, Boolean> NaitEnrolledDict = new Dictionary<string, Boolean>();
        private void OnHerdChange(Herd herd)
        {
            HerdChanged?.Invoke(herd);
        }

        public event Action<Farm> FarmChanged;

        private void OnFarmChange(Farm herd)
        {
            FarmChanged?.Invoke(herd);
        }

        public Farm CurrentFarm
        {
            get => _currentFarm;
            set
            {
                // The farm counts as changed when either side is null or the IDs differ. As a
                // result, assigning null over null still raises FarmChanged, while a different
                // instance with the same ID raises nothing.
                if ((_currentFarm == null) || (value == null) || (_currentFarm.ID != value.ID)) 
                {
                    _currentFarm = value;
                    OnFarmChange(value);
                }
            }
        }

        public event Action PaddocksLoaded;
        private void OnPaddocksLoaded()
        {
            PaddocksLoaded?.Invoke();
        }

        public bool ArePaddocksLoaded
        {
            get => _paddocksLoaded;
            set
            {
                // PaddocksLoaded fires on every assignment of true, even when the flag was already
                // true; assigning false raises nothing.
                _paddocksLoaded = value;
                if (value)
                    OnPaddocksLoaded();
            }
        }

        public bool IsResolvingTempTag { get; set; } = false;

        // Tracks if a batch is underway
        public bool CurrentEventBatchExists => _currentEventBatch != null;

        // The current batch of animal events being taken. Can be saved part way through if necessary.
        public virtual EventBatch CurrentEventBatch 
        { 
            get { var result = _currentEventBatch; return result;}
            set { _currentEventBatch = value; }
        }

        // The event currently underway. 
        //Note that some batch types have multiple entries in the event per batch (calving!)
        public virtual AnimalEvent CurrentEvent { get; set; }

        // Add event outcomes
        public AddEventStatus AddEventStatus { get; set; }
        public int? AddEventAnimalKey { get; set; }

        // This is temporarily here until a better way to drill the event type down into the calving model is found
        // The calving model detail lists need to be different per event type.
        // If we issue separate requests, this model isn't needed
        public EventType? CurrentEventType
        {
            get
            {
                // The current event takes priority. Otherwise the type of the batch's first event
                // is used, and the result is null when the batch is missing, has no event list, or
                // the list is empty.
                if (CurrentEvent != null)
                    return CurrentEvent.EventType;

                if(CurrentEventBatch != null)
                    if (CurrentEventBatch.Events != null)
                        return CurrentEventBatch.Events.FirstOrDefault()?.EventType;

                return null;
            }
        }

        public bool IsEditingUnsent
        {
            get => _isEditingUnsent;
            set
            {
                // Leaving unsent-edit mode also ends batch recovery, so IsRecoveringBatch cannot
                // stay true once editing stops.
                _isEditingUnsent = value;
                if (!value)
                    IsRecoveringBatch = false;
            }
        }
        public bool IsRecoveringBatch { get; set; }

        /// <summary>
        /// Counts the number of event group results added during this bulk event. 
        /// This is reset to zero at the start of a bulk event and updated by the results handling after it returns, so it will count
        /// the number of results views added to the stack.
        /// </summary>
        public int EventGroupsAdded { get; set; }

        public bool HasCurrentHerdRecordPermission => CurrentHerd?.RecordPermission ?? false;

        public Animal CurrentCalvingDam { get; set; }

        public int? SelectedFragmentTab { get; set; }

        public SyncFeature LastSyncedFeature
        {
            get
            {
                // The value is looked up by the current herd's AnimalGroupBPNumber. With no herd
                // selected, or no cached entry, it falls back to SyncFeature.PreRemoval.
                if(CurrentHerd != null && _lastSyncedFeatureDict.ContainsKey(CurrentHerd.AnimalGroupBPNumber))
                {
                    return _lastSyncedFeatureDict[CurrentHerd.AnimalGroupBPNumber];
                }
                else
                {
                    return SyncFeature.PreRemoval;
                }
            }
        }

        public bool NaitEnrolled
        {
            get
            {
                // Without a current herd or a cached entry, the herd is treated as not enrolled,
                // which hides the NAIT sections in ShouldFeatureBeVisible.
                if (CurrentHerd != null && NaitEnrolledDict.ContainsKey(CurrentHerd.AnimalGroupBPNumber))
                {
                    return NaitEnrolledDict[CurrentHerd.AnimalGroupBPNumber];
                }
                else
                {
                    return false;
                }
            }
        }

        public AssignEidScope LastUsedAssignEidScope { get; set; }

        public event EventHandler<String> HerdDetailsCacheChanged = null;
        public void UpdateCachedHerdDetails(SyncFeature lastSyncedFeature, Boolean naitEnrolled, String animalGroupBPNumber) 
        {
            // A null herd number cannot be used as a dictionary key, so the call does nothing and
            // raises no event.
            if (animalGroupBPNumber == null) return;

            var changed = false;

            //update last synced feature
            SyncFeature tempLastSyncedFeature;
            // An entry that is missing counts as a change. Only a stored value equal to the new
            // one leaves `changed` false for this part.
            if(_lastSyncedFeatureDict.TryGetValue(animalGroupBPNumber, out tempLastSyncedFeature))
            {
                if (lastSyncedFeature != tempLastSyncedFeature)
                    changed = true;
            }
            else { changed = true; }

            //update nait enrolled flag
            Boolean tempNaitEnrolled;
            if (NaitEnrolledDict.TryGetValue(animalGroupBPNumber, out tempNaitEnrolled))
            {
                if (naitEnrolled != tempNaitEnrolled)
                    changed = true;
            }
            else { changed = true; }

            // Both caches are overwritten on every call. The change flag decides only whether
            // HerdDetailsCacheChanged is raised.
            _lastSyncedFeatureDict[animalGroupBPNumber] = lastSyncedFeature;
            NaitEnrolledDict[animalGroupBPNumber] = naitEnrolled;
            // NoteCatgoriesSynced follows whichever herd was updated last, not the current herd.
            // For example, updating herd A to Notes sets it true, and then updating herd B below
            // Notes sets it false again.
            if ((int)lastSyncedFeature >= (int)SyncFeature.Notes)
                NoteCatgoriesSynced = true;
            else
                NoteCatgoriesSynced = false;

            if (changed)
            {
                // The herd number is passed so that listeners know whose cache changed. For
                // example, repeating a call with the same values raises nothing the second time.
                HerdDetailsCacheChanged?.Invoke(this, animalGroupBPNumber);
            }
        }

        public event Action<bool, bool> AutofillBirthIdPrefixSettingChanged;
        public void OnAutofillBirthIdPrefixSettingChanged(bool oldValue, bool newValue)
        {
            AutofillBirthIdPrefixSettingChanged?.Invoke(oldValue, newValue);
        }

        public Guid? CurrentGroupId { get; set; }
        public GroupAnimalScreenMode CurrentGroupMode { get; set; }
        public List<int> CurrentGroupOriginalAnimals { get; set; }

        //Checklist
        public ChecklistWithChecklistMembership CurrentChecklist { get; set; }
        public ChecklistWithChecklistMembership OriginalChecklist { get; set; }
        public Dictionary<int, ChecklistAnimalIdViewModel> CurrentChecklistAnimalIds { get; set; }

        //Holding Pen
        public Boolean? HoldingPenLastSyncSucceeded { get; set; }

        public virtual HoldingPenEventBatch CurrentHoldingPenDetailBatch { get; set; }
        public Boolean ShouldDeserializeCurrentHoldingPenDetailBatch() { return false; }
          
        public virtual HoldingPenEventTypeSummary CurrentHoldingPenFilter { get; set; }
        public virtual EventSummaryReferenceData HoldingPenReferenceData { get; set; }
        public Boolean ShouldDeserializeHoldingPenReferenceData() { return false; }

        public HoldingPenEventModel CurrentEditHoldingPenEvent { get; set; }
        public Boolean ShouldDeserializeCurrentEditHoldingPenEvent() { return false; }

        public virtual AnimalEvent CurrentUnsentEvent { get; set; }

        public Animal CurrentLookupAnimal { get; set; }

        public Guid? EditNoteId { get; set; }
        public DateTime? EditNoteLastModified { get; set; }
        public Boolean NoteCatgoriesSynced { get; set; }
        /// <summary>
        /// True when the current herd's cached level reaches Notes, or when the most recent
        /// UpdateCachedHerdDetails call did. This comparison uses the enum's underlying values.
        /// </summary>
        public Boolean HasSyncedNotes => (int)LastSyncedFeature >= (int)SyncFeature.Notes || NoteCatgoriesSynced;

        public HerdAuditWithMembership OriginalHerdAudit { get; set; }
        public HerdAuditWithMembership CurrentHerdAudit { get; set; }
        /// <summary>
        /// JsonIgnore keeps these audit data caches out of the serialized session, so they return
        /// to null whenever a session is rebuilt from JSON.
        /// </summary>
        [JsonIgnore]
        public List<AnimalWithIds> CurrentHerdAuditDataCache { get; set; } = null;
        [JsonIgnore]
        public List<AnimalWithIds> CurrentHerdAuditSelectedGroupDataCache { get; set; } = null;
        public HerdAuditAnimalModel CurrentHerdAuditAnimal { get; set; }
        public Dictionary<int, HerdAuditAnimalIdModel> CurrentHerdAuditAnimalIds { get; set; }
        public List<HerdAuditMembership> CurrentHerdAuditBreakdownAnimals { get; set; }
        public Boolean HerdAuditResumed { get; set; }
        public String HerdAuditBreakdownTitle { get; set; }

        public Boolean ShouldShowNaitOnlyRegisterIntroduction { get; set; } = true;
        public Boolean ShouldShowNaitOnlyRemovalIntroduction { get; set; } = true;
        public Boolean ShouldShowNaitOnlyFeederCalfIntroduction { get; set; } = true;

        public NaitOnlyEvent CurrentNaitOnlyEvent { get; set; }
        public NaitOnlyType CurrentNaitOnlyEventType { get; set; }
        public NaitOnlyEvent OriginalNaitOnlyEvent { get; set; }

        public Boolean ShouldShowHerdAuditIntroduction { get; set; } = true;

        /// <summary>
        /// These navigation flags are also ignored by Json.NET, so a restored session starts with
        /// all three set to false.
        /// </summary>
        [JsonIgnore]
        public Boolean IsInRollBackTransition { get; set; } = false;
        [JsonIgnore]
        public Boolean ForceHomeNavigationDiscard { get; set; } = false;
        [JsonIgnore]
        public Boolean ForceHomeNavigationSaved { get; set; } = false;

        public RecentActivitySummary CurrentRecentActivity { get; set; }
        public Boolean ShouldDeserializeCurrentRecentActivity() { return false; }

        public Boolean ShouldEnableSection(MindaSection mindaSection)
        {
            // The sections split by permission. Browsing sections need ViewPermission, recording
            // sections need RecordPermission, the holding pen needs ViewEventsPermission, and the
            // calving schedule needs only a herd. Pasture depends on the farm rather than the
            // herd, and also waits for paddocks to load.
            switch (mindaSection)
            {
                case MindaSection.Lookup:
                case MindaSection.Groups:
                case MindaSection.Checklists:
                case MindaSection.HerdAudit:
                    return CurrentHerd != null && CurrentHerd.ViewPermission;
                case MindaSection.Calving:
                case MindaSection.Mating:
                case MindaSection.Health:
                case MindaSection.PregnancyDiagnosis:
                case MindaSection.Removal:
                case MindaSection.NaitMovement:
                case MindaSection.Tag:
                case MindaSection.AssignEid:
                case MindaSection.Heat:
                case MindaSection.BodyConditionScore:
                case MindaSection.Liveweight:
                case MindaSection.HighScc:
                case MindaSection.DryOff:
                case MindaSection.NaitOnly:
                    return CurrentHerd != null && CurrentHerd.RecordPermission;
                case MindaSection.HoldingPen:
                    return CurrentHerd != null && CurrentHerd.ViewEventsPermission;
                case MindaSection.Pasture:
                    return CurrentFarm != null && ArePaddocksLoaded && CurrentFarm.RecordPermission;
                case MindaSection.CalvingSchedule:
                    return CurrentHerd != null;
            }
            // Any section not listed above is disabled.
            return false;
        }

        public Boolean ShouldFeatureBeVisible(SectionStatus s)
        {
            // The NAIT sections appear only when the current herd has synced at least to the
            // section's required feature and is NAIT enrolled. Every other section is always
            // visible.
            switch(s.Section)
            {
                case MindaSection.NaitMovement:
                case MindaSection.NaitOnly:
                    return s.RequiredSync <= this.LastSyncedFeature && NaitEnrolled;
                default:
                    return true;
            }
        }
    }
}
