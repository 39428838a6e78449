/*
 * Reads and updates Herd rows in a SQLite database through the connection and lock object handed
 * to the base class. Each method wraps its work in a QueryServiceLocker over the shared lock, so
 * reads and read-modify-write updates on one lock do not interleave. The update methods load a
 * herd by its key, change one or more timestamp fields, then write the whole row back with
 * InsertOrReplace.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    public class HerdQueryService : QueryServiceBase<Herd>
    {
        /// <summary>
        /// Passes no connection and a fresh lock object that no other service holds, so this
        /// instance does not serialize with any other service.
        /// </summary>
        public HerdQueryService()
            : this(null, new object())
        { }

        public HerdQueryService(SQLite.SQLiteConnection connection, object contextLock)
            : base(connection, contextLock)
        { }

        public virtual IEnumerable<Herd> GetAll()
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // ToList runs the query while the lock is held; returning the lazy table query
                // would run it after the locker is disposed.
                return _connection.Table<Herd>().ToList();
            }
        }

        public virtual IEnumerable<Herd> GetAllAccessible()
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                return _connection.Table<Herd>().Where(x => x.HasAccess).ToList();
            }
        }

        public virtual int GetAccessibleCount()
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // The count runs inside the lock without building a list of herds.
                return _connection.Table<Herd>().Where(x => x.HasAccess).Count();
            }
        }

        public virtual Herd Get(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Find looks the herd up by primary key and returns null when no row matches.
                return _connection.Find<Herd>(animalGroupBPNumber);
            }
        }

        public virtual string GetName(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Reads Name straight off the Find result, so an unknown number throws instead of
                // returning null.
                return _connection.Find<Herd>(animalGroupBPNumber).Name;
            }
        }

        public virtual void ClearHerdsAccess()
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // No WHERE clause, so every herd loses access; GetAllAccessible returns nothing
                // until rows are marked accessible again.
                _connection.Execute("UPDATE Herd SET HasAccess=?", false);
            }
        }

        public virtual void UpdateHerdNotificationsLastDownloaded(List<string> animalGroupBPNumbers, DateTime notificationsLastDownloaded)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Contains on the list becomes an SQL IN test: numbers with no matching herd are
                // skipped, duplicates match one row once, and an empty list updates nothing.
                var herds = _connection.Table<Herd>().Where(x => animalGroupBPNumbers.Contains(x.AnimalGroupBPNumber)).ToList();
                foreach (Herd herd in herds)
                {
                    herd.NotificationsLastDownloaded = notificationsLastDownloaded;
                }
                // Writes each loaded row back in full, so only NotificationsLastDownloaded differs
                // from what was read.
                _connection.InsertOrReplaceAll(herds);
            }
        }

        public virtual void UpdateHerdAnimalNotesLastDownloadTime(string animalGroupBPNumber, DateTime animalNotesLastDownloaded)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Get takes the lock again while this block still holds it; an unknown number
                // gives null and the next line throws.
                Herd herd = Get(animalGroupBPNumber);
                herd.AnimalNotesLastDownloadTime = animalNotesLastDownloaded;
                _connection.InsertOrReplace(herd);
            }
        }

        public virtual void UpdateHerdGroupLastDownloadTime(string animalGroupBPNumber, DateTime groupsLastDownloadTime)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                Herd herd = Get(animalGroupBPNumber);
                herd.GroupsLastDownloaded = groupsLastDownloadTime;
                _connection.InsertOrReplace(herd);
            }
        }

        public virtual void UpdateHerdChecklistLastDownloaded(string animalGroupBPNumber, DateTime checklistsLastDownloadTime)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                Herd herd = Get(animalGroupBPNumber);
                herd.ChecklistsLastDownloaded = checklistsLastDownloadTime;
                _connection.InsertOrReplace(herd);
            }
        }

        public virtual void UpdateHerdLastDownloadTimes(string animalGroupBPNumber, DateTime lastDownloaded,
            DateTime? latestHerdTestDateInHerd,
            DateTime groupsLastDownloadTime, bool groupsSuccessful,
            DateTime checklistsLastDownloadTime, bool checklistsSuccessful,
            DateTime tempTagsLastDownloadTime, bool tempTagsSuccessful)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // LastDownloaded and LatestHerdTestDate are always overwritten, and a null test
                // date clears the stored one.
                Herd herd = Get(animalGroupBPNumber);
                herd.LastDownloaded = lastDownloaded;
                herd.LatestHerdTestDate = latestHerdTestDateInHerd;

                // Each part's time moves only when its flag is true; with groupsSuccessful false
                // and checklistsSuccessful true, GroupsLastDownloaded keeps its old value while
                // ChecklistsLastDownloaded takes the new time.
                if (groupsSuccessful)
                {
                    herd.GroupsLastDownloaded = groupsLastDownloadTime;
                }

                if (checklistsSuccessful)
                {
                    herd.ChecklistsLastDownloaded = checklistsLastDownloadTime;
                }

                if (tempTagsSuccessful)
                {
                    herd.TemporaryTagsLastDownloaded = tempTagsLastDownloadTime;
                }

                _connection.InsertOrReplace(herd);
            }
        }


        public virtual bool IsHerdLocked(string animalGroupBpNumber)
        {
            {
                // Uses an empty name for the locker instead of this.ToString().
                using (new QueryServiceLocker(_lock, ""))
                {
                    // A herd number with no row reports as not locked, through the
                    // null-conditional and the false fallback.
                    return _connection.Table<Herd>()
                        .Where(x => x.AnimalGroupBPNumber == animalGroupBpNumber)
                        .FirstOrDefault()?.HerdLocked ?? false;
                }
            }
        }

        /// <summary>
        ///     Gets all herds that the user has access to along with the last time a wearable event data was downloaded
        /// </summary>
        public virtual ILookup<int, DateTime> GetAccessibleHerdsWithLastWearableEventDate()
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // int.Parse throws a FormatException on a non-numeric number; a lookup is used
                // because keys can collide, as "0012" and "12" both give key 12.
                return _connection.Table<Herd>().Where(x => x.HasAccess).ToList().ToLookup(x => int.Parse(x.AnimalGroupBPNumber), x => x.LastWearableEventDate);
            }
        }

        public virtual void UpdateHerdLastWearableEventDate(string animalGroupBPNumber, DateTime lastWearableEventDate)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Same load, change and replace pattern as the other single-herd updates.
                Herd herd = Get(animalGroupBPNumber);
                herd.LastWearableEventDate = lastWearableEventDate;
                _connection.InsertOrReplace(herd);
            }
        }
    }
}
