using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// NAIT-only events (registrations, removals and feeder calves of animals not in MINDA) with the EIDs they are for.
    /// </summary>
    public class NaitOnlyQueryService : QueryServiceBase<NaitOnlyEvent>
    {
        /// <summary>
        /// Stores NAIT-only events in a single table for all kinds, along with the EID rows tied to
        /// each event by EventID, and moves them through their statuses. Saving goes through Save,
        /// which stamps the event's times and writes it as the base type. SaveWithEids adds the
        /// EIDs and a status inside one transaction. Reads load rows, attach their EIDs with
        /// WithEids, and turn each row into its typed class. Deleting always goes through
        /// DeleteRow, which removes an event's EIDs together with the event. Every call holds the
        /// lock that came with the connection.
        /// </summary>
        public NaitOnlyQueryService() : base(null, new object())
        {
        }

        public NaitOnlyQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        #region Events

        public virtual List<T> GetAllEventsOfType<T>(string animalGroupBPNumber, NaitOnlyType type) where T : NaitOnlyEvent, new()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The herd and type filters run in SQLite. Each matching row then becomes a T,
                // whatever class the caller asks for.
                var rows = _connection.Table<NaitOnlyEvent>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.EventTypeId == (int)type)
                    .ToList();
                return WithEids(rows).Select(ToType<T>).ToList();
            }
        }

        /// <summary>The events ready for upload, each as its own type; with <paramref name="maxModifiedTime"/>, only those not changed since.</summary>
        public virtual List<NaitOnlyEvent> GetAllUnsent(DateTime? maxModifiedTime)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only ReadyForUpload rows are read from SQLite. With a cut-off of 10:00, a row
                // changed at 10:05 is left out. Rows that were never stamped, and every ready row
                // when no cut-off is given, are included.
                var rows = _connection.Table<NaitOnlyEvent>().Where(x => x.Status == EventStatus.ReadyForUpload).ToList()
                    .Where(x => maxModifiedTime == null || x.LastModifiedTime == null || x.LastModifiedTime <= maxModifiedTime)
                    .ToList();
                // Each row becomes the class of its own EventType, so a mixed list can hold
                // registrations, removals and feeder calves.
                return WithEids(rows).Select(ToEventType).ToList();
            }
        }

        /// <summary>Saves the event row (not its EIDs).</summary>
        public override void Update(NaitOnlyEvent naitOnlyEvent)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // This goes through Save, so the modified time is restamped. The EID rows are not
                // touched.
                Save(naitOnlyEvent);
            }
        }

        public virtual void UpdateAll(IEnumerable<NaitOnlyEvent> naitOnlyEvents)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var naitOnlyEvent in naitOnlyEvents)
                    {
                        // Unlike Save, this does not stamp CreatedDate or LastModifiedTime. It
                        // only calls UpdateData and writes the row as the base type, all in one
                        // transaction.
                        naitOnlyEvent.UpdateData();
                        _connection.InsertOrReplace(naitOnlyEvent, typeof(NaitOnlyEvent));
                    }
                });
            }
        }

        public virtual void SetStatus(NaitOnlyEvent naitOnlyEvent, EventStatus status)
        {
            // The caller's object is updated as well, so it agrees with the row.
            naitOnlyEvent.Status = status;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only the status and the modified time are written. Other columns and the event's
                // EIDs keep their saved values. Column names come from nameof, so they follow the
                // property names. Values are passed as parameters.
                _connection.Execute($"UPDATE {nameof(NaitOnlyEvent)} SET {nameof(NaitOnlyEvent.Status)} = ?, {nameof(NaitOnlyEvent.LastModifiedTime)} = ? WHERE {nameof(NaitOnlyEvent.Id)} = ?",
                    status, DateTime.Now, naitOnlyEvent.Id);
            }
        }

        /// <summary>Saves a finished event, ready for upload, with its EIDs.</summary>
        public virtual void CompleteEvent(NaitOnlyEvent naitOnlyEvent)
        {
            SaveWithEids(naitOnlyEvent, EventStatus.ReadyForUpload);
        }

        /// <summary>Saves an edited event, back on its way to upload (or back to pending when MINDA holds it).</summary>
        public virtual void UpdateUnsentEvent(NaitOnlyEvent naitOnlyEvent)
        {
            // Example: an event in Pending or PendingEditingUnsent goes back to Pending. Any other
            // status, such as EditingUnsent, becomes ReadyForUpload.
            var pending = naitOnlyEvent.Status == EventStatus.Pending || naitOnlyEvent.Status == EventStatus.PendingEditingUnsent;
            SaveWithEids(naitOnlyEvent, pending ? EventStatus.Pending : EventStatus.ReadyForUpload);
        }

        /// <summary>
        /// Gives up editing: the event and its EIDs go back to how they were before; an event recovered from an unfinished
        /// batch that was never saved is dropped.
        /// </summary>
        public virtual void CancelUnsentEdit(NaitOnlyEvent naitOnlyEvent, NaitOnlyEvent originalEvent, bool isRecoveredBatch)
        {
            // No original means the event was never saved before this edit. For a recovered batch
            // it is deleted along with its EIDs. Otherwise nothing is written.
            if (originalEvent == null)
            {
                if (isRecoveredBatch)
                {
                    Delete(naitOnlyEvent);
                }
                return;
            }

            // The editing statuses go back to what they paused: EditingUnsent becomes
            // ReadyForUpload and PendingEditingUnsent becomes Pending. Any other status, for
            // example Uploaded, is kept.
            var status = originalEvent.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload
                : originalEvent.Status == EventStatus.PendingEditingUnsent ? EventStatus.Pending
                : originalEvent.Status;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // When the edit went to a separate copy, that copy and its EIDs are removed,
                    // so only the original row stays.
                    if (naitOnlyEvent.Id != originalEvent.Id)
                    {
                        DeleteRow(naitOnlyEvent.Id);
                    }
                    // The original's EID rows are cleared and then written again from
                    // originalEvent.AssociatedEids. This drops any EIDs the edit added and brings
                    // back any it removed.
                    _connection.Table<NaitOnlyAssociatedEid>().Delete(x => x.EventID == originalEvent.Id);
                    originalEvent.Status = status;
                    // Save stamps a new LastModifiedTime, so the restored event counts as changed
                    // now.
                    Save(originalEvent);
                    // A null EID list restores the event with no EIDs. Each EID is pointed back at
                    // the original's Id before it is written.
                    foreach (var eid in originalEvent.AssociatedEids ?? new List<NaitOnlyAssociatedEid>())
                    {
                        eid.EventID = originalEvent.Id;
                        _connection.InsertOrReplace(eid);
                    }
                });
            }
        }

        public override void Delete(NaitOnlyEvent naitOnlyEvent)
        {
            // This goes through DeleteEvents, so the event's EIDs are removed in the same
            // transaction.
            DeleteEvents(new List<Guid> { naitOnlyEvent.Id });
        }

        public virtual void DeleteEvents(List<Guid> eventIds)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // For each id, its EIDs are deleted first and then its event row. All of it is one
                // transaction, so a failure part way through deletes none of them.
                _connection.RunInTransaction(() => eventIds.ForEach(DeleteRow));
            }
        }

        /// <summary>Clears out events uploaded before <paramref name="date"/>.</summary>
        public virtual void DeleteSentEventsBeforeDate(DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only Uploaded events with an upload date strictly before the given date are kept
                // for deletion. An event uploaded exactly at that date, or with no upload date,
                // stays.
                var ids = _connection.Table<NaitOnlyEvent>().Where(x => x.Status == EventStatus.Uploaded).ToList()
                    .Where(x => x.UploadedDate != null && x.UploadedDate < date)
                    .Select(x => x.Id)
                    .ToList();
                _connection.RunInTransaction(() => ids.ForEach(DeleteRow));
            }
        }

        /// <summary>Events left in editing (the app stopped part way) go back on their way to upload.</summary>
        public virtual void ChangeEditingToUploadable()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The two mappings run one after the other. Events paused from ReadyForUpload go
                // back to it, and events paused from Pending go back to Pending.
                _connection.ChangeStatus<NaitOnlyEvent>(EventStatus.EditingUnsent, EventStatus.ReadyForUpload);
                _connection.ChangeStatus<NaitOnlyEvent>(EventStatus.PendingEditingUnsent, EventStatus.Pending);
            }
        }

        /// <summary>Events caught uploading when the upload stopped go back to ready; returns how many.</summary>
        public virtual int ChangeUploadingToReady()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The EID rows are reset as well as the events, so an event's EIDs are not left in
                // Uploading. The number returned is the one from the event-table call.
                _connection.ChangeStatus<NaitOnlyAssociatedEid>(EventStatus.Uploading, EventStatus.ReadyForUpload);
                return _connection.ChangeStatus<NaitOnlyEvent>(EventStatus.Uploading, EventStatus.ReadyForUpload);
            }
        }

        /// <summary>
        /// Tidies the herd's EIDs of a type against its events: EIDs of events no longer held go, and so do events uploaded
        /// before the herd's last download (MINDA's NAIT-only animals now have them) with their EIDs.
        /// </summary>
        public virtual void SyncNaitOnlyAssociatedEIDTableWithEventBucket(string animalGroupBPNumber, DateTime lastDownloaded, NaitOnlyType type)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // This reads all of the herd's events of this type, whatever their status,
                    // before anything is deleted.
                    var events = _connection.Table<NaitOnlyEvent>()
                        .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.EventTypeId == (int)type)
                        .ToList();
                    // Uploaded events with a date before the last download go, together with their
                    // EIDs. If the last download was at noon, an event uploaded at 11:00 is
                    // deleted and one uploaded at 13:00 stays.
                    events.Where(x => x.Status == EventStatus.Uploaded && x.UploadedDate != null && x.UploadedDate < lastDownloaded)
                        .ToList()
                        .ForEach(x => DeleteRow(x.Id));

                    // The id set still includes the events just deleted. Their EIDs were already
                    // removed by DeleteRow, so that does not change which orphans are found.
                    var eventIds = events.Select(x => x.Id).ToHashSet();
                    // Orphans are this herd's EIDs of this type whose EventID matches none of the
                    // events read above.
                    var orphans = _connection.Table<NaitOnlyAssociatedEid>()
                        .Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber && x.NaitOnlyType == type)
                        .ToList()
                        .Where(x => !eventIds.Contains(x.EventID))
                        .ToList();
                    orphans.ForEach(x => _connection.Delete<NaitOnlyAssociatedEid>(x.Id));
                });
            }
        }

        #endregion

        #region EIDs

        public virtual void AddAssociatedEid(NaitOnlyAssociatedEid associatedEid) => AddAssociatedEids(new[] { associatedEid });

        public virtual void AddAssociatedEids(IEnumerable<NaitOnlyAssociatedEid> associatedEids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var eid in associatedEids)
                    {
                        // A new entry arrives with an empty Id. Without a fresh Guid, every new
                        // entry would share the key Guid.Empty, and each InsertOrReplace would
                        // overwrite the one before it.
                        if (eid.Id == Guid.Empty)
                        {
                            eid.Id = Guid.NewGuid();
                        }
                        _connection.InsertOrReplace(eid);
                    }
                });
            }
        }

        public virtual void UpdateAssociatedEid(NaitOnlyAssociatedEid associatedEid) => UpdateAssociatedEids(new[] { associatedEid });

        public virtual void UpdateAssociatedEids(IEnumerable<NaitOnlyAssociatedEid> associatedEids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // UpdateAll rewrites rows that already exist by their Id. It assigns no new Ids,
                // so entries that were never saved are not added.
                _connection.UpdateAll(associatedEids.ToList());
            }
        }

        public virtual void DeleteAssociatedEids(IEnumerable<NaitOnlyAssociatedEid> associatedEids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Each EID is deleted by its Id, all in one transaction.
                _connection.RunInTransaction(() =>
                {
                    foreach (var eid in associatedEids)
                    {
                        _connection.Delete<NaitOnlyAssociatedEid>(eid.Id);
                    }
                });
            }
        }

        /// <summary>Gives a saved EID entry another EID (and birth or visual ID).</summary>
        public virtual void ReplaceAssociatedEid(NaitOnlyAssociatedEid associatedEid, string eid, string birthId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The saved row is read by Id and changed. The object passed in is used only for
                // its Id and keeps its old values. If no row exists, nothing changes.
                var saved = _connection.Find<NaitOnlyAssociatedEid>(associatedEid.Id);
                if (saved == null)
                {
                    return;
                }

                saved.EID = eid;
                saved.BirthId = birthId;
                // The replaced entry is marked as selected, so it counts as used in the EID
                // lookups below.
                saved.Selected = true;
                _connection.Update(saved);
            }
        }

        /// <summary>Puts back the EID a held (holding pen) registration or feeder calf had before it was edited.</summary>
        public virtual void RestoreAssociatedEid(NaitOnlyAssociatedEid edited, NaitOnlyAssociatedEid original)
        {
            // The original's EID and birth ID are written onto the saved row that has the edited
            // entry's Id.
            ReplaceAssociatedEid(edited, original.EID, original.BirthId);
        }

        /// <summary>Puts back the EID a held (holding pen) removal had before it was edited.</summary>
        public virtual void RestoreAssociatedEidForRemoval(NaitOnlyAssociatedEid edited, NaitOnlyAssociatedEid original)
        {
            // This does the same write as RestoreAssociatedEid, copying the original's EID and
            // birth ID onto the edited entry's saved row.
            ReplaceAssociatedEid(edited, original.EID, original.BirthId);
        }

        /// <summary>The EIDs used by the herd's events other than <paramref name="currentEventId"/> (so not offered again).</summary>
        public virtual List<string> GetAssociatedEidsUsedExcludingCurrent(string animalGroupBPNumber, Guid currentEventId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only selected EIDs that are not soft-deleted count. EIDs freed by
                // MarkAssociatedEidsForEventIdsDeleted can therefore be offered again.
                return _connection.Table<NaitOnlyAssociatedEid>()
                    .Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber && x.EventID != currentEventId && x.Selected && !x.SoftDeleted)
                    .Select(x => x.EID)
                    .ToList();
            }
        }

        /// <summary>The EIDs of the unsent event being edited.</summary>
        public virtual List<string> GetAssociatedEidsUsedByUnsent(string animalGroupBPNumber, Guid unsentEventId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Unlike the lookup above, this does not check SoftDeleted. Every selected EID of
                // the event is returned.
                return _connection.Table<NaitOnlyAssociatedEid>()
                    .Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber && x.EventID == unsentEventId && x.Selected)
                    .Select(x => x.EID)
                    .ToList();
            }
        }

        /// <summary>The EIDs of events deleted from MINDA's holding pen are free to use again.</summary>
        public virtual void MarkAssociatedEidsForEventIdsDeleted(IEnumerable<Guid> eventIds, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var id in eventIds)
                    {
                        // Rows are flagged rather than removed, so they stay tied to their event
                        // while dropping out of the excluding-current lookup. Each id is matched
                        // together with this herd.
                        _connection.Execute($"UPDATE {nameof(NaitOnlyAssociatedEid)} SET {nameof(NaitOnlyAssociatedEid.SoftDeleted)} = 1 WHERE {nameof(NaitOnlyAssociatedEid.EventID)} = ? AND {nameof(NaitOnlyAssociatedEid.AnimalGroupBpNumber)} = ?",
                            id, animalGroupBPNumber);
                    }
                });
            }
        }

        #endregion

        #region Helpers

        private void Save(NaitOnlyEvent naitOnlyEvent)
        {
            // CreatedDate is set only on the first save, when it still has its default value.
            // LastModifiedTime is set on every save.
            if (naitOnlyEvent.CreatedDate == default)
            {
                naitOnlyEvent.CreatedDate = DateTime.Now;
            }
            naitOnlyEvent.LastModifiedTime = DateTime.Now;
            naitOnlyEvent.UpdateData();
            // Passing typeof(NaitOnlyEvent) writes a subclass instance into the shared base table.
            _connection.InsertOrReplace(naitOnlyEvent, typeof(NaitOnlyEvent));
        }

        private void SaveWithEids(NaitOnlyEvent naitOnlyEvent, EventStatus status)
        {
            // This takes the lock itself, so CompleteEvent and UpdateUnsentEvent can call it
            // without holding one.
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    naitOnlyEvent.Status = status;
                    Save(naitOnlyEvent);
                    // Each EID is given an Id when it has none, pointed at this event, and given
                    // the event's type and status. The event and its EIDs then always share a
                    // status. A null list saves the event with no EIDs.
                    foreach (var eid in naitOnlyEvent.AssociatedEids ?? new List<NaitOnlyAssociatedEid>())
                    {
                        if (eid.Id == Guid.Empty)
                        {
                            eid.Id = Guid.NewGuid();
                        }
                        eid.EventID = naitOnlyEvent.Id;
                        eid.NaitOnlyType = naitOnlyEvent.EventType;
                        eid.Status = status;
                        _connection.InsertOrReplace(eid);
                    }
                });
            }
        }

        private void DeleteRow(Guid eventId)
        {
            // The EIDs are deleted before the event. Both callers and this method expect the same
            // lock and transaction.
            _connection.Table<NaitOnlyAssociatedEid>().Delete(x => x.EventID == eventId);
            _connection.Delete<NaitOnlyEvent>(eventId);
        }

        private List<NaitOnlyEvent> WithEids(List<NaitOnlyEvent> rows)
        {
            // The EIDs for all rows are read in one ReadForIds call and grouped by EventID.
            var lookup = _connection.ReadForIds<NaitOnlyAssociatedEid, Guid>(rows.Select(x => x.Id), ids => x => ids.Contains(x.EventID))
                .ToLookup(x => x.EventID);
            // The lookup returns an empty group for an event with no EIDs, so each event gets a
            // list and never null.
            rows.ForEach(x => x.AssociatedEids = lookup[x.Id].ToList());
            return rows;
        }

        private static NaitOnlyEvent ToEventType(NaitOnlyEvent row)
        {
            switch (row.EventType)
            {
                case NaitOnlyType.Register:
                    return ToType<NaitOnlyRegisterEvent>(row);
                case NaitOnlyType.Removal:
                    return ToType<NaitOnlyRemovalEvent>(row);
                case NaitOnlyType.FeederCalf:
                    return ToType<NaitOnlyFeederCalfEvent>(row);
            }

            // An unknown type is logged, and the base row comes back unconverted instead of
            // throwing.
            LogHelper.Error(nameof(NaitOnlyQueryService), $"No event class for NAIT-only type {row.EventTypeId}");
            return row;
        }

        private static T ToType<T>(NaitOnlyEvent row) where T : NaitOnlyEvent, new()
        {
            var typed = AsKind<T>(row);
            // The typed event is given the EID list that WithEids attached to the row, so it
            // carries those EIDs.
            typed.AssociatedEids = row.AssociatedEids;
            return typed;
        }

        #endregion
    }
}
