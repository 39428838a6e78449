/*
 * Backs a detail screen for one batch of holding pen events kept in the application session: it
 * builds summary rows and error and warning lists, answers display and permission questions, and
 * prepares the session for the edit screens. Nearly every property reads the session on each
 * access through _detailEvent and Events, so replacing CurrentHoldingPenDetailBatch, as
 * UpdateEventFromDownload does, changes everything the class reports. Callers run Initialise or
 * LoadData before reading SummaryRows, WarningList or ErrorList. PrepareEditEvent or
 * PrepareEditNaitOnlyEvent snapshots OriginalEvent and fills the session's current event fields,
 * and DiscardEdit later writes that snapshot back to the batch and the local database.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Only the DataContext and UploadService are passed in through the constructor; herd, batch,
    /// reference data and enrolment state all come from the session.
    /// </summary>
    public class HoldingPenEventDetailViewModel
    {
        /// <summary>
        /// Chooses which list ActiveTabList returns; None yields a fresh empty list.
        /// </summary>
        public ErrorWarningSelection Selection = ErrorWarningSelection.None;
        private DataContext _dataContext;
        /// <summary>
        /// Resolved from the IoC container on every access instead of being stored, so whichever
        /// instance the container returns at that moment is used.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        private UploadService _uploadService;
        public bool CanActionEvents => _session.CurrentHerd.EditPermission;
        /// <summary>
        /// Any summary type other than HasId counts as unknown, and PrepareEditEvent refuses to
        /// edit such an animal.
        /// </summary>
        public bool AnimalUnknown => _detailEvent.AnimalSummaryType != SummaryString.HasId;
        private EventSummaryReferenceData _referenceData => _session.HoldingPenReferenceData;
        public string Title => HoldingPenEventHelper.GetEventDetailTitle(_detailEvent);
        public string NextText => "Edit";
        public string ProcessingText => IsProcessing ? "Processing event" : string.Empty;
 
        public string EventDateDisplay
        {
            get
            {
                return HoldingPenEventHelper.GetEventDate(_detailEvent);
            }
        }

        /// <summary>
        /// The first event of the session's current detail batch; the detail properties read from
        /// it, while Events covers the whole batch.
        /// </summary>
        HoldingPenEventModel _detailEvent => _session.CurrentHoldingPenDetailBatch.FirstEvent;
        public HoldingPenEventModel OriginalEvent { get; set; }
        public string HerdBpNumber => _session.CurrentHerd.AnimalGroupBPNumber;
 
        public List<HoldingPenEventModel> Events => _session.CurrentHoldingPenDetailBatch.Events;
        /// <summary>
        /// Like EventsToEdit below, this yields every event id in the batch, and it is re-evaluated
        /// against the session each time it is enumerated.
        /// </summary>
        public IEnumerable<Guid> EventsToDelete => Events.Select(x => x.Id);
        public IEnumerable<Guid> EventsToEdit => Events.Select(x => x.Id);
        /// <summary>
        /// Only events with an empty Errors collection are offered for approval; events carrying
        /// only warnings still qualify.
        /// </summary>
        public IEnumerable<Guid> EventsToApprove => Events.Where(x => x.Errors.Count == 0).Select(x => x.Id);

        public List<HoldingPenEventSummaryRowModel> SummaryRows { get; set; }
        
        /// <summary>
        /// An event counts as processing until FinalValidationStatus is set, so a single
        /// unvalidated event marks the whole batch as processing.
        /// </summary>
        public bool IsProcessing => Events.Any(x => x.FinalValidationStatus == null);
        public bool IsNaitEnrolled => _session.NaitEnrolled;

        public List<string> WarningList => _warningList;
        /// <summary>
        /// Null until LoadData first reaches its list step; after that it is cleared and refilled
        /// instead of being replaced, so a caller holding WarningList sees the refreshed contents.
        /// </summary>
        private List<string> _warningList { get; set; }

        private List<string> _errorList { get; set; }

        public List<string> ErrorList => _errorList;

        public int WarningCount => WarningList.Count;
        /// <summary>
        /// Turns the bool into 0 or 1: with 3 warnings the result is 1, and with none it is 0,
        /// because warnings are taken only from the first event.
        /// </summary>
        public int EventsWithWarningsCount => Convert.ToInt32(WarningCount > 0);
        public int ErrorCount => ErrorList.Count;

        public Action ItemsRefreshed { get; set; }
        public Action ShowEmptyEventToast { get; set; }

        string IDChanged => "Animal id changed";
        string UserResolved =>"Another user resolved event";
        /// <summary>
        /// Text for the toast shown when the event is gone from the database: an edited animal
        /// gives "Animal id changed - refreshing event", and otherwise the text is "Another user
        /// resolved event - refreshing event".
        /// </summary>
        public string EmptyToastText => (_detailEvent.AnimalWasEdited ? IDChanged : UserResolved) + " - refreshing event";

        /// <summary>
        /// The buttons stay hidden while any event awaits validation or while the first event holds
        /// an edit made on the detail page.
        /// </summary>
        public bool ShouldShowErrorAndWarningButtons
        {
            get
            {
                if (IsProcessing)
                    return false;

                if (IsHoldingPenEditToUpload)
                    return false;

                return true;
            }
        }

        public enum ErrorWarningSelection
        {
            None,
            Warning,
            Error,
        }

        public HoldingPenEventDetailViewModel(DataContext dataContext, UploadService uploadService)
        {
            _dataContext = dataContext;
            _uploadService = uploadService;
        }

        public void Initialise()
        {
            LoadData();
        }

        /// <summary>
        /// Rebuilds SummaryRows and the error and warning lists from the first event; Initialise,
        /// UpdateEventFromDownload and DiscardEdit all call it.
        /// </summary>
        public void LoadData()
        {
            // After an animal edit, the first event's AnimalWithIds is reloaded by animal key and
            // herd number inside a transaction; an event with no key keeps its previous value.
            if (_detailEvent.AnimalWasEdited)
            {
                if (_detailEvent.AnimalKey.HasValue)
                    _dataContext.RunInTransaction(() =>
                    {
                        _detailEvent.AnimalWithIds = _dataContext.Animals.GetAnimalWithIdsByAnimalKey(_detailEvent.AnimalKey.Value, _detailEvent.AnimalGroupBpNumber);
                    });
            }
            // Stored rows are dropped for an event edited on this page before the loop below reads
            // DataRows again.
            if (_detailEvent.WasEditedOnDetailPage)
                _detailEvent.DataRows = null;
                            
            // SummaryRows is replaced on every call, so an empty batch leaves it empty and returns
            // before the error and warning lists are touched.
            SummaryRows = new List<HoldingPenEventSummaryRowModel>();

            if (!Events.Any())
                return;

            SummaryRows.Add(new HoldingPenEventSummaryRowModel()
            {
                Label = DateLabelDisplay,
                Value = EventDateDisplay
            });

            // Row order is fixed: date, then the animal row, then one row for each data row of the
            // first event.
            SummaryRows.Add(new HoldingPenEventSummaryRowModel()
            {
                Label = Events.Count == 1 ? "Animal" : "Animals",
                Value = AnimalDisplay
            });

            foreach (var dataRow in _detailEvent.DataRows)
            {
                SummaryRows.Add(new HoldingPenEventSummaryRowModel()
                {
                    Label = dataRow.Label,
                    Value = dataRow.Value
                });
            }

            // Existing lists are reused when present, so references handed out earlier keep seeing
            // the current contents.
            if (_errorList == null)
                _errorList = new List<string>();
            else
                _errorList.Clear();
            if (_warningList == null)
                _warningList = new List<string>();
            else
                _warningList.Clear();

            // Errors and warnings come only from the first event, not from the rest of the batch.
            _errorList.AddRange(_detailEvent.Errors);
            _warningList.AddRange(_detailEvent.Warnings);
        }

        /// <summary>
        /// With one event, the summary gets a magnifier suffix exactly when CanLookup is true: for
        /// example, a known animal on a Heat event shows the suffix and a Purchase does not. With
        /// more events only a count is shown, such as "3 animals".
        /// </summary>
        public string AnimalDisplay
        {
            get
            {
                if (Events.Count == 1)
                {
                    if (_detailEvent.EventType == HoldingPenEventType.Purchase || 
                        _detailEvent.EventType == HoldingPenEventType.NaitOnlyRegister ||
                        _detailEvent.EventType == HoldingPenEventType.NaitOnlyRemoval ||
                        _detailEvent.EventType == HoldingPenEventType.NaitOnlyFeederCalf ||
                        _detailEvent.AnimalSummaryType == SummaryString.Unknown)
                        return _detailEvent.AnimalSummary;
                    else
                        return _detailEvent.AnimalSummary + " 🔍";
                }

                return $"{Events.Count} animals";
            }
        }

        /// <summary>
        /// Returns the live WarningList or ErrorList instances, not copies, so later LoadData calls
        /// change what an earlier caller holds.
        /// </summary>
        public List<string> ActiveTabList
        {
            get
            {
                switch (Selection)
                {
                    case ErrorWarningSelection.Warning:
                        return WarningList;
                    case ErrorWarningSelection.Error:
                        return ErrorList;
                    default:
                        return new List<string>();
                }
            }
        }

        /// <summary>
        /// True unless the first event is a Purchase or one of the three NAIT only types, or its
        /// animal summary is Unknown; these are the same cases in which AnimalDisplay leaves out
        /// the lookup suffix.
        /// </summary>
        public bool CanLookup => _detailEvent.EventType != HoldingPenEventType.Purchase && _detailEvent.AnimalSummaryType != SummaryString.Unknown 
            && _detailEvent.EventType != HoldingPenEventType.NaitOnlyRegister 
            && _detailEvent.EventType != HoldingPenEventType.NaitOnlyRemoval
            && _detailEvent.EventType != HoldingPenEventType.NaitOnlyFeederCalf;

        private TimeSpan HoldingPenDownloadDelay => TimeSpan.FromMinutes(3);
        /// <summary>
        /// True when the herd's last holding pen download is more than three minutes old: a
        /// download at 10:00 checked at 10:05 gives 10:00 &lt; 10:02, so the sync counts as
        /// delayed. With no current herd the lifted comparison is false.
        /// </summary>
        public bool IsHoldingPenSyncDelayed => _session.CurrentHerd?.HoldingPenLastDownloaded < DateTime.Now - HoldingPenDownloadDelay;

        /// <summary>
        /// Records under the HoldingPen category, with the action appended to "Event Details ".
        /// </summary>
        public void LogEvent(string action)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, $"Event Details {action}");
        }

        /// <summary>
        /// Sets the flag on the first event, which is the object held in the session batch.
        /// </summary>
        public void MarkAsResolved()
        {
            _detailEvent.WasResolvedOnDetailPage = true;
        }

        /// <summary>
        /// Prepares the session for the standard edit screens and returns false when editing is not
        /// possible. The animal must have a key, must not be unknown, and must exist in the local
        /// animal store before anything in the session is changed.
        /// </summary>
        public bool PrepareEditEvent()
        {
            if (_detailEvent.AnimalKey == null || AnimalUnknown)
                return false;

            if (!_dataContext.Animals.GetWithIds(new List<int>() { _detailEvent.AnimalKey.Value }).Any())
                return false;

            // This is set before the switch, so a landing page type that falls to the default case
            // returns false with the value already assigned.
            _session.CurrentEditHoldingPenEvent = _detailEvent;
            switch (_detailEvent.LandingPageType)
            {
                // Batch style editors get a one-event EventBatch and a ghost event built from that
                // batch's first event; the callback copies the listed fields from the reference
                // event onto the ghost.
                case HoldingPenLandingPageType.AssignEid:
                    _session.CurrentEventBatch = new EventBatch()
                    {
                        Events = new List<AnimalEvent>() { EditHoldingPenEventHelper.ToAnimalEvent<AssignEidEvent>(_detailEvent, _referenceData) }
                    };
                    _session.CurrentEvent = EditHoldingPenEventHelper.CreateGhostEvent(_session.CurrentEventBatch.GetEventsAsType<AssignEidEvent>().First(), (ghostEvent, referenceEvent) =>
                    {
                        ghostEvent.EventDate = referenceEvent.EventDate;
                        ghostEvent.Data.Eid = referenceEvent.Data.Eid;
                        ghostEvent.Data.NaitDestinationName = referenceEvent.Data.NaitDestinationName;
                        ghostEvent.Data.NaitDestinationNumber = referenceEvent.Data.NaitDestinationNumber;
                        ghostEvent.Data.ReplacementReason = referenceEvent.Data.ReplacementReason;
                    });
                    break;
 
                case HoldingPenLandingPageType.BodyConditionScore:
                    _session.CurrentEventBatch = new EventBatch()
                    {
                        Events = new List<AnimalEvent>() { EditHoldingPenEventHelper.ToAnimalEvent<BodyConditionScoreEvent>(_detailEvent, _referenceData) }
                    };
                    _session.CurrentEvent = EditHoldingPenEventHelper.CreateGhostEvent(_session.CurrentEventBatch.GetEventsAsType<BodyConditionScoreEvent>().First(), (ghostEvent, referenceEvent) =>
                    {
                        ghostEvent.EventDate = referenceEvent.EventDate;
                        ghostEvent.Data.Score = referenceEvent.Data.Score;
                    });
                    break;

                // Calving, both mating types, heat, NAIT movement, removal and tag take the
                // converted event directly as CurrentEvent, with no batch or ghost.
                case HoldingPenLandingPageType.Calving:
                    _session.CurrentEvent = EditHoldingPenEventHelper.ToAnimalEvent<CalvingEvent>(_detailEvent, _referenceData);
                    // Notes are rebuilt from the holding pen event after the conversion.
                    _session.CurrentEvent.Notes = EditHoldingPenEventHelper.GetCalvingEventNote(_detailEvent);

                    // CurrentCalvingDam is assigned only when the dam is found locally; otherwise
                    // the session keeps whatever it held before.
                    Animal calvingDam = null;
                    if (_detailEvent.AnimalKey.HasValue)
                        calvingDam = _dataContext.Animals.Get(_detailEvent.AnimalKey.Value);

                    if (calvingDam != null)
                        _session.CurrentCalvingDam = calvingDam;
                    break;

                // Both mating landing pages open the same MatingEvent editor.
                case HoldingPenLandingPageType.DIYMating:
                case HoldingPenLandingPageType.NaturalMating:
                    _session.CurrentEvent = EditHoldingPenEventHelper.ToAnimalEvent<MatingEvent>(_detailEvent, _referenceData);
                    break;

                // For dry off, only the treatment is copied onto the ghost.
                case HoldingPenLandingPageType.DryOff:
                    _session.CurrentEventBatch = new EventBatch()
                    {
                        Events = new List<AnimalEvent>() { EditHoldingPenEventHelper.ToAnimalEvent<DryOffEvent>(_detailEvent, _referenceData) }
                    };
                    _session.CurrentEvent = EditHoldingPenEventHelper.CreateGhostEvent(_session.CurrentEventBatch.GetEventsAsType<DryOffEvent>().First(), (ghostEvent, referenceEvent) =>
                    {
                        ghostEvent.Treatment = DryOffEvent.CopyTreatmentFrom(referenceEvent);
                    });
                    break;

                case HoldingPenLandingPageType.HealthRecord:
                    _session.CurrentEventBatch = new EventBatch()
                    {
                        Events = new List<AnimalEvent>() { EditHoldingPenEventHelper.ToAnimalEvent<HealthEvent>(_detailEvent, _referenceData) }
                    };
                    _session.CurrentEvent = EditHoldingPenEventHelper.CreateGhostEvent(_session.CurrentEventBatch.GetEventsAsType<HealthEvent>().First(), (ghostEvent, referenceEvent) =>
                    {
                        ghostEvent = HealthEvent.CopyFrom(referenceEvent);
                    });
                    break;

                case HoldingPenLandingPageType.Heat:
                    _session.CurrentEvent = EditHoldingPenEventHelper.ToAnimalEvent<HeatEvent>(_detailEvent, _referenceData);
                    break;

                // The local animal record is attached to the batch event before the ghost is
                // built, so the callback copies it across together with the date and the weight.
                case HoldingPenLandingPageType.Liveweight:
                    Animal liveweightAnimal = null;
                    if (_detailEvent.AnimalKey.HasValue)
                        liveweightAnimal = _dataContext.Animals.Get(_detailEvent.AnimalKey.Value);

                    _session.CurrentEventBatch = new EventBatch()
                    {
                        Events = new List<AnimalEvent>() { EditHoldingPenEventHelper.ToAnimalEvent<LiveweightEvent>(_detailEvent, _referenceData) }
                    };
                    if (liveweightAnimal != null)
                        (_session.CurrentEventBatch.Events.First() as LiveweightEvent).Data.Animal = liveweightAnimal;
                    _session.CurrentEvent = EditHoldingPenEventHelper.CreateGhostEvent(_session.CurrentEventBatch.GetEventsAsType<LiveweightEvent>().First(), (ghostEvent, referenceEvent) =>
                    {
                        ghostEvent.Data.Animal = referenceEvent.Data.Animal;
                        ghostEvent.EventDate = referenceEvent.EventDate;
                        ghostEvent.Data.Weight = referenceEvent.Data.Weight;
                    });
                    break;

                case HoldingPenLandingPageType.NaitMovement:
                    _session.CurrentEvent = EditHoldingPenEventHelper.ToAnimalEvent<NaitMovementEvent>(_detailEvent, _referenceData);
                    break;
                case HoldingPenLandingPageType.PregnancyDiagnosis:
                    // Follows the same order as Liveweight: the local animal is attached first,
                    // then animal, date and the diagnosis details are copied onto the ghost.
                    Animal pregnancyDiagnosisAnimal = null;
                    if (_detailEvent.AnimalKey.HasValue)
                        pregnancyDiagnosisAnimal = _dataContext.Animals.Get(_detailEvent.AnimalKey.Value);

                    _session.CurrentEventBatch = new EventBatch()
                    {
                        Events = new List<AnimalEvent>() { EditHoldingPenEventHelper.ToAnimalEvent<PregnancyDiagnosisEvent>(_detailEvent, _referenceData) }
                    };
                    if (pregnancyDiagnosisAnimal != null)
                        (_session.CurrentEventBatch.Events.First() as PregnancyDiagnosisEvent).Data.Animal = pregnancyDiagnosisAnimal;
                    _session.CurrentEvent = EditHoldingPenEventHelper.CreateGhostEvent(_session.CurrentEventBatch.GetEventsAsType<PregnancyDiagnosisEvent>().First(), (ghostEvent, referenceEvent) =>
                    {
                        ghostEvent.Data.Animal = referenceEvent.Data.Animal;
                        ghostEvent.EventDate = referenceEvent.EventDate;
                        ghostEvent.Data.Diagnosis = referenceEvent.Data.Diagnosis;
                        ghostEvent.Data.Assessor = referenceEvent.Data.Assessor;
                        ghostEvent.Data.FoetalCount = referenceEvent.Data.FoetalCount;
                        ghostEvent.Data.Age = referenceEvent.Data.Age;
                        ghostEvent.Data.AgeUnit = referenceEvent.Data.AgeUnit;
                    });
                    break;

                case HoldingPenLandingPageType.Removal:
                    _session.CurrentEvent = EditHoldingPenEventHelper.ToAnimalEvent<RemovalEvent>(_detailEvent, _referenceData);
                    break;

                case HoldingPenLandingPageType.Tag:
                    _session.CurrentEvent = EditHoldingPenEventHelper.ToAnimalEvent<TagEvent>(_detailEvent, _referenceData);
                    break;

                // Any other landing page type returns false without taking a snapshot or logging;
                // this includes the three NAIT only types that PrepareEditNaitOnlyEvent handles.
                default:
                    return false;
            }
            // DiscardEdit writes this snapshot back if the edit is abandoned; it is taken only on
            // the success path.
            OriginalEvent = HoldingPenEventModel.CopyFrom(_detailEvent);
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen,
                "Edit Clicked", _detailEvent.LandingPageType.DescriptionMiddleOfSentenceCase());
            return true;
        }

        /// <summary>
        /// NAIT only counterpart: it needs the herd to be NAIT enrolled but needs no local animal,
        /// and it fills CurrentNaitOnlyEvent and the matching NaitOnlyType instead of CurrentEvent.
        /// </summary>
        public bool PrepareEditNaitOnlyEvent()
        {
            if (!_session.NaitEnrolled)
                return false;
            // As in PrepareEditEvent, this stays set even when the type falls to the default case.
            _session.CurrentEditHoldingPenEvent = _detailEvent;
            switch (_detailEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    _session.CurrentNaitOnlyEvent = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyRegisterEvent>(_detailEvent, _referenceData);
                    _session.CurrentNaitOnlyEventType = NaitOnlyType.Register;
                    break;

                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    _session.CurrentNaitOnlyEvent = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyRemovalEvent>(_detailEvent, _referenceData);
                    _session.CurrentNaitOnlyEventType = NaitOnlyType.Removal;
                    break;
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    _session.CurrentNaitOnlyEvent = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyFeederCalfEvent>(_detailEvent, _referenceData);
                    _session.CurrentNaitOnlyEventType = NaitOnlyType.FeederCalf;
                    break;
                default:
                    return false;
            }
            OriginalEvent = HoldingPenEventModel.CopyFrom(_detailEvent);
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen,
                "Edit Clicked", _detailEvent.LandingPageType.DescriptionMiddleOfSentenceCase());
            return true;
        }

        /// <summary>
        /// Reads the batch's first event directly from the session and compares the flag with true.
        /// </summary>
        public bool IsHoldingPenEditToUpload => _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage == true;
        /// <summary>
        /// Sends every event in the current batch together with the herd's group number; nothing
        /// here inspects the outcome of the upload.
        /// </summary>
        public async Task UploadEditedHoldingPenEventsAsync()
        {
            await _uploadService.UploadHoldingPenEditsAsync(_session.CurrentHoldingPenDetailBatch.Events, _session.CurrentHerd.AnimalGroupBPNumber);
            
        }

        /// <summary>
        /// Re-reads the first event from the local database after a download. If the event still
        /// exists, it is rebuilt with reference data loaded, animal ids refreshed, the summary
        /// recomputed and the detail page flags reset, and it becomes the only event of a new
        /// batch. If the event is gone, the old event is marked resolved and the empty event toast
        /// is raised.
        /// </summary>
        public void UpdateEventFromDownload()
        {
            // Nothing happens for a null or empty batch.
            if (Events != null && Events.Any())
            {
                var eventFromDb = _dataContext.HoldingPen.GetEventById(Events.First().Id);
                if (eventFromDb != null)
                {
                    // Reference data for the herd is loaded before GetEventSummary reads the
                    // session's HoldingPenReferenceData below.
                    ReferenceDataHelper.Load(_session.CurrentHerd.AnimalGroupBPNumber);
                    var updatedEvent = new HoldingPenEventModel(eventFromDb);
                    if (updatedEvent.AnimalKey.HasValue)
                    {
                        _dataContext.RunInTransaction(() =>
                        {
                            updatedEvent.AnimalWithIds = _dataContext.Animals.GetAnimalWithIdsByAnimalKey(updatedEvent.AnimalKey.Value, updatedEvent.AnimalGroupBpNumber);
                        });
                    }
                    updatedEvent.EventSupplement = HoldingPenEventHelper.GetEventSummary(updatedEvent, _session.HoldingPenReferenceData);
                    // Clearing these flags and setting WasUpdatedOnDetailPage makes
                    // IsHoldingPenEditToUpload false for the refreshed event.
                    updatedEvent.WasEditedOnDetailPage = false;
                    updatedEvent.WasResolvedOnDetailPage = false;
                    updatedEvent.WasUpdatedOnDetailPage = true;
                    // Replacing the batch changes what _detailEvent and Events return, so LoadData
                    // has to run after this assignment; other events in the old batch are not
                    // carried over.
                    _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(updatedEvent);
                    LoadData();
                    ItemsRefreshed?.Invoke();
                } 
                else
                {
                    // The flag goes on the event still in the session batch, because the batch is
                    // not replaced in this branch.
                    _detailEvent.WasResolvedOnDetailPage = true;
                    ShowEmptyEventToast?.Invoke();
                }
            }
        }

        /// <summary>
        /// Undoes an edit. It needs OriginalEvent set by a Prepare method and that event's Id still
        /// present in the current batch. The snapshot replaces the edited event at the same index,
        /// is marked Uploaded and saved through UpdateEvent, and then the screen data is rebuilt
        /// and the refresh callback is invoked.
        /// </summary>
        public void DiscardEdit()
        {
            var editedItemsIndex = _session.CurrentHoldingPenDetailBatch.Events.FindIndex(x => x.Id == this.OriginalEvent.Id);
            OriginalEvent.UploadStatus = HoldingPenUploadStatus.Uploaded;
            _session.CurrentHoldingPenDetailBatch.Events[editedItemsIndex] = OriginalEvent;
            _dataContext.HoldingPen.UpdateEvent(OriginalEvent);

            LoadData();
            ItemsRefreshed.Invoke();
        }

        /// <summary>
        /// Each of these dialog properties builds a new DialogContent every time it is read.
        /// </summary>
        public DialogContent EditNotSupportedDialog => new DialogContent()
        {
            Title = "Not supported",
            Message = $"Editing is not supported for this type of holding pen event.",
            PositiveButtonText = "OK"
        };

        public DialogContent EditUnknownAnimalDialog => new DialogContent()
        {
            Title = "Not supported",
            Message = $"Editing is not supported for unknown animals or animals with no ID.",
            PositiveButtonText = "OK"
        };

        public DialogContent EditNotSupportedForNonNaitEnrolledDialog => new DialogContent()
        {
            Title = "Not supported",
            Message = $"Editing is not supported for non NAIT enrolled herds.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// "Birth date" labels the date row for NAIT only register and feeder calf events; every
        /// other type, including NAIT only removal, shows "Date".
        /// </summary>
        public string DateLabelDisplay
        {
            get
            {
                switch (_detailEvent.EventType)
                {
                    case HoldingPenEventType.NaitOnlyRegister:
                    case HoldingPenEventType.NaitOnlyFeederCalf:
                        return "Birth date";

                    default:
                        return "Date";
                }
            }
        }
    }
}
