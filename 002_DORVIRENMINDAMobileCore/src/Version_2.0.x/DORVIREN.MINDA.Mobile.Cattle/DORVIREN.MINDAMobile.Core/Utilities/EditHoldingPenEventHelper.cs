/*
 * Converts cattle events between their stored holding-pen form, a landing page type plus a JSON
 * EventData string, and editable AnimalEvent or NaitOnlyEvent objects, then writes edits back.
 * Going out, ToAnimalEvent and ToNaitOnlyEvent keep the holding-pen Id and fill DataRaw through
 * MapHoldingPenEventData, which deserializes EventData into the DTO for its type and hands it to a
 * per-type translator with the reference data. Coming back, the UpdateWith methods call UpdateData
 * on the edited event, reread the stored JSON, overlay the edited values, reserialize into
 * EventData and refresh Date and, for animal events, AnimalKey. Health records and the three
 * NAIT-only types each have their own write-back method, and the general path skips them. The only
 * shared state is the AutoMapperManager resolved from IoC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// Stateless extension and helper methods; every method works only on the arguments it is
    /// given.
    /// </summary>
    public static class EditHoldingPenEventHelper
    {
        /// <summary>
        /// Expression-bodied, so IoC.Get runs on every access rather than once per class.
        /// </summary>
        static AutoMapperManager AutoMapper => IoC.Get<AutoMapperManager>();
        /// <summary>
        /// Builds a copy of an event with a fresh Id and CreatedDate and the status ReadyForUpload,
        /// sharing the original's event date, type, DataRaw and group. Only the first associated
        /// animal is carried over, wrapped in a new AssociatedCow. The optional callback receives
        /// (ghost, original) to copy fields specific to the concrete type.
        /// </summary>
        public static T CreateGhostEvent<T>(T animalEvent, Action<T, T> setExtraData = null) where T : AnimalEvent, new()
        {
            var ghost = new T
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = animalEvent.EventDate,
                EventType = animalEvent.EventType,
                Status = EventStatus.ReadyForUpload,
                DataRaw = animalEvent.DataRaw,
                AnimalGroupBPNumber = animalEvent.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
                {
                    new AssociatedCow(animalEvent.AssociatedAnimals?.FirstOrDefault())
                }
            };
            // Runs after the initializer, so the callback can overwrite any of the defaults set
            // above.
            setExtraData?.Invoke(ghost, animalEvent);
            return ghost;
        }

        /// <summary>
        /// Turns a holding-pen record into an editable animal event with status EditingUnsent. The
        /// event keeps the holding-pen Id, which is what lets UpdateWithChangesFromBatch match
        /// edited events back to their records. EventType is a plain cast from LandingPageType, so
        /// it depends on the two enums sharing numeric values. Taking .DateTime from RecordedTime
        /// and Date drops their offsets. DataRaw is null for any landing page type that
        /// MapHoldingPenEventData does not handle.
        /// </summary>
        public static T ToAnimalEvent<T>(this HoldingPenEventModel holdingPenEvent, EventSummaryReferenceData referenceData) where T : AnimalEvent, new()
        {
            var animalEvent = new T
            {
                AnimalGroupBPNumber = holdingPenEvent.AnimalGroupBpNumber,
                AssociatedAnimals = new List<AssociatedCow>
                {
                    new AssociatedCow(holdingPenEvent.AnimalWithIds)
                    {
                        // The associated cow gets its own new Id, while EventID links it back to
                        // the holding-pen event.
                        Id = Guid.NewGuid(),
                        EventID = holdingPenEvent.Id,
                        Warnings = "",
                    }
                },
                Id = holdingPenEvent.Id,
                EventType = (EventType)holdingPenEvent.LandingPageType,
                CreatedDate = holdingPenEvent.RecordedTime.DateTime,
                DataRaw = holdingPenEvent.MapHoldingPenEventData(referenceData),
                EventDate = holdingPenEvent.Date.DateTime,
                Status = EventStatus.EditingUnsent
            };
            return animalEvent;
        }

        /// <summary>
        /// Deserializes the stored EventData into the DTO for the landing page type and returns the
        /// serialized event data that becomes DataRaw. Most types delegate to a translator that
        /// also receives the reference data. Any type without a case returns null.
        /// </summary>
        public static string MapHoldingPenEventData(this HoldingPenEvent holdingPenEvent, EventSummaryReferenceData referenceData)
        {
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.AssignEid:
                    var assignEidEventDTO = JsonConvert.DeserializeObject<AssignEidEventDTO>(holdingPenEvent.EventData);
                    return AssignEidTranslator.SerializeAssignEidEventData(assignEidEventDTO, referenceData);
                case HoldingPenLandingPageType.BodyConditionScore:
                    var conditionScoreDTO = JsonConvert.DeserializeObject<BodyConditionScoreEventDTO>(holdingPenEvent.EventData);
                    // Body condition score and liveweight need no reference data, so their single
                    // value is copied into a new data object here.
                    return JsonConvert.SerializeObject(new BodyConditionScoreEventData
                    {
                        Score = conditionScoreDTO.ConditionScore
                    });
                case HoldingPenLandingPageType.Calving:
                    var calvingEventDTO = JsonConvert.DeserializeObject<CalvingEventDTO>(holdingPenEvent.EventData);
                    return CalvingTranslator.SerializeCalvingEventData(calvingEventDTO, referenceData);
                case HoldingPenLandingPageType.DIYMating:
                    var diyMatingEventDTO = JsonConvert.DeserializeObject<DIYMatingEventDTO>(holdingPenEvent.EventData);
                    return DIYMatingTranslator.SerializeDIYMatingEventData(diyMatingEventDTO, referenceData);
                case HoldingPenLandingPageType.NaturalMating:
                    var naturalMatingEventDTO = JsonConvert.DeserializeObject<NaturalMatingDTO>(holdingPenEvent.EventData);
                    return NaturalMatingTranslator.SerializeNaturalMatingEventData(naturalMatingEventDTO, referenceData);
                case HoldingPenLandingPageType.DryOff:
                    var dryOffEventDTO = JsonConvert.DeserializeObject<DryOffEventDTO>(holdingPenEvent.EventData);
                    return DryOffTranslator.SerializeDryOffEventData(dryOffEventDTO, referenceData);
                case HoldingPenLandingPageType.HealthRecord:
                    var healthEventDTO = JsonConvert.DeserializeObject<HealthPlanEventDTO>(holdingPenEvent.EventData);
                    return HealthRecordTranslator.SerializedHealthEventData(healthEventDTO, referenceData);
                case HoldingPenLandingPageType.Heat:
                    // Heat carries no data, so the stored EventData is not read at all.
                    return JsonConvert.SerializeObject(new HeatEventData());
                case HoldingPenLandingPageType.Liveweight:
                    var liveWeightEventDTO = JsonConvert.DeserializeObject<LiveweightEventDTO>(holdingPenEvent.EventData);
                    return JsonConvert.SerializeObject(new LiveweightEventData { Weight = liveWeightEventDTO.Weight });
                case HoldingPenLandingPageType.NaitMovement:
                    var naitMovementDTO = JsonConvert.DeserializeObject<NaitMovementEventDTO>(holdingPenEvent.EventData);
                    return NaitMovementTranslator.SerializeNaitMovementEventData(naitMovementDTO, referenceData);
                case HoldingPenLandingPageType.PregnancyDiagnosis:
                    var pregnancyDiagnosisDTO = JsonConvert.DeserializeObject<PregnancyDiagnosisEventDTO>(holdingPenEvent.EventData);
                    return PregnancyDiagnosisTranslator.SerializePregnancyDiagnosisEventData(pregnancyDiagnosisDTO, referenceData);
                case HoldingPenLandingPageType.Removal:
                    var removalEventDTO = JsonConvert.DeserializeObject<RemovalEventDTO>(holdingPenEvent.EventData);
                    return RemovalTranslator.SerializeRemovalEventData(removalEventDTO, referenceData);
                case HoldingPenLandingPageType.Tag:
                    var tagEventDTO = JsonConvert.DeserializeObject<TagEventDTO>(holdingPenEvent.EventData);
                    return TagTranslator.SerializeTagEventData(tagEventDTO, referenceData);
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    var naitOnlyRegisterDTO = JsonConvert.DeserializeObject<NaitOnlyRegisterDTO>(holdingPenEvent.EventData);
                    return NaitOnlyRegistrationTranslator.SerializeNaitOnlyRegisterEventData(naitOnlyRegisterDTO, referenceData);
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    var naitOnlyRemovalDTO = JsonConvert.DeserializeObject<NaitOnlyRemovalDTO>(holdingPenEvent.EventData);
                    return NaitOnlyRemovalTranslator.SerializeNaitOnlyRemovalEventData(naitOnlyRemovalDTO, referenceData);
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    var naitOnlyFeederCalfDTO = JsonConvert.DeserializeObject<NaitOnlyFeederCalfDTO>(holdingPenEvent.EventData);
                    // Feeder calf is the only translator that also takes the event date.
                    return NaitOnlyFeederCalfTranslator.SerializeNaitOnlyFeederCalfEventData(naitOnlyFeederCalfDTO, referenceData, holdingPenEvent.Date.DateTime);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes an edited animal event back into its holding-pen record. Health records and the
        /// NAIT-only types fall through the switch and are left untouched. They are updated by
        /// UpdateWithChangesFromHealth and UpdateWithChangesFromNaitOnlyEvent instead.
        /// </summary>
        public static void UpdateWithChangesFromEvent(this HoldingPenEvent holdingPenEvent, AnimalEvent animalEvent)
        {
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.DIYMating:
                case HoldingPenLandingPageType.NaturalMating:
                case HoldingPenLandingPageType.Heat:
                case HoldingPenLandingPageType.Calving:
                case HoldingPenLandingPageType.PregnancyDiagnosis:
                case HoldingPenLandingPageType.Removal:
                case HoldingPenLandingPageType.Tag:
                case HoldingPenLandingPageType.BodyConditionScore:
                case HoldingPenLandingPageType.Liveweight:
                case HoldingPenLandingPageType.NaitMovement:
                case HoldingPenLandingPageType.AssignEid:
                case HoldingPenLandingPageType.DryOff:
                    // UpdateData runs before anything reads the event, so the mapping below sees
                    // its current state.
                    animalEvent.UpdateData();
                    // MapAnimalEventDataRaw reads the old EventData and AnimalKey. Both are
                    // overwritten only after it returns.
                    holdingPenEvent.EventData = JsonConvert.SerializeObject(holdingPenEvent.MapAnimalEventDataRaw(animalEvent));
                    holdingPenEvent.Date = animalEvent.EventDate.ToLocalTime();
                    // The ?. only guards a null list. An empty AssociatedAnimals list makes First
                    // throw.
                    holdingPenEvent.AnimalKey = animalEvent.AssociatedAnimals?.First().AnimalKey;
                    break;
            }
        }

        /// <summary>
        /// Builds the DTO to store for an edited event. It starts from the stored EventData JSON so
        /// that fields the edit does not cover are kept, then overlays the edited values. For most
        /// types, AutoMapper converts the general AnimalEvent into its concrete type before
        /// CopyValuesFromEvent. holdingPenEvent.AnimalKey must have a value, because .Value is read
        /// first and throws on null.
        /// </summary>
        public static AnimalEventDTO MapAnimalEventDataRaw(this HoldingPenEvent holdingPenEvent, AnimalEvent animalEvent)
        {
            var associatedAnimal = new AssociatedCow
            {
                AnimalKey = holdingPenEvent.AnimalKey.Value,
                EventID = holdingPenEvent.Id
            };
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.AssignEid:
                    var assignEidEventDTO = JsonConvert.DeserializeObject<AssignEidEventDTO>(holdingPenEvent.EventData);
                    assignEidEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<AssignEidEvent>(animalEvent));
                    return assignEidEventDTO;
                case HoldingPenLandingPageType.BodyConditionScore:
                    var conditionScoreDTO = JsonConvert.DeserializeObject<BodyConditionScoreEventDTO>(holdingPenEvent.EventData);
                    // The as-casts here and for liveweight require animalEvent to be the matching
                    // concrete type, or the next line throws on the null result.
                    var bcsEvent = animalEvent as Domain.Events.BodyConditionScoreEvent;
                    conditionScoreDTO.ConditionScore = bcsEvent.Data.Score;
                    return conditionScoreDTO;
                case HoldingPenLandingPageType.Calving:
                    var calvingEventDTO = JsonConvert.DeserializeObject<CalvingEventDTO>(holdingPenEvent.EventData);
                    calvingEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<CalvingEvent>(animalEvent));
                    return calvingEventDTO;
                case HoldingPenLandingPageType.DIYMating:
                    var diyMatingEventDTO = JsonConvert.DeserializeObject<DIYMatingEventDTO>(holdingPenEvent.EventData);
                    // Both mating types also pass the first associated animal, which is null if
                    // the list is empty.
                    diyMatingEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<MatingEvent>(animalEvent), animalEvent.AssociatedAnimals.FirstOrDefault());
                    return diyMatingEventDTO;
                case HoldingPenLandingPageType.NaturalMating:
                    var naturalMatingEventDTO = JsonConvert.DeserializeObject<NaturalMatingDTO>(holdingPenEvent.EventData);
                    naturalMatingEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<MatingEvent>(animalEvent), animalEvent.AssociatedAnimals.FirstOrDefault());
                    return naturalMatingEventDTO;
                case HoldingPenLandingPageType.DryOff:
                    var dryOffEventDTO = JsonConvert.DeserializeObject<DryOffEventDTO>(holdingPenEvent.EventData);
                    dryOffEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<DryOffEvent>(animalEvent));
                    return dryOffEventDTO;
                case HoldingPenLandingPageType.HealthRecord:
                    // The health translator parses the stored JSON itself and merges the edited
                    // event into it.
                    return HealthRecordTranslator.ConvertToHealthEventDTO(holdingPenEvent.EventData, animalEvent);

                case HoldingPenLandingPageType.Heat:
                    // Heat and Tag return the stored DTO unchanged, so edits to those events do
                    // not alter EventData.
                    return JsonConvert.DeserializeObject<HeatEventDTO>(holdingPenEvent.EventData);
                case HoldingPenLandingPageType.Liveweight:
                    var liveweightEventDTO = JsonConvert.DeserializeObject<LiveweightEventDTO>(holdingPenEvent.EventData);
                    var liveWeightEvent = animalEvent as Domain.Events.LiveweightEvent;
                    liveweightEventDTO.Weight = liveWeightEvent.Data.Weight;
                    return liveweightEventDTO;
                case HoldingPenLandingPageType.NaitMovement:
                    var naitMovementEventDTO = JsonConvert.DeserializeObject<NaitMovementEventDTO>(holdingPenEvent.EventData);
                    naitMovementEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<NaitMovementEvent>(animalEvent));
                    return naitMovementEventDTO;
                case HoldingPenLandingPageType.PregnancyDiagnosis:
                    var pregnancyDiagnosisEventDTO = JsonConvert.DeserializeObject<PregnancyDiagnosisEventDTO>(holdingPenEvent.EventData);
                    pregnancyDiagnosisEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<PregnancyDiagnosisEvent>(animalEvent));
                    return pregnancyDiagnosisEventDTO;
                case HoldingPenLandingPageType.Removal:
                    var removalEventDTO = JsonConvert.DeserializeObject<RemovalEventDTO>(holdingPenEvent.EventData);
                    removalEventDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<RemovalEvent>(animalEvent));
                    return removalEventDTO;
                case HoldingPenLandingPageType.Tag:
                    return JsonConvert.DeserializeObject<TagEventDTO>(holdingPenEvent.EventData);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Applies a batch of edited events to holding-pen records by matching Ids, which
        /// ToAnimalEvent preserved. Each record takes the first batch event with its Id, and
        /// records with no match are left as they are. Because UpdateWithChangesFromEvent ignores
        /// health and NAIT-only types, those records are not changed here even when a match exists.
        /// </summary>
        public static void UpdateWithChangesFromBatch(this List<HoldingPenEvent> holdingPenEvents,
            EventBatch eventBatch)
        {
            holdingPenEvents.ForEach(x =>
            {
                var newHoldingPenEvent = eventBatch.Events.FirstOrDefault(e => e.Id.Equals(x.Id));
                if (newHoldingPenEvent != null)
                {
                    x.UpdateWithChangesFromEvent(newHoldingPenEvent);
                }
            });
        }

        /// <summary>
        /// Returns the calving note, or an empty string when the note is missing or the record is
        /// not a calving. A non-calving record therefore never has its EventData parsed.
        /// </summary>
        public static string GetCalvingEventNote(HoldingPenEventModel holdingPenEvent)
        {
            if (holdingPenEvent.LandingPageType == HoldingPenLandingPageType.Calving)
            {
                var calvingEventDTO = JsonConvert.DeserializeObject<CalvingEventDTO>(holdingPenEvent.EventData);
                calvingEventDTO.Note ??= string.Empty;
                return calvingEventDTO.Note;
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes an edited health event back to its holding-pen record. It chooses between keeping
        /// the original planned doses and regenerating the schedule from the edited event. The
        /// original doses are kept only when the product code, dose count, earliest scheduled date
        /// and number of administered doses all match, and the non-custom interval and frequency
        /// equal those derived from the original doses. For example, if the original has 3 planned
        /// doses with 1 administered and the edit keeps all of that, the original doses survive. If
        /// the edit raises the count to 4, the general mapping rebuilds the data. A null
        /// originalTreatmentData always takes the general path.
        /// </summary>
        public static void UpdateWithChangesFromHealth(this HoldingPenEvent holdingPenEvent, AnimalEvent animalEvent, EnrolledTreatmentDTO originalTreatmentData)
        {
            if (holdingPenEvent.LandingPageType == HoldingPenLandingPageType.HealthRecord)
            {
                var intervalMatches = false;
                if (originalTreatmentData != null)
                {
                    // When originalTreatmentData is present, animalEvent must be a HealthEvent, or
                    // the next line throws on the null cast.
                    var healthEvent = animalEvent as HealthEvent;
                    if (healthEvent.Data.TreatmentCode == originalTreatmentData.ProductCode)
                    {
                        // The original frequency and interval are derived from the planned doses
                        // themselves, not from stored settings.
                        var (plannedDoseFrequency, interval) = HealthRecordTranslator.GetPlannedDoseFrequencyAndInterval(originalTreatmentData.PlannedDoses);
                        if (healthEvent.Data.NumberOfDoses == originalTreatmentData.PlannedDoses.Count &&
                            healthEvent.Data.ScheduledFirstDoseDate == originalTreatmentData.PlannedDoses.OrderBy(x => x.DateTime).First().DateTime &&
                            healthEvent.Data.Treatment.PlannedDoses.Count(x => x.DateAdministered.HasValue) == originalTreatmentData.PlannedDoses.Count(x => x.DateAdministered.HasValue))
                        {
                            // A custom interval never counts as a match, even when the values
                            // agree.
                            if (healthEvent.Data.FrequencyInterval != Domain.Model.Interval.Custom && healthEvent.Data.FrequencyInterval == interval && healthEvent.Data.Frequency == plannedDoseFrequency)
                            {
                                intervalMatches = true;
                            }
                        }
                    }
                }
                // Called after the comparison has read healthEvent.Data and before either mapping
                // serializes it.
                animalEvent.UpdateData();
                if (intervalMatches)
                {
                    holdingPenEvent.EventData = JsonConvert.SerializeObject(holdingPenEvent.MapHealthEventDataRawWithOriginalDoses(animalEvent, originalTreatmentData));
                }
                else
                {
                    holdingPenEvent.EventData = JsonConvert.SerializeObject(holdingPenEvent.MapAnimalEventDataRaw(animalEvent));
                }
                holdingPenEvent.Date = animalEvent.EventDate.ToLocalTime();
                holdingPenEvent.AnimalKey = animalEvent.AssociatedAnimals?.First().AnimalKey;
            }
        }

        /// <summary>
        /// Returns null for anything other than a health record, which serializes to a JSON null.
        /// </summary>
        public static AnimalEventDTO MapHealthEventDataRawWithOriginalDoses(this HoldingPenEvent holdingPenEvent, AnimalEvent animalEvent, EnrolledTreatmentDTO referenceTreatmentData)
        {
            if (holdingPenEvent.LandingPageType == HoldingPenLandingPageType.HealthRecord)
            {
                return HealthRecordTranslator.ConvertToHealthEventDTOWithOriginalPlannedDoses(holdingPenEvent.EventData, animalEvent, referenceTreatmentData);
            }

            return null;
        }

        /// <summary>
        /// Parses the record's EventData into the EnrolledTreatmentDTO type that
        /// UpdateWithChangesFromHealth compares against.
        /// </summary>
        public static EnrolledTreatmentDTO GetTreatmentDTOFromHoldingPenModel(HoldingPenEventModel detailEvent)
        {
            return HealthRecordTranslator.GetTreatmentDTOFromHoldingPenData(detailEvent.EventData);
        }

        /// <summary>
        /// The NAIT-only counterpart of ToAnimalEvent. It keeps the holding-pen Id and status
        /// EditingUnsent, but records the animal as a single selected associated EID rather than an
        /// associated cow. The EID comes from the stored JSON and the type from the landing page
        /// type. BirthId starts empty.
        /// </summary>
        public static T ToNaitOnlyEvent<T>(this HoldingPenEventModel holdingPenEvent, EventSummaryReferenceData referenceData) where T : NaitOnlyEvent, new()
        {
            var animalEvent = new T
            {
                AnimalGroupBPNumber = holdingPenEvent.AnimalGroupBpNumber,
                AssociatedEids = new List<NaitOnlyAssociatedEid>()
                {
                    new NaitOnlyAssociatedEid()
                    {
                        Id = Guid.NewGuid(),
                        EventID = holdingPenEvent.Id,
                        EID = holdingPenEvent.MapNaitOnlyEid(),
                        AnimalGroupBpNumber = holdingPenEvent.AnimalGroupBpNumber,
                        BirthId = "",
                        Status = EventStatus.EditingUnsent,
                        Selected = true,
                        NaitOnlyType = holdingPenEvent.MapNaitOnlyEventType(),
                    }
                },
                Id = holdingPenEvent.Id,
                EventType = holdingPenEvent.MapNaitOnlyEventType(),
                CreatedDate = holdingPenEvent.RecordedTime.DateTime,
                DataRaw = holdingPenEvent.MapHoldingPenEventData(referenceData),
                EventDate = holdingPenEvent.Date.DateTime,
                Status = EventStatus.EditingUnsent
            };
            return animalEvent;
        }

        /// <summary>
        /// Any landing page type other than the three NAIT-only ones gives NaitOnlyType.None.
        /// </summary>
        public static NaitOnlyType MapNaitOnlyEventType(this HoldingPenEventModel holdingPenEvent)
        {
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    return NaitOnlyType.Register;
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    return NaitOnlyType.Removal;
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    return NaitOnlyType.FeederCalf;
                default:
                    return NaitOnlyType.None;
            }
        }

        /// <summary>
        /// Unlike the other methods, this one switches on EventType rather than LandingPageType.
        /// For the three NAIT-only types it looks up the exact key "Eid" in the stored JSON and
        /// returns its string form, or null when the key is missing or its value is null. Every
        /// other type returns an empty string, so callers can see either null or "" for no EID.
        /// </summary>
        public static string MapNaitOnlyEid(this HoldingPenEventModel holdingPenEvent) => holdingPenEvent.EventType switch
        {
            HoldingPenEventType.NaitOnlyRegister or HoldingPenEventType.NaitOnlyRemoval or HoldingPenEventType.NaitOnlyFeederCalf => JsonConvert
                .DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData).TryGetValue("Eid", out object eid) && eid != null ? eid.ToString()
                : null,
            _ => ""
        };

        /// <summary>
        /// Overlays an edited NAIT-only event on its stored DTO, in the same way as
        /// MapAnimalEventDataRaw. EventId and Eid are set after CopyValuesFromEvent, so they win
        /// over anything the copy wrote. Eid comes from the first associated EID: it is null if the
        /// list is null, and First throws if the list is empty.
        /// </summary>
        public static NaitOnlyDTO MapNaitOnlyEventDataRaw(this HoldingPenEvent holdingPenEvent,
            NaitOnlyEvent animalEvent)
        {
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    var naitOnlyRegisterDTO = JsonConvert.DeserializeObject<NaitOnlyRegisterDTO>(holdingPenEvent.EventData);
                    naitOnlyRegisterDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<NaitOnlyRegisterEvent>(animalEvent));
                    naitOnlyRegisterDTO.EventId = holdingPenEvent.Id;
                    naitOnlyRegisterDTO.Eid = animalEvent.AssociatedEids?.First().EID;
                    return naitOnlyRegisterDTO;
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    var naitOnlyRemovalDTO = JsonConvert.DeserializeObject<NaitOnlyRemovalDTO>(holdingPenEvent.EventData);
                    naitOnlyRemovalDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<NaitOnlyRemovalEvent>(animalEvent));
                    naitOnlyRemovalDTO.EventId = holdingPenEvent.Id;
                    naitOnlyRemovalDTO.Eid = animalEvent.AssociatedEids?.First().EID;
                    return naitOnlyRemovalDTO;
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    var naitOnlyFeederCalfDTO = JsonConvert.DeserializeObject<NaitOnlyFeederCalfDTO>(holdingPenEvent.EventData);
                    naitOnlyFeederCalfDTO.CopyValuesFromEvent(AutoMapper.Mapper.Map<NaitOnlyFeederCalfEvent>(animalEvent));
                    naitOnlyFeederCalfDTO.EventId = holdingPenEvent.Id;
                    naitOnlyFeederCalfDTO.Eid = animalEvent.AssociatedEids?.First().EID;
                    return naitOnlyFeederCalfDTO;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes an edited NAIT-only event back to its holding-pen record. Unlike the animal-event
        /// path, AnimalKey is not touched. Landing page types outside the three cases are ignored.
        /// Each case casts with as, so naitOnlyEvent must be the concrete type that matches the
        /// landing page type.
        /// </summary>
        public static void UpdateWithChangesFromNaitOnlyEvent(this HoldingPenEvent holdingPenEvent, NaitOnlyEvent naitOnlyEvent)
        {
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    var naitOnlyRegisterEvent = naitOnlyEvent as NaitOnlyRegisterEvent;
                    // BirthDate is converted to UTC before UpdateData and serialization, so the
                    // stored data carries the UTC value.
                    naitOnlyRegisterEvent.Data.BirthDate = naitOnlyRegisterEvent.Data.BirthDate?.ToUniversalTime();
                    naitOnlyRegisterEvent.UpdateData();
                    holdingPenEvent.EventData = JsonConvert.SerializeObject(holdingPenEvent.MapNaitOnlyEventDataRaw(naitOnlyRegisterEvent));
                    // A present birth date becomes the record's Date. Converting it to UTC again
                    // leaves the value unchanged, and the cast gives an offset of zero. Without a
                    // birth date, the event date in local time is used, as in the other cases.
                    holdingPenEvent.Date = naitOnlyRegisterEvent.Data.BirthDate == null ? naitOnlyEvent.EventDate.ToLocalTime() : (DateTimeOffset)naitOnlyRegisterEvent.Data.BirthDate.Value.ToUniversalTime();
                    break;
                
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    var naitOnlyRemovalEvent = naitOnlyEvent as NaitOnlyRemovalEvent;
                    naitOnlyRemovalEvent.UpdateData();
                    holdingPenEvent.EventData = JsonConvert.SerializeObject(holdingPenEvent.MapNaitOnlyEventDataRaw(naitOnlyRemovalEvent));
                    holdingPenEvent.Date = naitOnlyEvent.EventDate.ToLocalTime();
                    break;
                
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    var naitOnlyFeederCalfEvent = naitOnlyEvent as NaitOnlyFeederCalfEvent;
                    naitOnlyFeederCalfEvent.UpdateData();
                    holdingPenEvent.EventData = JsonConvert.SerializeObject(holdingPenEvent.MapNaitOnlyEventDataRaw(naitOnlyFeederCalfEvent));
                    holdingPenEvent.Date = naitOnlyEvent.EventDate.ToLocalTime();
                    break;
            }
        }
    }
}
