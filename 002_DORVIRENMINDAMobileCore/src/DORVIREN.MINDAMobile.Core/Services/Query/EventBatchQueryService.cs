/*
 * Stores each event batch as one SavedEventBatch row, keyed by the batch id, with its events
 * serialised to JSON in Raw and its event type kept beside them so the JSON can be read back as
 * the right event class. AddOrUpdate writes the row, Get and GetBatchesByType turn rows back into
 * EventBatch objects through ToEventBatch, and SoftDelete hides a batch from recovery without
 * removing it. DeleteBatchesLastModifiedBeforeDate prunes old rows. MigrateLastModifiedTime fills
 * in the column that pruning prefers. Every database call runs inside a QueryServiceLocker on the
 * shared _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// Event batches saved as they are recorded, so a batch the app lost part way through can be recovered.
    /// </summary>
    public class EventBatchQueryService : QueryServiceBase<SavedEventBatch>
    {
        public EventBatchQueryService() : base(null, new object())
        {
        }

        public EventBatchQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>Saves the batch as it stands.</summary>
        public virtual void AddOrUpdate(EventBatch eventBatch, string username, string animalGroupBPNumber)
        {
            var events = eventBatch.Events.ToList();
            // UpdateData is called on each event before serialising, and outside the lock, so the
            // JSON holds the events' current state.
            events.ForEach(x => x.UpdateData());

            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Keeps the existing row's CreatedDate on later saves; only a batch saved for the
                // first time gets a new one.
                var saved = _connection.Find<SavedEventBatch>(eventBatch.Id) ?? new SavedEventBatch
                {
                    Id = eventBatch.Id,
                    CreatedDate = DateTime.Now
                };
                saved.Username = username;
                saved.AnimalGroupBPNumber = animalGroupBPNumber;
                // The batch's type is taken from its first event, and an empty batch stores a null
                // type, which ToEventBatch reads back as no events.
                saved.EventType = events.FirstOrDefault()?.EventType;
                saved.Raw = JsonConvert.SerializeObject(events);
                saved.LastModifiedTime = DateTime.Now;
                _connection.InsertOrReplace(saved);
            }
        }

        /// <summary>The saved batch with its events, or null.</summary>
        public virtual EventBatch Get(Guid id)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var saved = _connection.Find<SavedEventBatch>(id);
                return saved == null ? null : ToEventBatch(saved);
            }
        }

        /// <summary>The herd's batches of the event type that were neither finished nor given up.</summary>
        public virtual List<EventBatch> GetBatchesByType(string animalGroupBPNumber, EventType eventType)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Herd and IsDeleted are filtered in the query and the event type is filtered in
                // memory after ToList; rows that fail to deserialise (null) or hold no events are
                // dropped.
                return _connection.Table<SavedEventBatch>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && !x.IsDeleted)
                    .ToList()
                    .Where(x => x.EventType == eventType)
                    .Select(ToEventBatch)
                    .Where(x => x != null && x.Events.Any())
                    .ToList();
            }
        }

        /// <summary>The batch was finished or given up: it is kept but no longer offered for recovery.</summary>
        public virtual void SoftDelete(Guid id)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Stamps LastModifiedTime, so a batch that has been given up ages from that moment
                // for DeleteBatchesLastModifiedBeforeDate.
                _connection.Execute($"UPDATE {nameof(SavedEventBatch)} SET {nameof(SavedEventBatch.IsDeleted)} = 1, {nameof(SavedEventBatch.LastModifiedTime)} = ? WHERE {nameof(SavedEventBatch.Id)} = ?",
                    DateTime.Now, id);
            }
        }

        public virtual void Delete(Guid id)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Delete<SavedEventBatch>(id);
            }
        }

        public virtual void DeleteBatchesLastModifiedBeforeDate(DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Rows with no LastModifiedTime fall back to CreatedDate; for example, a batch
                // created ten days ago and never modified is removed when date is a week ago. The
                // matching ids are deleted together in one transaction.
                var ids = _connection.Table<SavedEventBatch>().ToList()
                    .Where(x => (x.LastModifiedTime ?? x.CreatedDate) < date)
                    .Select(x => x.Id)
                    .ToList();
                _connection.RunInTransaction(() => ids.ForEach(id => _connection.Delete<SavedEventBatch>(id)));
            }
        }

        /// <summary>Gives batches saved before the LastModifiedTime column existed their created date as last modified.</summary>
        public virtual void MigrateLastModifiedTime()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Execute($"UPDATE {nameof(SavedEventBatch)} SET {nameof(SavedEventBatch.LastModifiedTime)} = {nameof(SavedEventBatch.CreatedDate)} WHERE {nameof(SavedEventBatch.LastModifiedTime)} IS NULL");
            }
        }

        private static EventBatch ToEventBatch(SavedEventBatch saved)
        {
            try
            {
                // A missing event type or empty Raw yields a batch with no events rather than an
                // error.
                var events = saved.EventType.HasValue && !string.IsNullOrEmpty(saved.Raw)
                    ? AnimalEventTypeMapper.DeserialiseListAsEventType(saved.Raw, saved.EventType.Value)
                    : new List<AnimalEvent>();
                return new EventBatch { Id = saved.Id, Events = events };
            }
            catch (Exception ex)
            {
                // A deserialisation failure is logged and turned into null, so one bad row does
                // not stop the others from loading.
                LogHelper.Error(nameof(EventBatchQueryService), ex);
                return null;
            }
        }
    }
}
