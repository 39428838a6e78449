/*
 * Stores wearable events keyed by EventId and records in their status what the user did with each.
 * Downloads copy the held status into the incoming event before InsertOrReplace, so a re-download
 * refreshes the data without undoing a status change. Queries return events still Unseen or Seen.
 * The status setters update rows in place inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The events wearables (collars) reported for the herd's animals, such as heats.</summary>
    public class WearableEventQueryService : QueryServiceBase<WearableEvent>
    {
        public WearableEventQueryService() : base(null, new object())
        {
        }

        public WearableEventQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>Saves downloaded events; an event already held keeps what the user did with it.</summary>
        public virtual void AddRange(List<WearableEvent> wearableEvents)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var wearableEvent in wearableEvents)
                    {
                        // Find looks the event up by primary key EventId. The held status
                        // overwrites the downloaded one on the incoming object itself.
                        var saved = _connection.Find<WearableEvent>(wearableEvent.EventId);
                        if (saved != null)
                        {
                            wearableEvent.Status = saved.Status;
                        }
                        _connection.InsertOrReplace(wearableEvent);
                    }
                });
            }
        }

        /// <summary>The herd's events of the type since <paramref name="cutOff"/> the user has neither recorded nor dismissed.</summary>
        public virtual List<WearableEvent> GetUnprocessedEvents(string animalGroupBPNumber, WearableEventType type, DateTime cutOff)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only Unseen and Seen count as unprocessed, and cutOff is inclusive. The
                // newest-first sort runs in memory after the rows are read.
                return _connection.Table<WearableEvent>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == type &&
                                (x.Status == WearableEventStatus.Unseen || x.Status == WearableEventStatus.Seen) &&
                                x.EventDate >= cutOff)
                    .ToList()
                    .OrderByDescending(x => x.EventDate)
                    .ToList();
            }
        }

        public virtual void SetEventStatus(Guid eventId, WearableEventStatus status)
        {
            // Wraps the single id so both overloads share one transaction path.
            SetEventStatus(new[] { eventId }, status);
        }

        public virtual void SetEventStatus(IEnumerable<Guid> eventIds, WearableEventStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var id in eventIds)
                    {
                        // One UPDATE per id. An id with no stored row changes nothing. Table and
                        // column names come from nameof, so they match the mapping only while the
                        // class and property names are what SQLite maps.
                        _connection.Execute($"UPDATE {nameof(WearableEvent)} SET {nameof(WearableEvent.Status)} = ? WHERE {nameof(WearableEvent.EventId)} = ?", status, id);
                    }
                });
            }
        }
    }
}
