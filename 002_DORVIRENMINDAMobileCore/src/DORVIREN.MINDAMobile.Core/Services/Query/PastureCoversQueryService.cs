/*
 * Stores pasture covers with their upload status and keeps at most one row per paddock per
 * calendar day for every row written through Replace. Update, MovePastureCovers and
 * UpdatePastureCovers all save through Replace inside a transaction. Replace first deletes other
 * rows for the same paddock and day, then inserts or replaces the cover. A download keeps device
 * covers that are still Pending or Uploading. After a stopped upload, ChangeUploadingToPending
 * returns Uploading covers to Pending. Every public method holds the shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The pasture covers of the paddocks, one a paddock a day, recorded on the device or downloaded.</summary>
    public class PastureCoversQueryService : QueryServiceBase<PastureCover>
    {
        public PastureCoversQueryService() : base(null, new object())
        {
        }

        public PastureCoversQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual PastureCover GetPastureCover(int paddockId, DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only the paddock filter runs in SQL. The calendar-date match runs in memory, so
                // time of day is ignored, and the result is null when no cover matches.
                return _connection.Table<PastureCover>().Where(x => x.PaddockId == paddockId).ToList()
                    .FirstOrDefault(x => x.Date.Date == date.Date);
            }
        }

        /// <summary>The farm's covers recorded on a day.</summary>
        public virtual List<PastureCover> GetPastureCovers(int farmId, DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<PastureCover>().Where(x => x.FarmId == farmId).ToList()
                    .Where(x => x.Date.Date == date.Date)
                    .ToList();
            }
        }

        /// <summary>Saves the cover as the paddock's cover for its day, in place of any other.</summary>
        public override void Update(PastureCover pastureCover)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The deletion of other covers on that day and the save commit together or not at
                // all.
                _connection.RunInTransaction(() => Replace(pastureCover));
            }
        }

        /// <summary>Moves covers to another day (a farm walk continued the next day).</summary>
        public virtual void MovePastureCovers(List<PastureCover> pastureCovers, DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var pastureCover in pastureCovers)
                    {
                        // The row is removed and then written back by Replace under the same Id.
                        // On the new day, the moved cover takes the place of any other cover of
                        // that paddock.
                        _connection.Delete<PastureCover>(pastureCover.Id);
                        pastureCover.Date = date.Date;
                        // A moved cover that was already uploaded becomes Pending, so it counts as
                        // unsent again. Pending and Uploading covers keep their status.
                        if (pastureCover.Status == PastureCoverStatus.Uploaded)
                        {
                            pastureCover.Status = PastureCoverStatus.Pending;
                        }
                        Replace(pastureCover);
                    }
                });
            }
        }

        /// <summary>Saves downloaded covers, leaving those recorded on the device and not yet uploaded.</summary>
        public virtual void UpdatePastureCovers(List<PastureCover> pastureCovers)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var pastureCover in pastureCovers)
                    {
                        // The cover held on the device for the same paddock and calendar day, if
                        // there is one.
                        var saved = _connection.Table<PastureCover>().Where(x => x.PaddockId == pastureCover.PaddockId).ToList()
                            .FirstOrDefault(x => x.Date.Date == pastureCover.Date.Date);
                        // A downloaded cover is saved only when the day has no cover or the held
                        // cover is Uploaded. A Pending or Uploading device cover wins, and the
                        // download for that day is dropped.
                        if (saved == null || saved.Status == PastureCoverStatus.Uploaded)
                        {
                            Replace(pastureCover);
                        }
                    }
                });
            }
        }

        /// <summary>Deletes the farm's uploaded covers up to <paramref name="before"/>, before MINDA's are downloaded again.</summary>
        public virtual void DeleteUploadedPastureCovers(DateTime before, int farmId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Farm and status are filtered in SQL. The date test runs in memory on the full
                // DateTime, so with before at midnight on the 5th, a cover at 09:00 on the 5th is
                // kept.
                var ids = _connection.Table<PastureCover>().Where(x => x.FarmId == farmId && x.Status == PastureCoverStatus.Uploaded).ToList()
                    .Where(x => x.Date <= before)
                    .Select(x => x.Id)
                    .ToList();
                // All the selected rows are deleted in one transaction.
                _connection.RunInTransaction(() => ids.ForEach(id => _connection.Delete<PastureCover>(id)));
            }
        }

        public virtual List<PastureCover> GetAllUnsentOrUploadingPastureCoverEvents()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<PastureCover>()
                    .Where(x => x.Status == PastureCoverStatus.Pending || x.Status == PastureCoverStatus.Uploading)
                    .ToList();
            }
        }

        public virtual int GetUnsentPastureCoversCount(int farmId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<PastureCover>()
                    .Where(x => x.FarmId == farmId && (x.Status == PastureCoverStatus.Pending || x.Status == PastureCoverStatus.Uploading))
                    .Count();
            }
        }

        /// <summary>Covers caught uploading when the upload stopped go back to pending; returns how many.</summary>
        public virtual int ChangeUploadingToPending()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // One UPDATE statement through the extension method; the count it returns is the
                // number of rows changed.
                return _connection.ChangeStatus<PastureCover>(PastureCoverStatus.Uploading, PastureCoverStatus.Pending);
            }
        }

        private void Replace(PastureCover pastureCover)
        {
            // The cover's own Id is excluded, so its stored row is overwritten rather than
            // deleted.
            var others = _connection.Table<PastureCover>().Where(x => x.PaddockId == pastureCover.PaddockId).ToList()
                .Where(x => x.Date.Date == pastureCover.Date.Date && x.Id != pastureCover.Id)
                .ToList();
            others.ForEach(x => _connection.Delete<PastureCover>(x.Id));
            // An Id of 0 is treated as unsaved and inserted as a new row. Any other Id goes
            // through InsertOrReplace, which overwrites that key's row or re-adds it after
            // MovePastureCovers deleted it.
            if (pastureCover.Id == 0)
            {
                _connection.Insert(pastureCover);
            }
            else
            {
                _connection.InsertOrReplace(pastureCover);
            }
        }
    }
}
