/*
 * Keeps a herd's checklists and their animal memberships in the local SQLite database, with every
 * lookup scoped by the herd's AnimalGroupBPNumber. Edits on the device go through Change, Update
 * and the animal methods, which stamp user and time and set a ChecklistStatus. GetAllUnsent then
 * returns the ReadyForUpload and Uploading checklists, and the four-argument SetStatuses moves
 * each on only if its stored status is still the one expected. Downloads come in through
 * HardDeleteChecklistsExcept, which removes checklists MINDA dropped, and InsertOrMergeDownloaded,
 * which adds, replaces or merges; both leave alone the checklist whose id is passed as current.
 * Multi-row writes run in a transaction inside a QueryServiceLocker over the lock object given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// A herd's checklists and their animals (memberships), changed on the device and merged with what MINDA has.
    /// </summary>
    public class ChecklistsQueryService : QueryServiceBase<Checklist>
    {
        public ChecklistsQueryService() : base(null, new object())
        {
        }

        public ChecklistsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        #region Reading

        /// <summary>The herd's checklists not deleted, each with how many animals it has and how many of them are checked.</summary>
        public virtual List<ChecklistModel> GetAllForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Memberships are read once for the whole herd and grouped by checklist. A lookup
                // gives an empty sequence for a checklist with no animals, so its counts come out
                // 0. Deleted memberships are filtered out, so a checklist with 5 memberships, 2 of
                // them checked and 1 deleted and unchecked, shows 4 animals and 2 checked.
                var animals = _connection.Table<ChecklistMembership>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && !x.Deleted).ToList()
                    .ToLookup(x => x.ChecklistId);
                // The Where runs in SQL; ToList brings the rows into memory first, so the Select
                // that builds ChecklistModel and reads the lookup runs in C#.
                return _connection.Table<Checklist>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && !x.Deleted).ToList()
                    .Select(x => new ChecklistModel(x, animals[x.Id].Count(), animals[x.Id].Count(a => a.Checked)))
                    .ToList();
            }
        }

        public virtual Checklist GetChecklistById(Guid id)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Find<Checklist>(id);
            }
        }

        /// <summary>The herd's checklist of the type with the name, if one is not deleted.</summary>
        public virtual Checklist GetByNameType(string name, ChecklistType type, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only herd, type and deleted filter run in SQL. The name test runs in memory,
                // trimmed on both sides and case-insensitive, so " Calves " matches "calves". A
                // null name matches only a checklist whose name is null, and with several matches
                // the first in table order is returned.
                return _connection.Table<Checklist>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == type && !x.Deleted).ToList()
                    .FirstOrDefault(x => string.Equals(x.Name?.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The checklist with its animals (<paramref name="excludeDeleted"/>: without those taken off it).</summary>
        public virtual ChecklistWithChecklistMembership GetChecklistWithMemberships(Guid id, string animalGroupBPNumber, bool excludeDeleted)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Matching on herd as well as id means an id belonging to another herd gives null.
                var checklist = _connection.Table<Checklist>().Where(x => x.Id == id && x.AnimalGroupBPNumber == animalGroupBPNumber).FirstOrDefault();
                return checklist == null ? null : new ChecklistWithChecklistMembership(checklist, Memberships(id, animalGroupBPNumber, excludeDeleted));
            }
        }

        /// <summary>
        /// Same filter as GetChecklistWithMemberships but without the checklist row; an empty list
        /// comes back when nothing matches.
        /// </summary>
        public virtual List<ChecklistMembership> GetAnimalMembership(Guid checklistId, string animalGroupBPNumber, bool excludeDeleted)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return Memberships(checklistId, animalGroupBPNumber, excludeDeleted);
            }
        }

        /// <summary>The checklists changed on the device, with all their memberships, for upload.</summary>
        public virtual List<ChecklistWithChecklistMembership> GetAllUnsent()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // There is no Deleted filter, so checklists soft-deleted by Delete are returned
                // for upload. Memberships are read with excludeDeleted false, so removed animals
                // go up as deleted rows. A checklist still in Uploading is returned again on every
                // call until its status moves on.
                return _connection.Table<Checklist>()
                    .Where(x => x.Status == ChecklistStatus.ReadyForUpload || x.Status == ChecklistStatus.Uploading)
                    .ToList()
                    .Select(x => new ChecklistWithChecklistMembership(x, Memberships(x.Id, x.AnimalGroupBPNumber, false)))
                    .ToList();
            }
        }

        #endregion

        #region Checklists

        /// <summary>Saves the checklist and makes its animals exactly <paramref name="memberships"/>.</summary>
        public virtual void Update(Checklist checklist, List<ChecklistMembership> memberships)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // The checklist row is replaced whole, then every membership of that checklist
                    // id is removed and the given list inserted, all in one transaction. Animals
                    // missing from the list are gone afterwards, and an empty list leaves the
                    // checklist with none.
                    _connection.InsertOrReplace(checklist, typeof(Checklist));
                    _connection.Table<ChecklistMembership>().Delete(x => x.ChecklistId == checklist.Id);
                    _connection.InsertAll(memberships, typeof(ChecklistMembership));
                });
            }
        }

        /// <summary>A checklist MINDA has never had goes; one it has is marked deleted for upload.</summary>
        public virtual void Delete(string animalGroupBPNumber, Guid checklistId)
        {
            // GetChecklistById takes the lock on its own, and so do the Update or
            // HardDeleteChecklist calls below, so each step locks separately.
            var checklist = GetChecklistById(checklistId);
            // A missing checklist, or one of another herd, is left untouched.
            if (checklist == null || checklist.AnimalGroupBPNumber != animalGroupBPNumber)
            {
                return;
            }

            // Never uploaded and never downloaded means MINDA has no copy, so the rows are removed
            // outright. Otherwise the checklist is kept, flagged Deleted and queued, so that the
            // deletion itself is uploaded.
            if (checklist.UploadedDate == null && !checklist.Downloaded)
            {
                HardDeleteChecklist(checklistId);
                return;
            }

            checklist.Deleted = true;
            checklist.LastDeletedChangedDate = DateTime.Now;
            checklist.Status = ChecklistStatus.ReadyForUpload;
            // This one-argument Update is QueryServiceBase's, not the two-argument overload above
            // that rewrites memberships.
            Update(checklist);
        }

        public virtual void HardDeleteChecklist(Guid checklistId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Memberships go first, in the same transaction as the checklist row, so a
                    // failure leaves both in place.
                    _connection.Table<ChecklistMembership>().Delete(x => x.ChecklistId == checklistId);
                    _connection.Delete<Checklist>(checklistId);
                });
            }
        }

        public virtual void SetStatus(Guid checklistId, string animalGroupBPNumber, ChecklistStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // A parameterised UPDATE changes only Status. Table and column names come from
                // nameof, so this relies on them matching the class and property names. An unknown
                // id, or one of another herd, matches no row and changes nothing.
                _connection.Execute($"UPDATE {nameof(Checklist)} SET {nameof(Checklist.Status)} = ? WHERE {nameof(Checklist.Id)} = ? AND {nameof(Checklist.AnimalGroupBPNumber)} = ?",
                    status, checklistId, animalGroupBPNumber);
            }
        }

        public virtual void SetStatus(Checklist checklist, ChecklistStatus status)
        {
            // The object in memory gets the new status even if no stored row matches.
            checklist.Status = status;
            SetStatus(checklist.Id, checklist.AnimalGroupBPNumber, status);
        }

        public virtual void SetStatuses(IEnumerable<Checklist> checklists, ChecklistStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var checklist in checklists)
                    {
                        checklist.Status = status;
                        // Unlike the single-checklist overload, this UPDATE has no herd condition.
                        // All rows change in one transaction.
                        _connection.Execute($"UPDATE {nameof(Checklist)} SET {nameof(Checklist.Status)} = ? WHERE {nameof(Checklist.Id)} = ?", status, checklist.Id);
                    }
                });
            }
        }

        /// <summary>
        /// Sets the status (and uploaded date) of the checklists still in <paramref name="expectedStatus"/>; one changed
        /// again meanwhile keeps its newer status.
        /// </summary>
        public virtual void SetStatuses(IEnumerable<Checklist> checklists, ChecklistStatus status, ChecklistStatus expectedStatus, DateTime? uploadedDate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var checklist in checklists)
                    {
                        // The stored row is read fresh rather than trusting the caller's copy. If
                        // the user edited the checklist during upload, its stored status is no
                        // longer expectedStatus (say ReadyForUpload instead of Uploading), so it
                        // is skipped and stays queued.
                        var saved = _connection.Find<Checklist>(checklist.Id);
                        if (saved == null || saved.Status != expectedStatus)
                        {
                            continue;
                        }

                        // The stored row and the caller's object both take the new status, keeping
                        // them in step. A null uploadedDate leaves the stored date as it was.
                        saved.Status = checklist.Status = status;
                        if (uploadedDate.HasValue)
                        {
                            saved.UploadedDate = checklist.UploadedDate = uploadedDate;
                        }
                        // The row just read is written back, so only status and, when given,
                        // uploaded date differ from what was stored.
                        _connection.Update(saved);
                    }
                });
            }
        }

        /// <summary>Checklists left in editing (the app stopped part way) go on their way to upload.</summary>
        public virtual void ChangeEditingToUploadable()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.ChangeStatus<Checklist>(ChecklistStatus.Editing, ChecklistStatus.ReadyForUpload);
            }
        }

        public virtual void SetChecklistCompleted(Guid checklistId, bool completed, string animalGroupBPNumber, string userId)
        {
            // Setting completion always leaves the checklist ReadyForUpload, whatever status it
            // had.
            Change(checklistId, animalGroupBPNumber, userId, ChecklistStatus.ReadyForUpload, checklist =>
            {
                checklist.Completed = completed;
                checklist.LastCompletedChangedByUserId = userId;
                checklist.LastCompletedChangedDate = DateTime.Now;
            });
        }

        /// <summary>Records that the user changed the checklist.</summary>
        public virtual void SaveChecklist(Guid checklistId, string animalGroupBPNumber, string userId, ChecklistStatus status)
        {
            // With no change action, only modified user, modified date and status are written.
            Change(checklistId, animalGroupBPNumber, userId, status, null);
        }

        /// <summary>Saves a checklist used on the farm: the animals checked (by membership id) and whether it is complete.</summary>
        public virtual void SaveUsedChecklist(Guid checklistId, Dictionary<Guid, bool> checkedAnimals, string animalGroupBPNumber, string userId, bool completed, ChecklistStatus status)
        {
            // One timestamp, taken before any write, is shared by the memberships and the
            // checklist.
            var now = DateTime.Now;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Only memberships named in checkedAnimals whose value differs are written.
                    // For example, {A: true, B: false} against stored A false and B false updates
                    // A only. Deleted memberships are not filtered out here.
                    foreach (var membership in Memberships(checklistId, animalGroupBPNumber, false))
                    {
                        if (!checkedAnimals.TryGetValue(membership.Id, out var isChecked) || membership.Checked == isChecked)
                        {
                            continue;
                        }

                        membership.Checked = isChecked;
                        membership.LastCheckedChangedByUserId = membership.LastModifiedByUserId = userId;
                        membership.LastCheckedChangedDate = membership.LastModifiedDate = now;
                        _connection.Update(membership);
                    }
                });
            }

            // Change takes the lock again on its own, after the membership transaction has ended.
            // It sets modified user, date and status even when no animal and no completion
            // changed.
            Change(checklistId, animalGroupBPNumber, userId, status, checklist =>
            {
                // Completion fields are stamped only when the flag really changes, so an unchanged
                // flag keeps its last changer and date.
                if (checklist.Completed != completed)
                {
                    checklist.Completed = completed;
                    checklist.LastCompletedChangedByUserId = userId;
                    checklist.LastCompletedChangedDate = now;
                }
            });
        }

        /// <summary>Puts back the checklist and its animals as they were before the user started using it.</summary>
        public virtual void DiscardUsedChecklist(ChecklistWithChecklistMembership originalChecklist)
        {
            if (originalChecklist != null)
            {
                // A null Animals list becomes an empty one, in which case Update removes every
                // membership of the checklist.
                Update(originalChecklist, originalChecklist.Animals ?? new List<ChecklistMembership>());
            }
        }

        /// <summary>Puts back the checklist and its animals as they were before the user started editing it.</summary>
        public virtual void DiscardEditedChecklist(Guid checklistId, ChecklistWithChecklistMembership originalChecklist, string animalGroupBPNumber)
        {
            // Nothing is restored unless the saved copy is of this checklist and this herd.
            if (originalChecklist == null || originalChecklist.Id != checklistId || originalChecklist.AnimalGroupBPNumber != animalGroupBPNumber)
            {
                return;
            }
            DiscardUsedChecklist(originalChecklist);
        }

        #endregion

        #region Animals

        /// <summary>Saves an animal checked (or unchecked) on a checklist in use.</summary>
        public virtual void SaveCheckedStatusForAnimal(Guid checklistId, Guid membershipId, string animalGroupBPNumber, string userId, bool isChecked)
        {
            var now = DateTime.Now;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The membership has to belong to this checklist and herd as well as carry this
                // id.
                var membership = _connection.Table<ChecklistMembership>()
                    .Where(x => x.Id == membershipId && x.ChecklistId == checklistId && x.AnimalGroupBPNumber == animalGroupBPNumber)
                    .FirstOrDefault();
                // Nothing is written when the membership is not found or the value is unchanged,
                // so modified dates move only on a real change.
                if (membership == null || membership.Checked == isChecked)
                {
                    return;
                }

                membership.Checked = isChecked;
                membership.LastCheckedChangedByUserId = membership.LastModifiedByUserId = userId;
                membership.LastCheckedChangedDate = membership.LastModifiedDate = now;
                _connection.Update(membership);
            }
        }

        public virtual void AddAnimal(string animalGroupBPNumber, Guid membershipId, int animalKey, Guid checklistId, string userId)
        {
            var now = DateTime.Now;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // InsertOrReplace keys on the membership id and replaces the whole row, so a
                // repeat call with the same id overwrites it. Fields not set here take the new
                // object's values.
                _connection.InsertOrReplace(new ChecklistMembership
                {
                    Id = membershipId,
                    AnimalGroupBPNumber = animalGroupBPNumber,
                    ChecklistId = checklistId,
                    AnimalKey = animalKey,
                    CreatedByUserId = userId,
                    CreatedDate = now,
                    LastModifiedByUserId = userId,
                    LastModifiedDate = now
                });
            }
        }

        public virtual void SaveAnimals(IEnumerable<ChecklistMembership> memberships)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var membership in memberships)
                    {
                        // Each membership is inserted or replaced whole, in one transaction; the
                        // checklist row is not touched.
                        _connection.InsertOrReplace(membership, typeof(ChecklistMembership));
                    }
                });
            }
        }

        public virtual void DeleteAnimals(string animalGroupBPNumber, List<int> animalKeys, Guid checklistId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Rows are removed outright, not flagged Deleted, so they no longer appear among
                // the memberships GetAllUnsent reads. An empty key list deletes nothing.
                _connection.Table<ChecklistMembership>()
                    .Delete(x => x.ChecklistId == checklistId && x.AnimalGroupBPNumber == animalGroupBPNumber && animalKeys.Contains(x.AnimalKey));
            }
        }

        #endregion

        #region Merging downloads

        /// <summary>
        /// Deletes the herd's checklists MINDA no longer has: those it had (downloaded or uploaded), not changed on the device
        /// since the download started, other than the one in use.
        /// </summary>
        public virtual void HardDeleteChecklistsExcept(string animalGroupBPNumber, List<ChecklistWithChecklistMembership> downloadedChecklists, DateTime downloadStartTime, Guid? currentChecklistId)
        {
            // Downloaded ids go into a set so the in-memory filter below looks each one up in
            // constant time.
            var downloadedIds = downloadedChecklists.Select(x => x.Id).ToHashSet();
            List<Guid> gone;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // A local checklist goes only if it is absent from the download and is not the
                // open one. It also has to be known to MINDA (downloaded or uploaded), have
                // nothing pending (status Uploaded), and have been modified last before
                // downloadStartTime. A checklist edited after the download began stays. A null
                // currentChecklistId excludes no checklist.
                gone = _connection.Table<Checklist>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList()
                    .Where(x => !downloadedIds.Contains(x.Id) && x.Id != currentChecklistId &&
                                (x.Downloaded || x.UploadedDate != null) &&
                                x.Status == ChecklistStatus.Uploaded && x.LastModifiedDate < downloadStartTime)
                    .Select(x => x.Id)
                    .ToList();
            }
            // Ids are collected under one lock, then each is removed by HardDeleteChecklist with
            // its own lock and transaction.
            gone.ForEach(HardDeleteChecklist);
        }

        /// <summary>
        /// Saves the downloaded checklists: new ones are added, unchanged ones replaced, and ones changed on the device merged,
        /// newest change winning; the one in use is left to the screen using it.
        /// </summary>
        public virtual void InsertOrMergeDownloaded(string animalGroupBPNumber, List<ChecklistWithChecklistMembership> downloadedChecklists, DateTime downloadStartTime, Guid? currentChecklistId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // The checklist whose id is currentChecklistId is skipped; a null id skips
                    // none.
                    foreach (var downloaded in downloadedChecklists.Where(x => x.Id != currentChecklistId))
                    {
                        var local = _connection.Find<Checklist>(downloaded.Id);
                        // A download without animals counts as an empty list, which for a replaced
                        // checklist clears its memberships.
                        var downloadedAnimals = downloaded.Animals ?? new List<ChecklistMembership>();
                        // With nothing pending locally (no row, or status Uploaded), the download
                        // replaces the checklist and all its memberships. It is marked Uploaded
                        // and Downloaded and given this herd.
                        if (local == null || local.Status == ChecklistStatus.Uploaded)
                        {
                            downloaded.AnimalGroupBPNumber = animalGroupBPNumber;
                            downloaded.Status = ChecklistStatus.Uploaded;
                            downloaded.Downloaded = true;
                            _connection.InsertOrReplace(downloaded, typeof(Checklist));
                            _connection.Table<ChecklistMembership>().Delete(x => x.ChecklistId == downloaded.Id);
                            _connection.InsertAll(downloadedAnimals, typeof(ChecklistMembership));
                            continue;
                        }

                        // Otherwise the local row has unsent changes, so it is merged with the
                        // download and the merged local row is written.
                        ChecklistMergeService.MergeChecklistData(local, downloaded);
                        _connection.Update(local);

                        // Memberships are matched by id: ones known locally are merged and
                        // updated, new ones are inserted, and local ones missing from the download
                        // are kept.
                        var localAnimals = Memberships(local.Id, animalGroupBPNumber, false).ToDictionary(x => x.Id);
                        foreach (var membership in downloadedAnimals)
                        {
                            if (localAnimals.TryGetValue(membership.Id, out var localMembership))
                            {
                                ChecklistMergeService.MergeChecklistMembership(localMembership, membership);
                                _connection.Update(localMembership);
                            }
                            else
                            {
                                _connection.Insert(membership, typeof(ChecklistMembership));
                            }
                        }
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Herd and checklist filters run in SQL; the deleted filter runs in memory after ToList.
        /// This takes no lock, so callers have to hold it.
        /// </summary>
        private List<ChecklistMembership> Memberships(Guid checklistId, string animalGroupBPNumber, bool excludeDeleted)
        {
            return _connection.Table<ChecklistMembership>()
                .Where(x => x.ChecklistId == checklistId && x.AnimalGroupBPNumber == animalGroupBPNumber)
                .ToList()
                .Where(x => !excludeDeleted || !x.Deleted)
                .ToList();
        }

        /// <summary>
        /// Reads this herd's checklist, lets change alter it, then stamps user, time and status and
        /// writes the row. When the checklist is not found, change is never called. The stamps come
        /// after change, so they override any it sets.
        /// </summary>
        private void Change(Guid checklistId, string animalGroupBPNumber, string userId, ChecklistStatus status, Action<Checklist> change)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var checklist = _connection.Table<Checklist>().Where(x => x.Id == checklistId && x.AnimalGroupBPNumber == animalGroupBPNumber).FirstOrDefault();
                if (checklist == null)
                {
                    return;
                }

                change?.Invoke(checklist);
                checklist.LastModifiedByUserId = userId;
                checklist.LastModifiedDate = DateTime.Now;
                checklist.Status = status;
                _connection.Update(checklist);
            }
        }
    }
}
