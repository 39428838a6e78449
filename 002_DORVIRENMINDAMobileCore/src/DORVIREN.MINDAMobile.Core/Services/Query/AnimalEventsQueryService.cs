/*
 * Stores events of every type in the one AnimalEvent table and hands them back as their own
 * classes. Rows are read, given their AssociatedCow rows by WithAnimals, then converted by ToType
 * or ToEventType. Each public method that touches the database does so under the shared lock
 * through QueryServiceLocker, directly or through a helper, and multi-row writes run in a
 * transaction. WithAnimals, SaveAsReady and DeleteRow take no lock themselves and are only called
 * inside one. Events move from ReadyForUpload or Pending into an editing status by
 * BeginEditForEvents, and back by UpdateUnsentEvent, CancelUnsentEdit or
 * ChangeEditingToUploadable; Uploading returns to ReadyForUpload through ChangeUploadingToReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// The events recorded on the device (one AnimalEvent table for every event type, the event's data kept as JSON)
    /// with the animals they are for, from recording through editing to upload.
    /// </summary>
    public class AnimalEventsQueryService : QueryServiceBase<AnimalEvent>
    {
        /// <summary>
        /// The four types GetAllHealthEvents reads; each row still becomes its own class through
        /// ToEventType.
        /// </summary>
        private static readonly EventType[] HealthEventTypes =
            { EventType.HealthRecord, EventType.CompleteHealthPlan, EventType.AddDose, EventType.GiveDose };

        public AnimalEventsQueryService() : base(null, new object())
        {
        }

        /// <summary>
        /// contextLock is the object passed to QueryServiceLocker around each call; the
        /// parameterless constructor has no connection and a lock of its own.
        /// </summary>
        public AnimalEventsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        #region Reading

        public virtual T GetEventById<T>(Guid id) where T : AnimalEvent, new()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var row = _connection.Find<AnimalEvent>(id);
                // A missing id gives null. Otherwise the row becomes T whatever its stored
                // EventType, so the caller must ask for the matching class.
                return row == null ? null : WithAnimals(new List<AnimalEvent> { row }).Select(ToType<T>).First();
            }
        }

        public virtual List<CalvingEvent> GetAllCalvingEvents(string animalGroupBPNumber) => GetAllOfType<CalvingEvent>(animalGroupBPNumber, EventType.Calving);

        /// <summary>
        /// DIY and natural matings both map to MatingEvent, so both type ids are read in one query.
        /// </summary>
        public virtual List<MatingEvent> GetAllMatingEvents(string animalGroupBPNumber) => GetAllOfType<MatingEvent>(animalGroupBPNumber, EventType.DIYMating, EventType.NaturalMating);

        public virtual List<HeatEvent> GetAllHeatEvents(string animalGroupBPNumber) => GetAllOfType<HeatEvent>(animalGroupBPNumber, EventType.Heat);

        public virtual List<PregnancyDiagnosisEvent> GetAllPregnancyDiagnosisEvents(string animalGroupBPNumber) => GetAllOfType<PregnancyDiagnosisEvent>(animalGroupBPNumber, EventType.PregnancyDiagnosis);

        public virtual List<RemovalEvent> GetAllRemovalEvents(string animalGroupBPNumber) => GetAllOfType<RemovalEvent>(animalGroupBPNumber, EventType.Removal);

        public virtual List<NaitMovementEvent> GetAllNaitMovementEvents(string animalGroupBPNumber) => GetAllOfType<NaitMovementEvent>(animalGroupBPNumber, EventType.NaitMovement);

        public virtual List<BodyConditionScoreEvent> GetAllBodyConditionScoreEvents(string animalGroupBPNumber) => GetAllOfType<BodyConditionScoreEvent>(animalGroupBPNumber, EventType.BodyConditionScore);

        public virtual List<LiveweightEvent> GetAllLiveweightEvents(string animalGroupBPNumber) => GetAllOfType<LiveweightEvent>(animalGroupBPNumber, EventType.Liveweight);

        public virtual List<DryOffEvent> GetAllDryOffEvents(string animalGroupBPNumber) => GetAllOfType<DryOffEvent>(animalGroupBPNumber, EventType.DryOff);

        public virtual List<AssignEidEvent> GetAllAssignEidEvents(string animalGroupBPNumber) => GetAllOfType<AssignEidEvent>(animalGroupBPNumber, EventType.AssignEid);

        /// <summary>The tag events of the herd, leaving out <paramref name="excludeEventId"/> (the one being edited).</summary>
        public virtual List<TagEvent> GetAllTagEvents(string animalGroupBPNumber, Guid? excludeEventId = null)
        {
            // A null excludeEventId never equals an event's id, so nothing is left out; the
            // exclusion runs after every tag event has been read.
            return GetAllOfType<TagEvent>(animalGroupBPNumber, EventType.Tag).Where(x => x.Id != excludeEventId).ToList();
        }

        /// <summary>The herd's health records, health plan completions and doses, each as its own event type.</summary>
        public virtual List<AnimalEvent> GetAllHealthEvents(string animalGroupBPNumber)
        {
            // Type ids are compared as ints because the table holds EventTypeId; the list's
            // Contains becomes an IN filter in the query.
            var typeIds = HealthEventTypes.Select(x => (int)x).ToList();
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var rows = _connection.Table<AnimalEvent>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && typeIds.Contains(x.EventTypeId))
                    .ToList();
                // ToEventType, unlike ToType, gives each row the class of its own type, so the
                // list mixes HealthEvent, CompleteHealthPlanEvent, AddDoseEvent and GiveDoseEvent.
                return WithAnimals(rows).Select(ToEventType).ToList();
            }
        }

        /// <summary>The most recent tag events of the herd, newest first.</summary>
        public virtual List<TagEvent> GetRecentTagEvents(string animalGroupBPNumber, int count)
        {
            // Ties on EventDate fall back to CreatedDate; a count above the number of tag events
            // returns them all.
            return GetAllTagEvents(animalGroupBPNumber).OrderByDescending(x => x.EventDate).ThenByDescending(x => x.CreatedDate).Take(count).ToList();
        }

        /// <summary>The removal reasons last used for removals of <paramref name="removalType"/>, most recent first.</summary>
        public virtual List<RemovalReason> GetRecentRemovalReasons(string animalGroupBPNumber, RemovalType removalType, int count)
        {
            // Codes come newest first, with repeats dropped after their first appearance. Example:
            // removals created newest to oldest with codes A, B, A, C and a count of 2 give A, B.
            // Removals without a code, or of another removal type, are skipped.
            var codes = GetAllRemovalEvents(animalGroupBPNumber)
                .Where(x => x.Data.RemovalType == removalType && !string.IsNullOrEmpty(x.Data.ReasonCode))
                .OrderByDescending(x => x.CreatedDate)
                .Select(x => x.Data.ReasonCode)
                .Distinct()
                .Take(count)
                .ToList();

            using (new QueryServiceLocker(_lock, ToString()))
            {
                var reasons = _connection.Table<RemovalReason>().Where(x => codes.Contains(x.Code)).ToList();
                // The reasons are read in one query, then put back into the order of codes. A code
                // with no RemovalReason row is dropped, so fewer than count may come back.
                return codes.Select(code => reasons.FirstOrDefault(r => r.Code == code)).Where(r => r != null).ToList();
            }
        }

        /// <summary>The events of <typeparamref name="T"/> linked to each of <paramref name="eventIds"/> (a dry off and its treatment), by that id.</summary>
        public virtual Dictionary<Guid, T> GetLinkedEvents<T>(IEnumerable<Guid> eventIds) where T : AnimalEvent, new()
        {
            var result = new Dictionary<Guid, T>();
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Repeated ids are dropped and the rest are sent 250 at a time, each batch in its
                // own query.
                foreach (var batch in eventIds.Distinct().Batch(250))
                {
                    // The Guids are written into the SQL text as quoted strings, not passed as
                    // parameters.
                    var ids = string.Join(",", batch.Select(x => $"'{x}'"));
                    // Links are followed both ways, and LinkingEventId holds the id that was asked
                    // for. With a link from dry off D to treatment T, asking for D returns T under
                    // key D, and asking for T returns D under key T.
                    var linked = _connection.Query<EventIdWithLinkedEvent>($@"
                        SELECT e.*, l.{nameof(EventLink.FromEventId)} AS {nameof(EventIdWithLinkedEvent.LinkingEventId)}
                        FROM {nameof(EventLink)} l JOIN {nameof(AnimalEvent)} e ON e.{nameof(AnimalEvent.Id)} = l.{nameof(EventLink.ToEventId)}
                        WHERE l.{nameof(EventLink.FromEventId)} IN ({ids})
                        UNION ALL
                        SELECT e.*, l.{nameof(EventLink.ToEventId)} AS {nameof(EventIdWithLinkedEvent.LinkingEventId)}
                        FROM {nameof(EventLink)} l JOIN {nameof(AnimalEvent)} e ON e.{nameof(AnimalEvent.Id)} = l.{nameof(EventLink.FromEventId)}
                        WHERE l.{nameof(EventLink.ToEventId)} IN ({ids})");

                    // WithAnimals keeps the list and its order, so typed[i] is the event of
                    // linked[i].
                    var typed = WithAnimals(linked.Cast<AnimalEvent>().ToList()).Select(ToEventType).ToList();
                    for (var i = 0; i < linked.Count; i++)
                    {
                        // Linked events of another class are skipped; if one id has several linked
                        // events of T, the last one read wins.
                        if (typed[i] is T match)
                        {
                            result[linked[i].LinkingEventId] = match;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Gives each event the type its <see cref="AnimalEvent.EventType"/> says (events read back from a saved batch).</summary>
        public virtual List<T> MapAnimalEventsToEventType<T>(IEnumerable<AnimalEvent> events) where T : AnimalEvent, new()
        {
            // Events already of T are kept as they are; the rest are converted with ToType,
            // whatever their EventType.
            return events.Select(x => x as T ?? ToType<T>(x)).ToList();
        }

        /// <summary>An event of the same type for the animal within <paramref name="daysTolerance"/> days of <paramref name="currentEvent"/>.</summary>
        public virtual AnimalEvent FindDuplicateEvent(AnimalEvent currentEvent, int animalKey, int? daysTolerance)
        {
            // No tolerance means no duplicate check.
            if (!daysTolerance.HasValue)
            {
                return null;
            }

            // The window is inclusive and keeps the time of day. An event at 10:00 on the 10th
            // with a tolerance of 3 spans 10:00 on the 7th to 10:00 on the 13th.
            var from = currentEvent.EventDate.AddDays(-daysTolerance.Value);
            var to = currentEvent.EventDate.AddDays(daysTolerance.Value);
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The animal's event ids come from its AssociatedCow rows. Type and date are
                // filtered in SQL and the animal's ids in memory, leaving out the event itself;
                // the newest match is returned as its own class.
                var eventIds = _connection.Table<AssociatedCow>().Where(x => x.AnimalKey == animalKey).Select(x => x.EventID).ToList();
                var row = _connection.Table<AnimalEvent>()
                    .Where(x => x.EventTypeId == currentEvent.EventTypeId && x.Id != currentEvent.Id && x.EventDate >= from && x.EventDate <= to)
                    .ToList()
                    .Where(x => eventIds.Contains(x.Id))
                    .OrderByDescending(x => x.EventDate)
                    .FirstOrDefault();
                return row == null ? null : WithAnimals(new List<AnimalEvent> { row }).Select(ToEventType).First();
            }
        }

        /// <summary>The events of the type still to be uploaded (being edited, ready, or uploading).</summary>
        public virtual int GetUnsentEventCount(string animalGroupBPNumber, EventType eventType)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Rows of the herd and type are read, then IsUnsent is applied to each status in
                // memory.
                return _connection.Table<AnimalEvent>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.EventTypeId == (int)eventType)
                    .ToList()
                    .Count(x => x.Status.IsUnsent());
            }
        }

        /// <summary>The events ready for upload, each as its own type; with <paramref name="maxModifiedTime"/>, only those not changed since.</summary>
        public virtual List<AnimalEvent> GetAllUnsent(DateTime? maxModifiedTime)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only ReadyForUpload rows are taken, and a row with no LastModifiedTime is always
                // included. A row changed after the cutoff waits: a cutoff of 10:00 takes an event
                // modified at 09:59 but not one modified at 10:05.
                var rows = _connection.Table<AnimalEvent>().Where(x => x.Status == EventStatus.ReadyForUpload).ToList()
                    .Where(x => maxModifiedTime == null || x.LastModifiedTime == null || x.LastModifiedTime <= maxModifiedTime)
                    .ToList();
                return WithAnimals(rows).Select(ToEventType).ToList();
            }
        }

        /// <summary>Of <paramref name="eids"/>, those already given to an animal by an assign-EID event not yet uploaded.</summary>
        public virtual List<string> CheckForAssignEidEventsWithEids(string animalGroupBPNumber, List<string> eids)
        {
            // Only unsent assign events count, and both sides are compared after
            // DomainHelper.SanitiseEid.
            var used = GetAllOfType<AssignEidEvent>(animalGroupBPNumber, EventType.AssignEid)
                .Where(x => x.Status.IsUnsent())
                .Select(x => DomainHelper.SanitiseEid(x.Data.Eid))
                .ToHashSet();
            // Returns the caller's strings as given, in their order and with repeats kept.
            return eids.Where(x => used.Contains(DomainHelper.SanitiseEid(x))).ToList();
        }

        public virtual List<AssignEidEvent> GetAssignEidEventsWithNewEid(string animalGroupBPNumber, string eid)
        {
            // Unlike CheckForAssignEidEventsWithEids, events of any status match, uploaded ones
            // included.
            var search = DomainHelper.SanitiseEid(eid);
            return GetAllOfType<AssignEidEvent>(animalGroupBPNumber, EventType.AssignEid)
                .Where(x => DomainHelper.SanitiseEid(x.Data.Eid) == search)
                .ToList();
        }

        #endregion

        #region Recording and editing

        /// <summary>Saves a finished event, ready for upload, with its animals (and a dry off's treatment).</summary>
        public virtual void CompleteEvent(AnimalEvent animalEvent)
        {
            CompleteEvents(new[] { animalEvent });
        }

        public virtual void CompleteEvents(IEnumerable<AnimalEvent> animalEvents)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // One transaction covers the batch, so an exception leaves none of its events
                // saved.
                _connection.RunInTransaction(() =>
                {
                    foreach (var animalEvent in animalEvents)
                    {
                        SaveAsReady(animalEvent, EventStatus.ReadyForUpload);
                    }
                });
            }
        }

        public virtual void AddAssociatedCow(AssociatedCow associatedCow)
        {
            AddAssociatedCows(new[] { associatedCow });
        }

        public virtual void AddAssociatedCows(IEnumerable<AssociatedCow> associatedCows)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var cow in associatedCows)
                    {
                        // Rows without an id get a new Guid before saving, so they don't all share
                        // Guid.Empty; the caller's objects keep the new ids.
                        if (cow.Id == Guid.Empty)
                        {
                            cow.Id = Guid.NewGuid();
                        }
                        _connection.InsertOrReplace(cow);
                    }
                });
            }
        }

        public virtual void UpdateAssociatedCow(AssociatedCow associatedCow)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Update(associatedCow);
            }
        }

        public virtual void UpdateAssociatedCows(IEnumerable<AssociatedCow> associatedCows)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Update and UpdateAll change existing rows only; new cows go through
                // AddAssociatedCows.
                _connection.UpdateAll(associatedCows.ToList());
            }
        }

        /// <summary>Saves the event row (not its animals).</summary>
        public override void Update(AnimalEvent animalEvent)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // UpdateData comes first so the stored DataRaw matches the event's Data;
                // IsUnsentEventDirty relies on the same call.
                animalEvent.UpdateData();
                animalEvent.LastModifiedTime = DateTime.Now;
                // Saved with the AnimalEvent mapping, so every subclass lands in the one table.
                _connection.InsertOrReplace(animalEvent, typeof(AnimalEvent));
            }
        }

        /// <summary>
        /// Unlike Update, LastModifiedTime is left as it was, so the cutoff in GetAllUnsent treats
        /// these events as unchanged.
        /// </summary>
        public virtual void UpdateAll(IEnumerable<AnimalEvent> animalEvents)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var animalEvent in animalEvents)
                    {
                        animalEvent.UpdateData();
                        _connection.InsertOrReplace(animalEvent, typeof(AnimalEvent));
                    }
                });
            }
        }

        /// <summary>Takes events already saved back into editing, so they are not uploaded while the user changes them.</summary>
        public virtual void BeginEditForEvents(IEnumerable<AnimalEvent> animalEvents)
        {
            // Nulls are skipped. The database statuses change first, then the caller's objects get
            // the same statuses so they match what is saved.
            var ids = animalEvents.Where(x => x != null).Select(x => x.Id).ToList();
            // ReadyForUpload becomes EditingUnsent and Pending becomes PendingEditingUnsent; any
            // other status, such as Uploaded, stays as it is.
            SetStatuses(ids, status => status switch
            {
                EventStatus.ReadyForUpload => EventStatus.EditingUnsent,
                EventStatus.Pending => EventStatus.PendingEditingUnsent,
                _ => status
            });
            foreach (var animalEvent in animalEvents.Where(x => x != null))
            {
                animalEvent.Status = animalEvent.Status == EventStatus.ReadyForUpload ? EventStatus.EditingUnsent
                    : animalEvent.Status == EventStatus.Pending ? EventStatus.PendingEditingUnsent : animalEvent.Status;
            }
        }

        /// <summary>Whether the event differs from what is saved: its date, its data or its animals.</summary>
        public virtual bool IsUnsentEventDirty(AnimalEvent animalEvent)
        {
            return IsUnsentEventDirty(new[] { animalEvent }, new List<Guid> { animalEvent.Id });
        }

        /// <summary>Whether the events of an edited batch differ from the saved events they started from.</summary>
        public virtual bool IsUnsentEventDirty(IEnumerable<AnimalEvent> animalEvents, List<Guid> originalEditableEventIds)
        {
            var events = animalEvents.ToList();
            var original = originalEditableEventIds ?? new List<Guid>();
            // A changed set of ids counts as dirty without reading the database, e.g. a batch that
            // began as A and B and now holds only A.
            if (events.Count != original.Count || events.Any(x => !original.Contains(x.Id)))
            {
                return true;
            }

            using (new QueryServiceLocker(_lock, ToString()))
            {
                foreach (var animalEvent in events)
                {
                    // UpdateData refreshes DataRaw from the edited Data before the text is
                    // compared with the saved row.
                    animalEvent.UpdateData();
                    var saved = _connection.Query<EventForDirtyCheck>(
                        $"SELECT {nameof(AnimalEvent.Id)}, {nameof(AnimalEvent.EventDate)}, {nameof(AnimalEvent.DataRaw)} FROM {nameof(AnimalEvent)} WHERE {nameof(AnimalEvent.Id)} = ?",
                        animalEvent.Id).FirstOrDefault();
                    // An event with no saved row counts as changed.
                    if (saved == null || saved.EventDate != animalEvent.EventDate || saved.DataRaw != animalEvent.DataRaw)
                    {
                        return true;
                    }

                    var savedAnimals = _connection.Table<AssociatedCow>().Where(x => x.EventID == animalEvent.Id).Select(x => x.AnimalKey).ToList();
                    var animals = (animalEvent.AssociatedAnimals ?? new List<AssociatedCow>()).Select(x => x.AnimalKey).ToList();
                    // Animal keys are compared after sorting, so order does not matter but counts
                    // do: 5, 7 equals 7, 5, while 5, 5 differs from 5.
                    if (!savedAnimals.OrderBy(x => x).SequenceEqual(animals.OrderBy(x => x)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Saves an edited event in place of the saved one, back on its way to upload.</summary>
        public virtual void UpdateUnsentEvent(AnimalEvent animalEvent)
        {
            UpdateUnsentEvent(new[] { animalEvent }, new List<Guid> { animalEvent.Id });
        }

        /// <summary>Saves an edited batch in place of the events it started from; those no longer in it are deleted.</summary>
        public virtual void UpdateUnsentEvent(IEnumerable<AnimalEvent> animalEvents, List<Guid> originalEditableEventIds)
        {
            var events = animalEvents.ToList();
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Ids the batch started with but no longer holds are deleted with their
                    // animals and links; e.g. started A, B, C and now A, C deletes B.
                    foreach (var removedId in (originalEditableEventIds ?? new List<Guid>()).Except(events.Select(x => x.Id)))
                    {
                        DeleteRow(removedId);
                    }

                    foreach (var animalEvent in events)
                    {
                        var saved = _connection.Find<AnimalEvent>(animalEvent.Id);
                        // A pending status on either the saved row or the edited event keeps the
                        // event Pending, as SaveTemporaryTag saved it; everything else goes back
                        // to ReadyForUpload.
                        var pending = saved?.Status == EventStatus.PendingEditingUnsent || saved?.Status == EventStatus.Pending ||
                                      animalEvent.Status == EventStatus.PendingEditingUnsent || animalEvent.Status == EventStatus.Pending;
                        // The old animal rows go first, so animals taken off the event don't stay;
                        // SaveAsReady then writes the current ones.
                        _connection.Table<AssociatedCow>().Delete(x => x.EventID == animalEvent.Id);
                        SaveAsReady(animalEvent, pending ? EventStatus.Pending : EventStatus.ReadyForUpload);
                    }
                });
            }
        }

        /// <summary>Gives up editing: the saved event goes back on its way to upload unchanged.</summary>
        public virtual void CancelUnsentEdit(AnimalEvent animalEvent)
        {
            CancelUnsentEdit(new List<Guid> { animalEvent.Id });
        }

        public virtual void CancelUnsentEdit(List<Guid> originalEditableEventIds)
        {
            // The reverse of BeginEditForEvents: EditingUnsent returns to ReadyForUpload and
            // PendingEditingUnsent to Pending; only statuses change here.
            SetStatuses(originalEditableEventIds ?? new List<Guid>(), status => status switch
            {
                EventStatus.EditingUnsent => EventStatus.ReadyForUpload,
                EventStatus.PendingEditingUnsent => EventStatus.Pending,
                _ => status
            });
        }

        /// <summary>Events left in editing (the app stopped part way) go back on their way to upload.</summary>
        public virtual void ChangeEditingToUploadable()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Both editing statuses are reset, with the pending kind going back to Pending.
                _connection.ChangeStatus<AnimalEvent>(EventStatus.EditingUnsent, EventStatus.ReadyForUpload);
                _connection.ChangeStatus<AnimalEvent>(EventStatus.PendingEditingUnsent, EventStatus.Pending);
            }
        }

        /// <summary>Events caught uploading when the upload stopped go back to ready; returns how many.</summary>
        public virtual int ChangeUploadingToReady()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // AssociatedCow rows carry a status too and are reset with the events; the count
                // returned is of events only.
                _connection.ChangeStatus<AssociatedCow>(EventStatus.Uploading, EventStatus.ReadyForUpload);
                return _connection.ChangeStatus<AnimalEvent>(EventStatus.Uploading, EventStatus.ReadyForUpload);
            }
        }

        #endregion

        #region Deleting

        /// <summary>Deletes an event with its animals and links; a temporary tag MINDA has is also deleted there on the next upload.</summary>
        public override void Delete(AnimalEvent animalEvent)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // A calving with a TemporaryTagUploadedDate leaves a TemporaryTagDeletion row
                    // under the event's id, which GetTemporaryTagDeletions reads back.
                    if (animalEvent is CalvingEvent calving && calving.Data.TemporaryTagUploadedDate != null)
                    {
                        _connection.InsertOrReplace(new TemporaryTagDeletion
                        {
                            Id = calving.Id,
                            AnimalGroupBPNumber = calving.AnimalGroupBPNumber,
                            DeletedDate = DateTime.Now
                        });
                    }
                    // Runs in the same transaction as the deletion record, so one is not saved
                    // without the other.
                    DeleteRow(animalEvent.Id);
                });
            }
        }

        public virtual void DeleteEvents(IEnumerable<Guid> eventIds)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // A null list deletes nothing.
                    foreach (var id in eventIds ?? Enumerable.Empty<Guid>())
                    {
                        DeleteRow(id);
                    }
                });
            }
        }

        /// <summary>Clears out events uploaded before <paramref name="date"/>.</summary>
        public virtual void DeleteSentEventsBeforeDate(DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Status is filtered in the query and the date in memory; uploaded events with no
                // UploadedDate are kept.
                var ids = _connection.Table<AnimalEvent>()
                    .Where(x => x.Status == EventStatus.Uploaded)
                    .ToList()
                    .Where(x => x.UploadedDate != null && x.UploadedDate < date)
                    .Select(x => x.Id)
                    .ToList();
                // Every delete runs in one transaction.
                _connection.RunInTransaction(() => ids.ForEach(DeleteRow));
            }
        }

        #endregion

        #region Temporary tags

        /// <summary>The calvings whose calf has a temporary tag still to be resolved (of one herd, or of all).</summary>
        public virtual List<CalvingEvent> GetTempTagCalvingEvents(string animalGroupBPNumber = null)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Takes calvings still Pending, including those being edited; a null herd number
                // takes every herd.
                var rows = _connection.Table<AnimalEvent>()
                    .Where(x => x.EventTypeId == (int)EventType.Calving &&
                                (x.Status == EventStatus.Pending || x.Status == EventStatus.PendingEditingUnsent))
                    .ToList()
                    .Where(x => animalGroupBPNumber == null || x.AnimalGroupBPNumber == animalGroupBPNumber)
                    .ToList();
                // Only calvings with a non-empty alphanumeric temporary tag id are returned.
                return WithAnimals(rows).Select(ToType<CalvingEvent>)
                    .Where(x => !string.IsNullOrEmpty(x.Data.TemporaryTagIdAlphanumeric))
                    .ToList();
            }
        }

        /// <summary>Saves a temporary-tag calving downloaded from MINDA.</summary>
        public virtual void SaveTemporaryTag(CalvingEvent temporaryTag)
        {
            // Forcing the type makes the row read back as a calving. It is saved as Pending, which
            // GetTempTagCalvingEvents looks for.
            temporaryTag.EventType = EventType.Calving;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() => SaveAsReady(temporaryTag, EventStatus.Pending));
            }
        }

        public virtual void UpdateTemporaryTag(CalvingEvent temporaryTag)
        {
            // Goes through Update, so LastModifiedTime is set to now.
            Update(temporaryTag);
        }

        /// <summary>Records that MINDA has the temporary tags (uploaded at <paramref name="uploadedDate"/>).</summary>
        public virtual void SetTempTagStatusUploaded(List<CalvingEvent> temporaryTags, DateTime uploadedDate)
        {
            foreach (var temporaryTag in temporaryTags)
            {
                temporaryTag.Data.TemporaryTagUploadedDate = uploadedDate;
            }
            // Saved through UpdateAll in one transaction.
            UpdateAll(temporaryTags);
        }

        /// <summary>Deletes temporary tags MINDA no longer has.</summary>
        public virtual void DeleteTemporaryTags(List<Guid> eventIds)
        {
            // Goes through DeleteEvents, which, unlike Delete, writes no TemporaryTagDeletion.
            DeleteEvents(eventIds);
        }

        public virtual List<TemporaryTagDeletion> GetTemporaryTagDeletions()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<TemporaryTagDeletion>().ToList();
            }
        }

        public virtual void DeleteTemporaryTagDeletions(List<Guid> ids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Table<TemporaryTagDeletion>().Delete(x => ids.Contains(x.Id));
            }
        }

        #endregion

        /// <summary>Gives events saved before the LastModifiedTime column existed their created date as last modified.</summary>
        public virtual void MigrateLastModifiedTime()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Rows that already have a time are untouched, so running this again changes
                // nothing.
                _connection.Execute($"UPDATE {nameof(AnimalEvent)} SET {nameof(AnimalEvent.LastModifiedTime)} = {nameof(AnimalEvent.CreatedDate)} WHERE {nameof(AnimalEvent.LastModifiedTime)} IS NULL");
            }
        }

        #region Helpers

        /// <summary>
        /// Every row becomes T whatever its exact type id, so matings of both kinds become
        /// MatingEvent.
        /// </summary>
        private List<T> GetAllOfType<T>(string animalGroupBPNumber, params EventType[] eventTypes) where T : AnimalEvent, new()
        {
            var typeIds = eventTypes.Select(x => (int)x).ToList();
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var rows = _connection.Table<AnimalEvent>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && typeIds.Contains(x.EventTypeId))
                    .ToList();
                return WithAnimals(rows).Select(ToType<T>).ToList();
            }
        }

        /// <summary>Reads the animals of each event.</summary>
        private List<AnimalEvent> WithAnimals(List<AnimalEvent> rows)
        {
            // The AssociatedCow rows of all the events are read together and grouped by event id;
            // ReadForIds is given the ids and the filter to apply to a set of them.
            var lookup = _connection.ReadForIds<AssociatedCow, Guid>(rows.Select(x => x.Id), ids => x => ids.Contains(x.EventID))
                .ToLookup(x => x.EventID);
            foreach (var row in rows)
            {
                // An event with no animals gets an empty list, since a lookup returns an empty
                // group for a missing key.
                row.AssociatedAnimals = lookup[row.Id].ToList();
            }
            // Returns the same list in the same order, changed in place; GetLinkedEvents relies on
            // that order.
            return rows;
        }

        /// <summary>Saves an event and its animals with the given status; a dry off's treatment is saved and linked to it.</summary>
        private void SaveAsReady(AnimalEvent animalEvent, EventStatus status)
        {
            // CreatedDate is set only once, so re-saving an edited event keeps its first date.
            if (animalEvent.CreatedDate == default)
            {
                animalEvent.CreatedDate = DateTime.Now;
            }
            animalEvent.Status = status;
            animalEvent.LastModifiedTime = DateTime.Now;
            // UpdateData before the insert keeps DataRaw in step with Data.
            animalEvent.UpdateData();
            _connection.InsertOrReplace(animalEvent, typeof(AnimalEvent));

            // Each animal row takes the event's id and status. Existing animal rows are not
            // removed here, which is why UpdateUnsentEvent deletes them first.
            foreach (var cow in animalEvent.AssociatedAnimals ?? new List<AssociatedCow>())
            {
                if (cow.Id == Guid.Empty)
                {
                    cow.Id = Guid.NewGuid();
                }
                cow.EventID = animalEvent.Id;
                cow.Status = status;
                _connection.InsertOrReplace(cow);
            }

            if (animalEvent is DryOffEvent dryOff && dryOff.Treatment != null)
            {
                // With no animals of its own, the treatment gets a new AssociatedCow built from
                // each dried-off animal, each with a new id.
                if (dryOff.Treatment.AssociatedAnimals == null || !dryOff.Treatment.AssociatedAnimals.Any())
                {
                    // The treatment is for the animals dried off.
                    dryOff.Treatment.AssociatedAnimals = dryOff.AssociatedAnimals.Select(x => new AssociatedCow(x) { Id = Guid.NewGuid() }).ToList();
                }
                // Saved with the dry off's status, in the same transaction.
                SaveAsReady(dryOff.Treatment, status);
                // The dry off's old link is removed first, so it keeps one link only, to the
                // current treatment.
                _connection.Table<EventLink>().Delete(x => x.FromEventId == dryOff.Id);
                _connection.Insert(new EventLink { FromEventId = dryOff.Id, ToEventId = dryOff.Treatment.Id });
            }
        }

        private void SetStatuses(IEnumerable<Guid> eventIds, Func<EventStatus, EventStatus> change)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var id in eventIds)
                    {
                        var row = _connection.Find<AnimalEvent>(id);
                        // Missing rows and rows the change leaves alone are skipped, so
                        // LastModifiedTime moves only when the status does.
                        if (row == null || change(row.Status) == row.Status)
                        {
                            continue;
                        }

                        row.Status = change(row.Status);
                        row.LastModifiedTime = DateTime.Now;
                        _connection.Update(row);
                    }
                });
            }
        }

        /// <summary>
        /// Animal rows and links in either direction go before the event row; the caller supplies
        /// the lock and the transaction.
        /// </summary>
        private void DeleteRow(Guid eventId)
        {
            _connection.Table<AssociatedCow>().Delete(x => x.EventID == eventId);
            _connection.Table<EventLink>().Delete(x => x.FromEventId == eventId || x.ToEventId == eventId);
            _connection.Delete<AnimalEvent>(eventId);
        }

        /// <summary>The event as the type its EventType says.</summary>
        private static AnimalEvent ToEventType(AnimalEvent row)
        {
            switch (row.EventType)
            {
                case EventType.DIYMating:
                case EventType.NaturalMating:
                    return ToType<MatingEvent>(row);
                case EventType.Heat:
                    return ToType<HeatEvent>(row);
                case EventType.HealthRecord:
                    return ToType<HealthEvent>(row);
                case EventType.Calving:
                    return ToType<CalvingEvent>(row);
                case EventType.CompleteHealthPlan:
                    return ToType<CompleteHealthPlanEvent>(row);
                case EventType.AddDose:
                    return ToType<AddDoseEvent>(row);
                case EventType.GiveDose:
                    return ToType<GiveDoseEvent>(row);
                case EventType.PregnancyDiagnosis:
                    return ToType<PregnancyDiagnosisEvent>(row);
                case EventType.Removal:
                    return ToType<RemovalEvent>(row);
                case EventType.Tag:
                    return ToType<TagEvent>(row);
                case EventType.BodyConditionScore:
                    return ToType<BodyConditionScoreEvent>(row);
                case EventType.Liveweight:
                    return ToType<LiveweightEvent>(row);
                case EventType.NaitMovement:
                    return ToType<NaitMovementEvent>(row);
                case EventType.AssignEid:
                    return ToType<AssignEidEvent>(row);
                case EventType.DryOff:
                    return ToType<DryOffEvent>(row);
            }

            // An unknown type is logged and the row is returned as a plain AnimalEvent, which `is
            // T` checks such as the one in GetLinkedEvents then skip.
            LogHelper.Error(nameof(AnimalEventsQueryService), $"No event class for event type {row.EventTypeId}");
            return row;
        }

        private static T ToType<T>(AnimalEvent row) where T : AnimalEvent, new()
        {
            var typed = AsKind<T>(row);
            // Animals are copied over after AsKind, so the typed event keeps what WithAnimals
            // read.
            typed.AssociatedAnimals = row.AssociatedAnimals;
            return typed;
        }

        #endregion
    }
}
