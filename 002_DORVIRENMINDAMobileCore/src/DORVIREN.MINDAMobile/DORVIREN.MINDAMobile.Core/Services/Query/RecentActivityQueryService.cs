/*
 * Keeps a per-herd local cache of recent activity rows, the event data that decorates them and the
 * users who submitted them, all reached through one SQLite connection. Most methods wrap their
 * table work in a QueryServiceLocker built from the shared _lock object, and every delete method
 * also runs inside a connection transaction. Activity rows are written in batches and trimmed by
 * count or age. They are then read back and folded into quarter-hour summaries with a display name
 * each. Event data is copied from holding-pen events that match the herd's activity ids, dropped
 * once no activity row refers to it, and given animal identifiers either from its own event data
 * or from a historic animal response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using SQLite;
using SQLiteNetExtensions.Extensions;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// Declares no fields of its own; every query uses the connection and lock object inherited
    /// from QueryServiceBase.
    /// </summary>
    public class RecentActivityQueryService : QueryServiceBase<RemovalReason>
    {
        /// <summary>
        /// The parameterless form gives the base a null connection and a new lock object that no
        /// other instance shares.
        /// </summary>
        public RecentActivityQueryService() : base(null, new object()) { }

        public RecentActivityQueryService(SQLiteConnection context, object contextLock) : base(context, contextLock) { }

        /// <summary>
        /// sqlite-net turns the Where into SQL, so only the given herd's rows are read, and an
        /// unknown herd number gives an empty list.
        /// </summary>
        public virtual List<RecentActivity> GetAllForHerd(string animalGroupBpNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<RecentActivity>()
                    .Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber)
                    .ToList();
            }
        }

        // simple list of identifiers used to find associated events, and then used to decorate activity with event information when rendering
        public virtual List<Guid> GetRecentActivityByHerdActivityIds(string animalGroupBpNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Distinct collapses repeated ActivityIds so each id appears once in the Contains
                // filters that use this list.
                return _connection.Table<RecentActivity>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber)
                                   .Select(x => x.ActivityId).Distinct().ToList();
            }
        }

        // Regroup Activity List by Type and Breakdown by User, to ensure full info regardless of paging.
        // re-grouping is needed to provide down stream code with the params for query, and to provide ease of pagination from db
        // paging is not possible on this grouped data
        public virtual List<RecentActivitySummary> GetRecentActivitySummary(string animalGroupBPNumber)
        {
            // defaults
            string defaultUserName = "A user";
            // GetAllForHerd and GetUsers each take their own locker, and the grouping below then
            // works on the in-memory copy without one.
            var allRecentActivities = GetAllForHerd(animalGroupBPNumber);

            // collapse to a list of unique user id's
            var creatorUserIds = allRecentActivities.Where(activity => int.TryParse(activity.SubmitterId, out int _))
                                                    .Select(activity => int.Parse(activity.SubmitterId)).Distinct();
            // Ids that fail to parse, including null or empty ones, are left out, so only numeric
            // ids reach the user query.
            var impersonatorIds = allRecentActivities.Where(activity => int.TryParse(activity.ImpersonatorId, out int _))
                                                     .Select(activity => int.Parse(activity.ImpersonatorId)).Distinct();

            // create dictionary for user name lookup
            var allRequiredUserIds = creatorUserIds.Concat(impersonatorIds).ToList();
            // ToDictionary needs each User Id to be unique in the result, and GetUsers filters by
            // Id alone, not by herd.
            var userDictionary = GetUsers(allRequiredUserIds).ToDictionary(user => user.Id, user => user.Username);

            // process RecentActivities to include visible id and submission details
            var activityEvents = new List<RecentActivityEvent>();
            foreach (var recentActivity in allRecentActivities)
            {
                // A failed parse leaves submitterId at 0, so a non-numeric submitter is looked up
                // under key 0 and then usually falls back to the default name.
                int.TryParse(recentActivity.SubmitterId, out int submitterId);
                int.TryParse(recentActivity.ImpersonatorId, out int impersonatorId);

                // lookup names using submitter ids
                var showUserName = defaultUserName;
                // The order of the checks sets the priority: any non-blank ImpersonatorId wins
                // over the Source check, which wins over the dictionary name, and a non-numeric
                // ImpersonatorId still selects the fixed label.
                if (!string.IsNullOrWhiteSpace(recentActivity.ImpersonatorId))
                    showUserName = "DORVIREN";
                else if (recentActivity.Source == "ProtrackShed")
                    showUserName = "Protrack";
                else if (userDictionary.ContainsKey(submitterId))
                    showUserName = userDictionary[submitterId];

                // Each stored row makes one event that carries the chosen display name, so rows by
                // the same person can group together below.
                activityEvents.Add(new RecentActivityEvent
                {
                    ActivityDate = recentActivity.Date,
                    ActivityType = recentActivity.ActivityType,
                    UserName = showUserName,
                    Id = recentActivity.ActivityId,
                    Source = recentActivity.Source,
                    SubmissionType = recentActivity.SubmissionType
                });
            }

            // Each time is floored to its quarter hour. For example, 10:37:42 becomes 10:37:00
            // because the constructor drops seconds and fractions, and then becomes 10:30:00
            // because -37 % 15 is -7.
            const int RECENT_ACTIVITY_CONSOLIDATION_THRESHOLD_MINUTES = 15;
            // Rows merge only when type, submission type, display name, source and bucket all
            // match. ActivityDate is the bucket start, FirstOccurenceTime is the earliest real
            // time, EventIds holds every merged id, and the newest bucket comes first.
            var result = activityEvents.GroupBy(
                                    x => new
                                    {
                                        x.ActivityType,
                                        x.SubmissionType,
                                        x.UserName,
                                        x.Source,
                                        EventDate = new DateTimeOffset(x.ActivityDate.Year,
                                                                       x.ActivityDate.Month,
                                                                       x.ActivityDate.Day,
                                                                       x.ActivityDate.Hour,
                                                                       x.ActivityDate.Minute,
                                                                       0,
                                                                       x.ActivityDate.Offset)
                                            .AddMinutes(-x.ActivityDate.Minute % RECENT_ACTIVITY_CONSOLIDATION_THRESHOLD_MINUTES)
                                    })
                                .Select(g => new RecentActivitySummary
                                {
                                    ActivityType = g.Key.ActivityType,
                                    SubmissionType = g.Key.SubmissionType,
                                    UserName = g.Key.UserName,
                                    Source = g.Key.Source,
                                    ActivityDate = g.Key.EventDate,
                                    FirstOccurenceTime = g.Min(x => x.ActivityDate),
                                    EventIds = g.Select(x => x.Id).ToList()
                                })
                                .OrderByDescending(x => x.ActivityDate).ToList();
            return result;
        }

        /// <summary>
        /// The selector uses ?., so this runs as LINQ to objects over the herd's rows, and an empty
        /// herd yields null instead of throwing.
        /// </summary>
        public virtual int? GetMaxRecentActivityRowId(string animalGroupBpNumber)
        {
            return _connection.Table<RecentActivity>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber).Max(x => x?.Id);
        }

        public virtual void AddOrUpdateRecentActivities(List<RecentActivity> recentActivities)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // InsertOrReplaceAll replaces rows that share a primary key, so activities that
                // are already cached are overwritten rather than duplicated.
                var batches = recentActivities.Batch(500);
                foreach (var batch in batches)
                {
                    _connection.InsertOrReplaceAll(batch);
                }
            }
        }

        public virtual void DeleteRecentActivitiesBeyondMaximum(string animalGroupBpNumber, int maximumRows)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The count and the delete share one transaction, so the excess is worked out
                // against the same rows that are removed.
                _connection.RunInTransaction(() =>
                {
                    var recordCount = _connection.Table<RecentActivity>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber).Count();
                    // Nothing goes at or below the limit. With maximumRows 100, 99 rows return
                    // here, 100 rows give Take(0), and 120 rows delete 20.
                    if (recordCount < maximumRows) return;

                    var recordsToDelete = _connection.Table<RecentActivity>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber).Take(recordCount - maximumRows).ToList();
                    _connection.DeleteAll(recordsToDelete);
                });
            }
        }

        // critical as we underlay the computated local cache directly with events in the recent activities view so all is still performative. 
        public virtual void DeleteOldRecentActivities(string animalGroupBpNumber, DateTime dateTime)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The DateTime converts to a DateTimeOffset with the local offset unless its Kind
                // is Utc. The result is the cutoff compared with each row's Date.
                var timeOffset = (DateTimeOffset)dateTime;
                _connection.RunInTransaction(() =>
                {
                    // Rows strictly older than the cutoff are removed, and a row dated exactly at
                    // it stays.
                    var recordsToDelete = _connection.Table<RecentActivity>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber && x.Date < timeOffset).ToList();
                    _connection.DeleteAll(recordsToDelete);
                });
            }
        }

        public virtual List<RecentActivityData> GetEventData(IEnumerable<Guid> ids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Matches by ActivityId alone, so rows from any herd whose id is in ids are
                // returned.
                return _connection.Table<RecentActivityData>().Where(x => ids.Contains(x.ActivityId)).ToList();
            }
        }

        public virtual void CacheHoldingPenEventData(string animalGroupBpNumber)
        {
            // The ids are read before this method's own locker is entered. The holding-pen query
            // then keeps only events whose Id is one of the herd's activity ids.
            var activityIds = GetRecentActivityByHerdActivityIds(animalGroupBpNumber);
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var events = _connection.Table<HoldingPenEvent>()
                    .Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber && activityIds.Contains(x.Id))
                    .ToList();
                // StoreHoldingPenData opens its own locker while this one is still in scope.
                StoreHoldingPenData(events);
            }
        }

        public virtual void StoreHoldingPenData(List<HoldingPenEvent> holdingPenEvents)
        {
            // Each holding-pen event becomes one RecentActivityData through its constructor before
            // the locker is taken, and the writes then replace by primary key batch by batch.
            var recentActivityEventData = holdingPenEvents.Select(x => new RecentActivityData(x)).ToList();

            using (new QueryServiceLocker(_lock, ToString()))
            {
                var batches = recentActivityEventData.Batch(500);
                foreach (var batch in batches)
                {
                    _connection.InsertOrReplaceAll(batch);
                }
            }
        }

        public virtual List<Guid> GetEventDataIds(string animalGroupBpNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // These are the herd's distinct ActivityIds that already have cached event data,
                // which FindMissingEventIds and DeleteObsoleteEventData compare against.
                return _connection.Table<RecentActivityData>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber)
                                  .Select(x => x.ActivityId).Distinct().ToList();
            }
        }

        public virtual List<Guid> FindMissingEventIds(string animalGroupBpNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Starts from the herd's distinct activity ids and passes them to ButNot with the
                // ids from GetEventDataIds, which opens its own locker inside this one.
                return _connection.Table<RecentActivity>().Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber)
                    .Select(x => x.ActivityId).Distinct().ToList()
                    .ButNot(GetEventDataIds(animalGroupBpNumber)).ToList();
            }
        }

        public virtual void DeleteObsoleteEventData(string animalGroupBpNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Both id reads and the delete run in one transaction, so the difference is taken
                // from the same rows that get deleted.
                _connection.RunInTransaction(() =>
                {
                    // find ids to delete
                    var eventDataIdsToCheck = GetEventDataIds(animalGroupBpNumber);
                    var allActivityIds = GetRecentActivityByHerdActivityIds(animalGroupBpNumber);
                    // Except is a lazy set difference that is used by the query below. With event
                    // data ids {A, B, C} and activity ids {A, C}, only B's rows are deleted.
                    var deletableIds =  eventDataIdsToCheck.Except(allActivityIds);

                    // delete 'Orphaned' eventData which is no longer required laying under the visible recentActivities
                    var recordsToDelete = _connection.Table<RecentActivityData>()
                                          .Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber && 
                                                      deletableIds.Contains(x.ActivityId)).ToList();
                    _connection.DeleteAll(recordsToDelete);
                });
            }
        }

        public virtual List<HistoricAnimalWithRecentActivityId> GetHistoricAnimals(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Keeps rows of none of the three NaitOnly types that still lack a PreferredId.
                // The explicit null test keeps rows with no key, which SQL would otherwise drop,
                // because NULL <> -1 is unknown rather than true.
                var naitOnlyAnimalEvents = _connection.Table<RecentActivityData>()
                    .Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber &&
                                x.ActivityType != RecentActivityLandingPageType.NaitOnlyRegister &&
                                x.ActivityType != RecentActivityLandingPageType.NaitOnlyRemoval &&
                                x.ActivityType != RecentActivityLandingPageType.NaitOnlyFeederCalf &&
                                (x.AnimalKey != -1 || x.AnimalKey == null) &&
                                (x.PreferredId == "" || x.PreferredId == null))
                    .ToList();

                // Grouping by AnimalKey and taking the last row after sorting by ActivityDate
                // leaves the latest row per key. For example, key 7 with rows at 09:00 and 11:00
                // yields only the 11:00 row, and all null keys share one group.
                if (naitOnlyAnimalEvents != null && naitOnlyAnimalEvents.Any())
                {
                    // Grouby groups combine singular animalkeys into lists of all the events that relate to that animalKey.
                    // each set of recent activities are linked to particular events for that animal.
                    return naitOnlyAnimalEvents.GroupBy(x => x.AnimalKey)
                        .Select(group => group.OrderBy(d => d.ActivityDate).LastOrDefault())
                        .ToList().Select(x => new HistoricAnimalWithRecentActivityId(x)).ToList();
                }

                return new List<HistoricAnimalWithRecentActivityId>();
            }
        }

        public virtual void RepairHistoricNaitOnlyAnimals(string animalGroupBPNumber)
        {
            // The read runs under one locker, the identifiers are built outside any locker, and a
            // second locker covers only the write.
            List<RecentActivityData> dataToRepair = new List<RecentActivityData>();

            using (new QueryServiceLocker(_lock, ToString()))
            {
                // query for NAIT Only animals
                dataToRepair = _connection.Table<RecentActivityData>()
                    .Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber &&
                                    (x.ActivityType == RecentActivityLandingPageType.NaitOnlyRegister
                                    || x.ActivityType == RecentActivityLandingPageType.NaitOnlyRemoval
                                    || x.ActivityType == RecentActivityLandingPageType.NaitOnlyFeederCalf) &&
                                    (x.AnimalKey == -1 || x.AnimalKey == null) &&
                                    (x.PreferredId == "" || x.PreferredId == null))
                    .ToList();
            }

            if (dataToRepair.Any())
            {
                foreach (var dataItem in dataToRepair)
                {
                    // always rebuild directly from eventdata
                    dataItem.PreferredId = RecentActivityHelper
                        .GetAnimalIdentifier(dataItem.EventData, animalGroupBPNumber, dataItem.ActivityType);
                }

                using (new QueryServiceLocker(_lock, ToString()))
                {
                    // Passing false stops UpdateAll from wrapping the updates in a transaction of
                    // its own, and each row is updated by its primary key.
                    _connection.UpdateAll(dataToRepair, false);
                }
            }
        }

        public virtual void UpdateMissingIdentifiers(IEnumerable<Guid> historicAnimalActivityIds, HistoricAnimalResponse historicAnimalData)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // GetEventData opens its own locker inside this one and matches rows of any herd
                // by ActivityId.
                var recentActivityData = GetEventData(historicAnimalActivityIds);
                foreach (var recentActivity in recentActivityData)
                {
                    // extract the animal key from raw event data, default if not parsed yet
                    var animalKey = recentActivity.AnimalKey ?? RecentActivityHelper.ParseAnimalKey(recentActivity.EventData);
                    // The first animal with a matching key supplies FormattedId. With no match, ?.
                    // yields null and PreferredId is cleared, and a matched animal needs a
                    // non-null PreferredIdentifier.
                    var preferredId = historicAnimalData.Animal.Where(x => x.AnimalKey == animalKey).FirstOrDefault()?.PreferredIdentifier.FormattedId;
                    recentActivity.PreferredId = preferredId;
                }

                // Every fetched record is written back, including those whose PreferredId became
                // null.
                _connection.UpdateAll(recentActivityData, false);
            }
        }

        public virtual User GetUser(int id, string animalGroupBpNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Both Id and herd must match, and the call returns null when no user does.
                return _connection.Table<User>()
                    .Where(x => x.Id == id && x.AnimalGroupBpNumber == animalGroupBpNumber)
                    .FirstOrDefault();
            }
        }

        public virtual List<User> GetUsers(IEnumerable<int> ids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Unlike GetUser, this has no herd filter, so a user row from any herd with a
                // listed Id is returned.
                return _connection.Table<User>().Where(x => ids.Contains(x.Id)).ToList();
            }
        }

        public virtual void AddOrUpdateUsers(IEnumerable<User> users)
        {
            // One locker covers the whole loop, because AddOrUpdateUser takes none of its own.
            using (new QueryServiceLocker(_lock, ToString()))
            {
                foreach (var user in users) // DataUpdateTool sends "users in page" not a "user page", this logic ignores the default paging for db with default to 20 users. 
                {
                    AddOrUpdateUser(user);
                }
            }
        }

        private void AddOrUpdateUser(User user)
        {
            // Existence is checked by Id alone across all herds. A new Id is inserted, and
            // otherwise Update writes the passed object over the row matched by its primary key.
            var dataUser = _connection.Table<User>().Where(x => x.Id == user.Id).FirstOrDefault();
            if (dataUser == null)
            {
                _connection.Insert(user);
                Console.WriteLine("Sucessfully Added");
            }
            else
                _connection.Update(user);
        }

        public virtual void DeleteInactiveUsers(string animalGroupBpNumber, DateTime dateTime)
        {

            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Removes the herd's users whose MostRecentActivity is strictly before dateTime.
                // The DateTime is compared as given, without the offset conversion used for
                // activities.
                _connection.RunInTransaction(() =>
                {
                    var recordsToDelete = _connection.Table<User>().Where(x => x.MostRecentActivity < dateTime && x.AnimalGroupBpNumber == animalGroupBpNumber).ToList();
                    _connection.DeleteAll(recordsToDelete);
                });
            }
        }
    }
}
