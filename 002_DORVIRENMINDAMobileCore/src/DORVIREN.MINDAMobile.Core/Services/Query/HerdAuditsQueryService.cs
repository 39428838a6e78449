/*
 * Stores a herd's audits as HerdAudit rows and each animal the audit covers as a
 * HerdAuditMembership row with its own Id, audit state and notes. Memberships and audits are taken
 * off by setting a Deleted flag, so the removal can still be uploaded. The one exception is an
 * audit that has never been uploaded or downloaded, which Delete removes outright. Changes set
 * Status to ReadyForUpload, GetAllUnsent collects audits for upload, and the conditional
 * SetStatuses moves them on only when they have not changed since. DiscardEditedHerdAudit uses a
 * copy the caller took before editing to roll an audit back. Public methods take the shared _lock,
 * and the private Memberships helper assumes it is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.ViewModels;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>A herd's audits (counts of the animals on the farm against the herd or a group) and what each found.</summary>
    public class HerdAuditsQueryService : QueryServiceBase<HerdAudit>
    {
        /// <summary>
        /// Passes a null connection and a lock object that no other service shares.
        /// </summary>
        public HerdAuditsQueryService() : base(null, new object())
        {
        }

        public HerdAuditsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The herd's audits not deleted, each with its animal count and when its animals last changed.</summary>
        public virtual List<HerdAuditModel> GetAllForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The count leaves out memberships marked deleted, while the latest-change date
                // below is taken over all of them, deleted ones included.
                var counts = _connection.Query<HerdAuditAnimalCount>(
                        $"SELECT {nameof(HerdAuditMembership.HerdAuditId)}, COUNT(*) AS {nameof(HerdAuditAnimalCount.AnimalCount)} FROM {nameof(HerdAuditMembership)} " +
                        $"WHERE {nameof(HerdAuditMembership.AnimalGroupBPNumber)} = ? AND {nameof(HerdAuditMembership.Deleted)} = 0 GROUP BY {nameof(HerdAuditMembership.HerdAuditId)}",
                        animalGroupBPNumber)
                    .ToDictionary(x => x.HerdAuditId, x => x.AnimalCount);
                var lastChanges = _connection.Query<HerdAuditLastModifiedItemDate>(
                        $"SELECT {nameof(HerdAuditMembership.HerdAuditId)}, MAX({nameof(HerdAuditMembership.LastModifiedDate)}) AS {nameof(HerdAuditLastModifiedItemDate.LastModifiedItemDate)} " +
                        $"FROM {nameof(HerdAuditMembership)} WHERE {nameof(HerdAuditMembership.AnimalGroupBPNumber)} = ? GROUP BY {nameof(HerdAuditMembership.HerdAuditId)}",
                        animalGroupBPNumber)
                    .ToDictionary(x => x.HerdAuditId, x => x.LastModifiedItemDate);

                // Audits with no memberships show a count of 0 and a null last-change date.
                return _connection.Table<HerdAudit>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && !x.Deleted).ToList()
                    .Select(x => new HerdAuditModel(x, lastChanges.TryGetValue(x.Id, out var date) ? date : null)
                    {
                        AnimalCount = counts.TryGetValue(x.Id, out var count) ? count : 0
                    })
                    .ToList();
            }
        }

        /// <summary>The herd's audit with the name, if one is not deleted.</summary>
        public virtual HerdAudit GetByName(string name, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Audits marked deleted are left out, and names are compared after trimming and
                // ignoring case.
                return _connection.Table<HerdAudit>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && !x.Deleted).ToList()
                    .FirstOrDefault(x => string.Equals(x.Name?.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The audit with its animals (<paramref name="excludeDeleted"/>: without those taken off it).</summary>
        public virtual HerdAuditWithMembership GetHerdAuditWithMemberships(Guid id, string animalGroupBPNumber, bool excludeDeleted)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var audit = _connection.Table<HerdAudit>().Where(x => x.Id == id && x.AnimalGroupBPNumber == animalGroupBPNumber).FirstOrDefault();
                // Returns null when no audit has both this id and this herd.
                return audit == null ? null : new HerdAuditWithMembership(audit, Memberships(id, excludeDeleted));
            }
        }

        /// <summary>The audits changed on the device, with all their animals, for upload.</summary>
        public virtual List<HerdAuditWithMembership> GetAllUnsent()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Passes false to Memberships so animals marked deleted are uploaded too, which
                // sends their removal.
                return _connection.Table<HerdAudit>()
                    .Where(x => x.Status == HerdAuditStatus.ReadyForUpload || x.Status == HerdAuditStatus.Uploading)
                    .ToList()
                    .Select(x => new HerdAuditWithMembership(x, Memberships(x.Id, false)))
                    .ToList();
            }
        }

        /// <summary>An audit MINDA has never had goes; one it has is marked deleted for upload.</summary>
        public virtual void Delete(string animalGroupBPNumber, Guid herdAuditId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var audit = _connection.Find<HerdAudit>(herdAuditId);
                // An audit that is missing or belongs to another herd is left alone.
                if (audit == null || audit.AnimalGroupBPNumber != animalGroupBPNumber)
                {
                    return;
                }

                // An audit never uploaded and not downloaded exists only on the device, so it and
                // its memberships are removed in one transaction rather than flagged.
                if (audit.UploadedDate == null && !audit.Downloaded)
                {
                    _connection.RunInTransaction(() =>
                    {
                        _connection.Table<HerdAuditMembership>().Delete(x => x.HerdAuditId == herdAuditId);
                        _connection.Delete<HerdAudit>(herdAuditId);
                    });
                    return;
                }

                // Unlike SetHerdAuditDeleted, this does not change the last-modified user or date.
                audit.Deleted = true;
                audit.LastDeletedChangedDate = DateTime.Now;
                audit.Status = HerdAuditStatus.ReadyForUpload;
                _connection.Update(audit);
            }
        }

        /// <summary>Marks the audit deleted (or not) by the user, for upload.</summary>
        public virtual void SetHerdAuditDeleted(Guid herdAuditId, string userId, bool deleted)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Looks the audit up by id only, with no herd check; a missing audit is ignored.
                var audit = _connection.Find<HerdAudit>(herdAuditId);
                if (audit == null)
                {
                    return;
                }

                var now = DateTime.Now;
                audit.Deleted = deleted;
                // The same user and the same time are recorded as both the last deleted-flag
                // change and the last modification.
                audit.LastDeletedChangedByUserId = audit.LastModifiedByUserId = userId;
                audit.LastDeletedChangedDate = audit.LastModifiedDate = now;
                audit.Status = HerdAuditStatus.ReadyForUpload;
                _connection.Update(audit);
            }
        }

        public virtual void SetStatus(Guid herdAuditId, string animalGroupBPNumber, HerdAuditStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Execute($"UPDATE {nameof(HerdAudit)} SET {nameof(HerdAudit.Status)} = ? WHERE {nameof(HerdAudit.Id)} = ? AND {nameof(HerdAudit.AnimalGroupBPNumber)} = ?",
                    status, herdAuditId, animalGroupBPNumber);
            }
        }

        public virtual void SetStatus(HerdAudit herdAudit, HerdAuditStatus status)
        {
            herdAudit.Status = status;
            SetStatus(herdAudit.Id, herdAudit.AnimalGroupBPNumber, status);
        }

        public virtual void SetStatuses(IEnumerable<HerdAudit> herdAudits, HerdAuditStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var audit in herdAudits)
                    {
                        audit.Status = status;
                        // Matches by Id only and also sets the status on each in-memory audit.
                        _connection.Execute($"UPDATE {nameof(HerdAudit)} SET {nameof(HerdAudit.Status)} = ? WHERE {nameof(HerdAudit.Id)} = ?", status, audit.Id);
                    }
                });
            }
        }

        /// <summary>
        /// Sets the status (and uploaded date) of the audits still in <paramref name="expectedStatus"/>; one changed again
        /// meanwhile keeps its newer status.
        /// </summary>
        public virtual void SetStatuses(IEnumerable<HerdAudit> herdAudits, HerdAuditStatus status, HerdAuditStatus expectedStatus, DateTime? uploadedDate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var audit in herdAudits)
                    {
                        var saved = _connection.Find<HerdAudit>(audit.Id);
                        // An audit whose stored status is no longer expectedStatus is skipped. For
                        // example, with status Uploaded and expectedStatus Uploading, an audit the
                        // user deleted during upload, which SetHerdAuditDeleted moved to
                        // ReadyForUpload, keeps that status and is sent again.
                        if (saved == null || saved.Status != expectedStatus)
                        {
                            continue;
                        }

                        saved.Status = audit.Status = status;
                        // A null uploadedDate leaves the stored UploadedDate unchanged.
                        if (uploadedDate.HasValue)
                        {
                            saved.UploadedDate = audit.UploadedDate = uploadedDate;
                        }
                        _connection.Update(saved);
                    }
                });
            }
        }

        /// <summary>
        /// Puts back the audit and its animals as they were before the user started editing it: animals added meanwhile go,
        /// those taken off come back; animals taken off before (left out of <paramref name="originalHerdAudit"/>) stay off.
        /// </summary>
        public virtual void DiscardEditedHerdAudit(Guid herdAuditId, HerdAuditWithMembership originalHerdAudit, string animalGroupBPNumber)
        {
            // Does nothing unless the copy is of this audit in this herd.
            if (originalHerdAudit == null || originalHerdAudit.Id != herdAuditId || originalHerdAudit.AnimalGroupBPNumber != animalGroupBPNumber)
            {
                return;
            }

            var originalIds = (originalHerdAudit.Animals ?? new List<HerdAuditMembership>()).Select(x => x.Id).ToHashSet();
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Writes the copied audit over the stored row, undoing changes to its own
                    // fields.
                    _connection.InsertOrReplace(new HerdAudit(originalHerdAudit), typeof(HerdAudit));
                    // Only memberships not marked deleted are checked; each whose Id is missing
                    // from the copy was added during editing and is removed.
                    foreach (var added in Memberships(herdAuditId, true).Where(x => !originalIds.Contains(x.Id)))
                    {
                        _connection.Delete<HerdAuditMembership>(added.Id);
                    }
                    foreach (var membership in originalHerdAudit.Animals ?? new List<HerdAuditMembership>())
                    {
                        // Every membership in the copy is written back, which restores those taken
                        // off and undoes edits. Scanned is set explicitly on top of the copy.
                        _connection.InsertOrReplace(new HerdAuditMembership(membership) { Scanned = membership.Scanned }, typeof(HerdAuditMembership));
                    }
                });
            }
        }

        #region Animals

        /// <summary>Adds an animal the audit found.</summary>
        public virtual void AddAnimal(string animalGroupBPNumber, HerdAuditMembership membership, string userId)
        {
            var now = DateTime.Now;
            // Keeps the creator and created date the membership already has and fills them in only
            // when missing; the last modifier and date are always now and userId.
            var row = new HerdAuditMembership(membership)
            {
                AnimalGroupBPNumber = animalGroupBPNumber,
                CreatedByUserId = membership.CreatedByUserId ?? userId,
                CreatedDate = membership.CreatedDate == default ? now : membership.CreatedDate,
                LastModifiedByUserId = userId,
                LastModifiedDate = now,
                Scanned = membership.Scanned
            };
            if (row.Id == Guid.Empty)
            {
                // A new Id is written back onto the caller's membership, so the caller can refer
                // to the stored row.
                row.Id = membership.Id = Guid.NewGuid();
            }

            using (new QueryServiceLocker(_lock, ToString()))
            {
                // InsertOrReplace means adding an animal with an Id already stored overwrites that
                // row.
                _connection.InsertOrReplace(row, typeof(HerdAuditMembership));
            }
        }

        /// <summary>Saves what the audit found for an animal.</summary>
        public virtual void UpdateHerdAuditAnimalState(HerdAuditMembership membership, string userId)
        {
            var now = DateTime.Now;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var saved = _connection.Find<HerdAuditMembership>(membership.Id);
                if (saved == null)
                {
                    return;
                }

                // The state-change user and date move only when the state really changes; for
                // example, editing just the note updates LastModified* and leaves
                // LastHerdAuditStateChanged* as they were.
                if (saved.HerdAuditAnimalState != membership.HerdAuditAnimalState)
                {
                    saved.HerdAuditAnimalState = membership.HerdAuditAnimalState;
                    saved.LastHerdAuditStateChangedByUserId = userId;
                    saved.LastHerdAuditStateChangedDate = now;
                }
                saved.AnimalKey = membership.AnimalKey;
                saved.HerdAuditEnteredId = membership.HerdAuditEnteredId;
                saved.HerdAuditNote = membership.HerdAuditNote;
                saved.Scanned = membership.Scanned;
                saved.LastModifiedByUserId = userId;
                saved.LastModifiedDate = now;
                _connection.Update(saved);
            }
        }

        public virtual void SaveAnimals(IEnumerable<HerdAuditMembership> memberships)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var membership in memberships)
                    {
                        // Rows are saved as given, with no user or date stamping, in one
                        // transaction.
                        _connection.InsertOrReplace(new HerdAuditMembership(membership) { Scanned = membership.Scanned }, typeof(HerdAuditMembership));
                    }
                });
            }
        }

        #endregion

        private List<HerdAuditMembership> Memberships(Guid herdAuditId, bool excludeDeleted)
        {
            // Loads all the audit's memberships and filters deleted ones in memory only when
            // excludeDeleted is true.
            return _connection.Table<HerdAuditMembership>().Where(x => x.HerdAuditId == herdAuditId).ToList()
                .Where(x => !excludeDeleted || !x.Deleted)
                .ToList();
        }
    }
}
