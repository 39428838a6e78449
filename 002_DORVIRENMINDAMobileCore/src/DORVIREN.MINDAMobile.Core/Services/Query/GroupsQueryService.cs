/*
 * Keeps a herd's groups in three tables: Group rows, GroupMembership rows linking a group id to
 * animal keys, and GroupInterest rows marking a group as a favourite. A group has two ids.
 * DatabaseId is the row's primary key, used by Find and Delete, and Id is the group's id, which is
 * always paired with AnimalGroupBPNumber when the other tables are looked up. Groups move from
 * Editing to ReadyForUpload and Uploading, are read back by GetAllUnsent for upload, and
 * ReplaceAllUploaded merges downloaded groups in while leaving local changes that have not been
 * sent. Public methods take the shared _lock, and the private helpers assume the caller already
 * holds it, often inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.ViewModels;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// A herd's groups (animal sets), their animals, and the groups the user marked as favourites (interest).
    /// </summary>
    public class GroupsQueryService : QueryServiceBase<Group>
    {
        /// <summary>
        /// Passes a null connection and a lock object that no other service shares.
        /// </summary>
        public GroupsQueryService() : base(null, new object())
        {
        }

        public GroupsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        #region Groups

        public virtual Group Get(Guid groupId, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Matches on both the group id and the herd, so a group id from another herd
                // returns null.
                return _connection.Table<Group>().Where(x => x.Id == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber).FirstOrDefault();
            }
        }

        public virtual Group GetByNameType(string name, SetType type, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only herd and type are filtered in the query; the name is compared in memory
                // after trimming and ignoring case, and the first match is returned.
                return _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == type).ToList()
                    .FirstOrDefault(x => string.Equals(x.Name?.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The herd's groups of the type whose names start with <paramref name="name"/> (any case).</summary>
        public virtual List<Group> GetAllStartsWithNameByType(string name, SetType type, string animalGroupBPNumber)
        {
            // A null or blank name becomes an empty prefix, which every name starts with, so it
            // returns all the herd's groups of the type.
            var start = name?.Trim() ?? string.Empty;
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == type).ToList()
                    .Where(x => (x.Name ?? string.Empty).Trim().StartsWith(start, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
        }

        /// <summary>
        /// GroupExists calls Get, which takes the lock itself, so it does not take the lock here.
        /// </summary>
        public virtual bool GroupExists(Guid groupId, string animalGroupBPNumber) => Get(groupId, animalGroupBPNumber) != null;

        /// <summary>The herd's groups with their animal counts and whether the user marked them as favourites.</summary>
        public virtual List<GroupModel> GetAllForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var groups = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList();
                return ToModels(groups, animalGroupBPNumber);
            }
        }

        /// <summary>The groups the animal is in.</summary>
        public virtual List<GroupModel> GetAllForAnimal(string animalGroupBPNumber, int animalKey)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Reads the animal's group ids from the membership table first, then keeps the
                // herd's groups whose Id is in that list.
                var groupIds = _connection.Table<GroupMembership>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.AnimalKey == animalKey)
                    .Select(x => x.GroupId)
                    .ToList();
                var groups = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList()
                    .Where(x => groupIds.Contains(x.Id))
                    .ToList();
                return ToModels(groups, animalGroupBPNumber);
            }
        }

        public override void Add(Group group)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Gives a new row a primary key when the caller has not set one; the generated
                // DatabaseId is written back onto the caller's group.
                if (group.DatabaseId == Guid.Empty)
                {
                    group.DatabaseId = Guid.NewGuid();
                }
                _connection.Insert(group, typeof(Group));
            }
        }

        /// <summary>Saves a new group with its animals.</summary>
        public virtual void CreateGroupFromAnimalKeys(Group group, List<int> animalKeys)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The group, its memberships and its favourite mark are written in one
                // transaction, so a failure leaves none of them.
                _connection.RunInTransaction(() =>
                {
                    if (group.DatabaseId == Guid.Empty)
                    {
                        group.DatabaseId = Guid.NewGuid();
                    }
                    _connection.Insert(group, typeof(Group));
                    InsertMemberships(group.AnimalGroupBPNumber, group.Id, animalKeys);
                    // A group created from animal keys starts out marked as a favourite.
                    SetInterestRow(group.Id, group.AnimalGroupBPNumber, true);
                });
            }
        }

        /// <summary>Saves the group; when MINDA gave it a new id, its animals and interest follow.</summary>
        public override void Update(Group group)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Finds the stored row by primary key. When its Id differs from the incoming
                    // one, membership and interest rows are moved to the new Id before the row is
                    // replaced, so the group keeps its animals and favourite mark; for example, a
                    // row stored with Id X and saved again with Id Y has every GroupMembership and
                    // GroupInterest row with X changed to Y.
                    var saved = _connection.Find<Group>(group.DatabaseId);
                    if (saved != null && saved.Id != group.Id)
                    {
                        _connection.Execute($"UPDATE {nameof(GroupMembership)} SET {nameof(GroupMembership.GroupId)} = ? WHERE {nameof(GroupMembership.GroupId)} = ?", group.Id, saved.Id);
                        _connection.Execute($"UPDATE {nameof(GroupInterest)} SET {nameof(GroupInterest.GroupId)} = ? WHERE {nameof(GroupInterest.GroupId)} = ?", group.Id, saved.Id);
                    }
                    _connection.InsertOrReplace(group, typeof(Group));
                });
            }
        }

        public virtual void Delete(Guid groupId, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Memberships and favourite marks go together with the group in one
                    // transaction, so none are left behind for it.
                    _connection.Table<GroupMembership>().Delete(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber);
                    _connection.Table<GroupInterest>().Delete(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber);
                    _connection.Table<Group>().Delete(x => x.Id == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber);
                });
            }
        }

        public virtual void BeginEditing(Guid groupId, string animalGroupBPNumber) => SetStatus(groupId, animalGroupBPNumber, GroupStatus.Editing);

        public virtual void SetStatus(Guid groupId, string animalGroupBPNumber, GroupStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Group is quoted because GROUP is an SQL keyword; the unquoted membership and
                // interest table names need no quoting.
                _connection.Execute($"UPDATE \"{nameof(Group)}\" SET {nameof(Group.Status)} = ? WHERE {nameof(Group.Id)} = ? AND {nameof(Group.AnimalGroupBPNumber)} = ?",
                    status, groupId, animalGroupBPNumber);
            }
        }

        public virtual void SetStatus(Group group, GroupStatus status)
        {
            // Sets the status on the caller's object too, so it matches the stored row.
            group.Status = status;
            SetStatus(group.Id, group.AnimalGroupBPNumber, status);
        }

        public virtual void SetStatuses(IEnumerable<Group> groups, GroupStatus status)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    foreach (var group in groups)
                    {
                        group.Status = status;
                        // Unlike the single-group SetStatus, this matches rows by DatabaseId, not
                        // by Id and herd, and it also updates each in-memory group.
                        _connection.Execute($"UPDATE \"{nameof(Group)}\" SET {nameof(Group.Status)} = ? WHERE {nameof(Group.DatabaseId)} = ?", status, group.DatabaseId);
                    }
                });
            }
        }

        public virtual void SetCreatedBy(Guid groupId, string animalGroupBPNumber, int userId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // A newly created group records the same user as both creator and last modifier.
                _connection.Execute($"UPDATE \"{nameof(Group)}\" SET {nameof(Group.CreatedById)} = ?, {nameof(Group.ModifiedById)} = ? WHERE {nameof(Group.Id)} = ? AND {nameof(Group.AnimalGroupBPNumber)} = ?",
                    userId, userId, groupId, animalGroupBPNumber);
            }
        }

        public virtual void SetModifiedBy(Guid groupId, string animalGroupBPNumber, int userId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Execute($"UPDATE \"{nameof(Group)}\" SET {nameof(Group.ModifiedById)} = ? WHERE {nameof(Group.Id)} = ? AND {nameof(Group.AnimalGroupBPNumber)} = ?",
                    userId, groupId, animalGroupBPNumber);
            }
        }

        /// <summary>Groups left in editing (the app stopped part way) go on their way to upload.</summary>
        public virtual void ChangeEditingToUploadable()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Uses the ChangeStatus extension with the from and to statuses.
                _connection.ChangeStatus<Group>(GroupStatus.Editing, GroupStatus.ReadyForUpload);
            }
        }

        /// <summary>The groups changed on the device, with their animals, for upload.</summary>
        public virtual List<GroupWithAnimalKeys> GetAllUnsent()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Both ReadyForUpload and Uploading count as unsent, so an upload that stopped
                // part way is picked up again. The animals are read per group with AnimalsOf, one
                // query for each group.
                return _connection.Table<Group>()
                    .Where(x => x.Status == GroupStatus.ReadyForUpload || x.Status == GroupStatus.Uploading)
                    .ToList()
                    .Select(x => new GroupWithAnimalKeys(x, AnimalsOf(x.Id, x.AnimalGroupBPNumber)))
                    .ToList();
            }
        }

        /// <summary>
        /// Replaces the herd's groups with those downloaded, keeping the groups changed on the device and not yet uploaded.
        /// </summary>
        public virtual void ReplaceAllUploaded(List<GroupWithAnimalKeys> downloadedGroups, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    var saved = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList();
                    // Any stored group whose status is not Uploaded counts as a local change; its
                    // Id is kept so that the downloaded copy of it is skipped below.
                    var unsent = saved.Where(x => x.Status != GroupStatus.Uploaded).Select(x => x.Id).ToHashSet();

                    // Only uploaded groups and their memberships are removed. Their GroupInterest
                    // rows stay for now, so a favourite survives if the group is downloaded again.
                    foreach (var group in saved.Where(x => x.Status == GroupStatus.Uploaded))
                    {
                        _connection.Table<GroupMembership>().Delete(x => x.GroupId == group.Id && x.AnimalGroupBPNumber == animalGroupBPNumber);
                        _connection.Delete<Group>(group.DatabaseId);
                    }

                    // Each downloaded group that is not a local change is written with the herd
                    // set and the DatabaseId of its earlier row reused when there was one. For
                    // example, with A uploaded and B ready for upload stored, and A, B and C
                    // downloaded: A is deleted and written again under its old DatabaseId, B keeps
                    // its local version, and C gets a new DatabaseId. The downloaded objects are
                    // changed in place.
                    foreach (var group in downloadedGroups.Where(x => !unsent.Contains(x.Id)))
                    {
                        group.AnimalGroupBPNumber = animalGroupBPNumber;
                        group.DatabaseId = saved.FirstOrDefault(x => x.Id == group.Id)?.DatabaseId ?? Guid.NewGuid();
                        _connection.InsertOrReplace(group, typeof(Group));
                        // A downloaded group with null AnimalKeys is saved with no animals.
                        InsertMemberships(animalGroupBPNumber, group.Id, group.AnimalKeys ?? new List<int>());
                    }

                    // Favourites of groups no longer in the herd go.
                    var groupIds = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).Select(x => x.Id).ToList();
                    // Runs after the inserts, so the list of ids includes both the downloaded
                    // groups and the local changes that were kept.
                    _connection.Table<GroupInterest>().Delete(x => x.AnimalGroupBPNumber == animalGroupBPNumber && !groupIds.Contains(x.GroupId));
                });
            }
        }

        #endregion

        #region Animals

        public virtual List<int> GetAnimals(Guid groupId, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return AnimalsOf(groupId, animalGroupBPNumber);
            }
        }

        /// <summary>The group's animals that are female.</summary>
        public virtual List<int> GetFemaleAnimals(Guid groupId, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var keys = AnimalsOf(groupId, animalGroupBPNumber);
                // Only keys whose Animal rows match the predicate are returned, so keys in the
                // group with no female Animal row are left out. ReadForIds is given a function
                // that builds the predicate from a set of ids.
                return _connection.ReadForIds<Animal, int>(keys, set => x => set.Contains(x.AnimalKey) && x.Sex == Sex.Female)
                    .Select(x => x.AnimalKey)
                    .ToList();
            }
        }

        public virtual bool GroupHasAnimals(Guid groupId, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<GroupMembership>().Where(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber).Count() > 0;
            }
        }

        public virtual void AddAnimal(string animalGroupBPNumber, int animalKey, Guid groupId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The animal is inserted only when it is not already in the group, so adding it
                // twice leaves one membership row.
                if (!AnimalsOf(groupId, animalGroupBPNumber).Contains(animalKey))
                {
                    InsertMemberships(animalGroupBPNumber, groupId, new[] { animalKey });
                }
            }
        }

        public virtual void DeleteAnimals(string animalGroupBPNumber, List<int> animalKeys, Guid groupId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Keys that are not in the group are ignored.
                _connection.Table<GroupMembership>()
                    .Delete(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber && animalKeys.Contains(x.AnimalKey));
            }
        }

        /// <summary>Makes the group's animals exactly <paramref name="animalKeys"/>.</summary>
        public virtual void SetAnimals(string animalGroupBPNumber, Guid groupId, List<int> animalKeys)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Deletes every membership and then inserts the new list in one transaction,
                    // so a null or empty list leaves the group with no animals.
                    _connection.Table<GroupMembership>().Delete(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber);
                    InsertMemberships(animalGroupBPNumber, groupId, animalKeys ?? new List<int>());
                });
            }
        }

        #endregion

        #region Favourites (interest)

        public virtual void SetInterest(Guid groupId, string animalGroupBPNumber, bool interested)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                SetInterestRow(groupId, animalGroupBPNumber, interested);
            }
        }

        /// <summary>Saves the favourite marks of the groups shown.</summary>
        public virtual void SetInterest(string animalGroupBPNumber, List<GroupModel> groups)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Every shown group is written in one transaction, whether it is marked or not, so
                // a group that is unmarked loses its row.
                _connection.RunInTransaction(() => groups.ForEach(x => SetInterestRow(x.Id, animalGroupBPNumber, x.Interested)));
            }
        }

        /// <summary>Marks the herd's group of <paramref name="type"/> called <paramref name="name"/> as a favourite, if the user has no favourites yet.</summary>
        public virtual void AddDefaultInterest(string animalGroupBPNumber, SetType type, string name)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Does nothing once the herd has any favourite at all, so a choice the user has
                // already made is never overridden.
                if (_connection.Table<GroupInterest>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).Count() > 0)
                {
                    return;
                }

                // The name is compared exactly in SQL, with no trimming and no case folding,
                // unlike GetByNameType.
                var group = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == type && x.Name == name).FirstOrDefault();
                if (group != null)
                {
                    SetInterestRow(group.Id, animalGroupBPNumber, true);
                }
            }
        }

        #endregion

        #region Helpers

        private List<int> AnimalsOf(Guid groupId, string animalGroupBPNumber)
        {
            // Helper run without the lock; callers already hold it. It returns the group's animal
            // keys in whatever order the table gives.
            return _connection.Table<GroupMembership>()
                .Where(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber)
                .Select(x => x.AnimalKey)
                .ToList();
        }

        private void InsertMemberships(string animalGroupBPNumber, Guid groupId, IEnumerable<int> animalKeys)
        {
            // Distinct stops repeated keys in the input from making duplicate rows. It does not
            // check rows already stored, so callers clear the group first or check membership
            // before calling.
            _connection.InsertAll(animalKeys.Distinct().Select(key => new GroupMembership
            {
                AnimalGroupBPNumber = animalGroupBPNumber,
                GroupId = groupId,
                AnimalKey = key
            }));
        }

        private void SetInterestRow(Guid groupId, string animalGroupBPNumber, bool interested)
        {
            // Deleting before inserting keeps at most one interest row per group and herd when
            // rows are written through this helper; passing false just removes the mark.
            _connection.Table<GroupInterest>().Delete(x => x.GroupId == groupId && x.AnimalGroupBPNumber == animalGroupBPNumber);
            if (interested)
            {
                _connection.Insert(new GroupInterest { AnimalGroupBPNumber = animalGroupBPNumber, GroupId = groupId });
            }
        }

        private List<GroupModel> ToModels(List<Group> groups, string animalGroupBPNumber)
        {
            // Counts all the herd's memberships in one grouped query and reads its favourites in
            // one more, then joins both onto the groups in memory rather than querying per group.
            var counts = _connection.Query<GroupAnimalCount>(
                    $"SELECT {nameof(GroupMembership.GroupId)} AS {nameof(GroupAnimalCount.GroupId)}, COUNT(*) AS {nameof(GroupAnimalCount.Count)} " +
                    $"FROM {nameof(GroupMembership)} WHERE {nameof(GroupMembership.AnimalGroupBPNumber)} = ? GROUP BY {nameof(GroupMembership.GroupId)}",
                    animalGroupBPNumber)
                .ToDictionary(x => x.GroupId, x => x.Count);
            var interests = _connection.Table<GroupInterest>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber)
                .Select(x => x.GroupId).ToList().ToHashSet();

            return groups.Select(x => new GroupModel(x)
            {
                AnimalCount = counts.TryGetValue(x.Id, out var count) ? count : 0,
                Interested = interests.Contains(x.Id)
            }).ToList();
        }

        #endregion
    }
}
