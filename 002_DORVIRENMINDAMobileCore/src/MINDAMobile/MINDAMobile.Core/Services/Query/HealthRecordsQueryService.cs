using System;
using System.Collections.Generic;
using System.Linq;

using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

using SQLiteNetExtensions.Extensions;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// Query service for health records and their planned doses. Each public method, apart from
    /// CheckForReadyCompleteEvents and the Delete(HealthRecord) override, wraps its work in a
    /// QueryServiceLocker on the shared lock.
    /// </summary>
    public class HealthRecordsQueryService : QueryServiceBase<HealthRecord>
    {
        /// <summary>
        /// Resolved from the IoC container on every access instead of being held in a field.
        /// </summary>
        AutoMapperManager AutoMapper => DORVIREN.MINDASuite.Core.Infrastructure.IoC.Get<AutoMapperManager>();

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(HealthRecordsQueryService)}";

        /// <summary>
        /// Passes a null connection and a lock object that no other service shares.
        /// </summary>
        public HealthRecordsQueryService() : base(null, new object()) { }

        public HealthRecordsQueryService(SQLite.SQLiteConnection connection, object contextLock) : base(connection, contextLock) { }

        public HealthRecord Get(Guid id)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                return _connection.FindWithChildren<HealthRecord>(id);
            }
        }

        /// <summary>
        /// Clears the pending flag on the record, and also on one of its doses when plannedDoseId
        /// is given. Does nothing if the record is not found.
        /// </summary>
        public void ResolvePendingChanges(Guid healthRecordId, Guid? plannedDoseId = null)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                HealthRecord hr = Get(healthRecordId);
                if (hr != null)
                {
                    hr.HasPendingChanges = false;
                    _connection.Update(hr);

                    if(plannedDoseId != null)
                    {
                        // Only doses already loaded as children of the record are searched, so a
                        // dose id from another record is ignored.
                        PlannedDose pd = hr.PlannedDoses.FirstOrDefault(x => x.Id == plannedDoseId.Value);
                        if(pd != null)
                        {
                            pd.HasPendingChanges = false;
                            _connection.Update(pd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one row per health record of the herd. The row holds the dose count and the time
        /// between the record's two latest planned doses.
        /// </summary>
        public virtual List<RecentTreatment> GetDistinctForHerd(string animalGroupBPNumber, string[] diagnoses = null)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Adds one placeholder per diagnosis so the codes are passed as parameters, never
                // spliced into the SQL. For three codes this gives "in (?, ?, ?)".
                string diagnosesQuery = diagnoses != null ? $"and hr.{nameof(HealthRecord.DiagnosisCode)} in ({string.Join(", ", diagnoses.Select(x => "?"))})" : "";

                // The CTE tags each record's latest PlannedTime as DoseIndex 0 and the one before
                // it as DoseIndex 1. UNION drops duplicate rows when several doses share the same
                // time. The d2 join pairs index 0 with index 1, so PlannedDosesDiff is previous
                // minus latest, in the stored time unit. It is null when a record has fewer than
                // two distinct times.
                string query = $@"
WITH plannedDoseTimes AS (
-- get latest dose
	select * from (
	select
		d.{nameof(PlannedDose.HealthRecordId)},
		d.{nameof(PlannedDose.PlannedTime)},
		0 as DoseIndex
	from {nameof(PlannedDose)} d
	where d.{nameof(PlannedDose.PlannedTime)} = (
		select x.{nameof(PlannedDose.PlannedTime)} from {nameof(PlannedDose)} x
		where x.{nameof(PlannedDose.HealthRecordId)} = d.{nameof(PlannedDose.HealthRecordId)}
		order by x.{nameof(PlannedDose.PlannedTime)} desc
		limit 1))

-- get previous dose
union
	select * from (
	select
		d.{nameof(PlannedDose.HealthRecordId)},
		d.{nameof(PlannedDose.PlannedTime)},
		1 as DoseIndex
	from {nameof(PlannedDose)} d
	where d.{nameof(PlannedDose.PlannedTime)} = (
		select x.{nameof(PlannedDose.PlannedTime)} from {nameof(PlannedDose)} x
		where x.{nameof(PlannedDose.HealthRecordId)} = d.{nameof(PlannedDose.HealthRecordId)}
		order by x.{nameof(PlannedDose.PlannedTime)} desc
		limit 1 offset 1))
)

-- get difference between
SELECT distinct
	hr.{nameof(HealthRecord.CreatedDate)}
	, hr.{nameof(HealthRecord.DoseAmount)}
	, hr.{nameof(HealthRecord.DoseUnitOfMeasure)}
	, hr.{nameof(HealthRecord.MeatWithholdingDays)}
	, hr.{nameof(HealthRecord.MilkWithholdingDuration)}
	, hr.{nameof(HealthRecord.MilkWithholdingUnitOfDuration)}
	, hr.{nameof(HealthRecord.PlannedDoseCount)}
	, doses.DoseCount as {nameof(RecentTreatment.PlannedDosesCount)}
	, hr.{nameof(HealthRecord.TreatmentCode)}
	, hr.{nameof(HealthRecord.TreatmentDescription)}
	, doses.{nameof(PlannedDose.HealthRecordId)}
	, (d2.{nameof(PlannedDose.PlannedTime)} - d1.{nameof(PlannedDose.PlannedTime)}) as {nameof(RecentTreatment.PlannedDosesDiff)}
FROM {nameof(HealthRecord)} hr
LEFT JOIN (select {nameof(PlannedDose.HealthRecordId)}, count(*) as DoseCount from {nameof(PlannedDose)} group by {nameof(PlannedDose.HealthRecordId)}) doses ON doses.{nameof(PlannedDose.HealthRecordId)} = hr.{nameof(HealthRecord.Id)}
LEFT JOIN plannedDoseTimes d1 ON d1.{nameof(PlannedDose.HealthRecordId)} = hr.Id
LEFT JOIN plannedDoseTimes d2 ON d2.{nameof(PlannedDose.HealthRecordId)} = hr.Id and d2.DoseIndex > d1.DoseIndex
WHERE hr.{nameof(HealthRecord.AnimalGroupBPNumber)} = ?
{diagnosesQuery}";

                // The order must match the placeholders: the herd number comes first, then the
                // diagnoses in array order.
                List<object> args = new List<object> { animalGroupBPNumber };
                if (diagnoses != null)
                {
                    args.AddRange(diagnoses);
                }

                return _connection.Query<RecentTreatment>(query, args.ToArray());
            }
        }

        public virtual List<HealthRecord> GetAllForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Doses are loaded separately instead of with FindWithChildren so that they can be
                // fetched in batches.
                List<HealthRecord> herdHealthRecords = _connection.Table<HealthRecord>().Where(hr => hr.AnimalGroupBPNumber == animalGroupBPNumber).ToList();
                IEnumerable<Guid> healthRecordIds = herdHealthRecords.Select(x => x.Id);

                List<PlannedDose> plannedDoses = new List<PlannedDose>();

                //sqlite has a specific number of variables (from the query portion "where healthrecordid in (id1, id2, ...)
                //running into one query with an "in" condition with many variabls will cause an api exception
                //we're running into this issue on android because the healthrecordids have followed the owner
                //when transferring owners (health records need to follow the animals).  This guarentess that we'll stay
                //under the bar for running into this issue
                foreach(IEnumerable<Guid> batch in healthRecordIds.Batch(500))
                {
                    plannedDoses.AddRange(_connection.Table<PlannedDose>().Where(x => batch.Contains(x.HealthRecordId)).ToList());
                }
                //end avoid api issue wth too many variables

                herdHealthRecords.ForEach(hr => hr.PlannedDoses = plannedDoses.Where(pd => pd.HealthRecordId == hr.Id).OrderBy(pd => pd.PlannedTime).ToList());
                return herdHealthRecords;
            }
        }

        public virtual List<HealthRecord> GetAllForHerdWithDiagnoses(string animalGroupBPNumber, string[] diagnoses)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                List<HealthRecord> herdHealthRecords = _connection.Table<HealthRecord>().Where(hr => hr.AnimalGroupBPNumber == animalGroupBPNumber && diagnoses.Contains(hr.DiagnosisCode)).ToList();
                IEnumerable<Guid> healthRecordIds = herdHealthRecords.Select(x => x.Id);

                List<PlannedDose> plannedDoses = new List<PlannedDose>();

                //sqlite has a specific number of variables (from the query portion "where healthrecordid in (id1, id2, ...)
                //running into one query with an "in" condition with many variabls will cause an api exception
                //we're running into this issue on android because the healthrecordids have followed the owner
                //when transferring owners (health records need to follow the animals).  This guarentess that we'll stay
                //under the bar for running into this issue
                foreach (IEnumerable<Guid> batch in healthRecordIds.Batch(500))
                {
                    plannedDoses.AddRange(_connection.Table<PlannedDose>().Where(x => batch.Contains(x.HealthRecordId)).ToList());
                }
                //end avoid api issue wth too many variables

                herdHealthRecords.ForEach(hr => hr.PlannedDoses = plannedDoses.Where(pd => pd.HealthRecordId == hr.Id).OrderBy(pd => pd.PlannedTime).ToList());
                return herdHealthRecords;
            }
        }

        /// <summary>
        /// Promotes the pending complete event for this plan to ReadyForUpload once none of its
        /// doses has pending changes. CleanUpPendingCompleteHealthPlanEvents calls it while holding
        /// the lock.
        /// </summary>
        public void CheckForReadyCompleteEvents(Guid healthRecordId)
        {
            //if there are no health record or any units with pending changes, mark the event as ready for complete
            HealthRecord hr = Get(healthRecordId);
            if (hr == null || hr.PlannedDoses.Any(x => x.HasPendingChanges)) return;

            // HealthPlanId lives in the mapped Data, so every pending complete event is read and
            // mapped before filtering. Only the first match is updated.
            CompleteHealthPlanEvent activityEvent = _connection.Table<AnimalEvent>().Where(x => x.EventTypeId == (int)EventType.CompleteHealthPlan && x.Status == EventStatus.Pending).ToList().Select(x => AutoMapper.Mapper.Map<CompleteHealthPlanEvent>(x)).ToList().FirstOrDefault(x => x.Data.HealthPlanId == healthRecordId);
            if (activityEvent != null)
            {
                activityEvent.Status = EventStatus.ReadyForUpload;
                _connection.Update(activityEvent, typeof(AnimalEvent));
            }
        }

        /// <summary>
        /// Re-checks every pending complete event. This lets events that were held back by unsynced
        /// doses move on once those doses are resolved.
        /// </summary>
        public void CleanUpPendingCompleteHealthPlanEvents()
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                List<AnimalEvent> events = _connection.Table<AnimalEvent>().Where(x => x.EventTypeId == (int)EventType.CompleteHealthPlan && x.Status == EventStatus.Pending).ToList();

                foreach (AnimalEvent gpsEvent in events)
                {
                    CompleteHealthPlanEvent activityEvent = AutoMapper.Mapper.Map<CompleteHealthPlanEvent>(gpsEvent);
                    CheckForReadyCompleteEvents(activityEvent.Data.HealthPlanId);
                }
            }
        }

        public List<PlannedDose> GetAllPendingDoses(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // Midnight seven days ahead. At 15:00 on 3 Mar the cutoff is 00:00 on 10 Mar, so
                // doses planned up to the end of 9 Mar are included.
                DateTime cutOffDate = DateTime.Now.AddDays(7).Date;

                List<HealthRecord> healthRecords = _connection.GetAllWithChildren<HealthRecord>(x => x.IsCompleted == false && x.AnimalGroupBPNumber == animalGroupBPNumber && x.IsHealthPlan);

                List<PlannedDose> all = new List<PlannedDose>();

                foreach (HealthRecord hr in healthRecords)
                {
                    if(hr.PlannedDoses.Any())
                    {
                        // When every dose has been administered, only the last one in loaded order
                        // is returned. This keeps the open plan visible.
                        if(!hr.PlannedDoses.Any(x => x.AdministeredTime == null))
                        {
                            all.Add(hr.PlannedDoses.Last());
                        }
                        else
                        {
                            all.AddRange(hr.PlannedDoses.Where(x => x.AdministeredTime == null && x.PlannedTime < cutOffDate));
                        }
                    }
                }

                return all.OrderBy(x => x.PlannedTime).ToList();
            }
        }

        public virtual PlannedDose GetDoseById(Guid doseId)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                PlannedDose foundDose = _connection.FindWithChildren<PlannedDose>(doseId);
                // The parent is loaded through Get so it comes with its own dose list.
                foundDose.HealthRecord = Get(foundDose.HealthRecordId);

                return foundDose;
            }
        }

        public void Delete(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                List<HealthRecord> healthRecords = _connection.GetAllWithChildren<HealthRecord>(x => x.AnimalGroupBPNumber == animalGroupBPNumber);

                foreach (HealthRecord hr in healthRecords)
                {
                    // Doses are deleted before their record, so no dose row is left pointing at a
                    // deleted record.
                    foreach (PlannedDose dose in hr.PlannedDoses)
                    {
                        _connection.Delete(dose);
                    }

                    _connection.Delete(hr);
                }
            }
        }

        public void AddPlannedDose(PlannedDose plannedDose)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                _connection.Insert(plannedDose);
            }
        }

        public void UpdatePlannedDose(PlannedDose plannedDose)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                _connection.Update(plannedDose);
            }
        }

		public override void Update(HealthRecord item)
		{
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                _connection.Update(item);
            }
        }

		public void CompleteHealthPlan(HealthRecord healthPlan)
        {
            using (new QueryServiceLocker(_lock, this.ToString()))
            {
                // A plan with unsynced doses starts as Pending. CheckForReadyCompleteEvents later
                // moves it to ReadyForUpload. EventDate is UTC and CreatedDate is local time.
                var activityEvent = new CompleteHealthPlanEvent
                {
                    Id = Guid.NewGuid(),
                    EventType = EventType.CompleteHealthPlan,
                    AnimalGroupBPNumber = healthPlan.AnimalGroupBPNumber,
                    EventDate = DateTime.Now.ToUniversalTime(),
                    CreatedDate = DateTime.Now,
                    Status = healthPlan.PlannedDoses.Any(x => x.HasPendingChanges) ? EventStatus.Pending : EventStatus.ReadyForUpload,
                    AssociatedAnimals = new List<AssociatedCow>()
                };

                // UpdateData runs after HealthPlanId is set and before the insert.
                activityEvent.Data.HealthPlanId = healthPlan.Id;
                activityEvent.UpdateData();

                _connection.InsertOrReplace(activityEvent, typeof(AnimalEvent));

                // The event row is written first because the cow references it through EventID.
                AssociatedCow cow = new AssociatedCow
                {
                    Id = Guid.NewGuid(),
                    EventID = activityEvent.Id,
                    AnimalKey = healthPlan.AnimalKey,
                    AnimalDisplayID = healthPlan.AnimalDisplay
                };

                activityEvent.AssociatedAnimals.Add(cow);

                _connection.InsertOrReplace(cow);

                healthPlan.IsCompleted = true;
                healthPlan.CompletedDate = DateTime.Now;
                // The pending flag makes UpdateAll keep this local record instead of replacing it
                // with a downloaded copy.
                healthPlan.HasPendingChanges = true;
                _connection.Update(healthPlan);
            }
        }

		/// <summary>
		/// Replaces the herd's local records and doses with downloaded ones inside one transaction.
		/// Rows with pending changes are kept as they are. Any failure rolls back the whole update.
		/// </summary>
		public void UpdateAll(IEnumerable<HealthRecord> downloadedHealthRecords, string animalGroupBPNumber)
		{
            try
			{
                var downloadedHealthRecordIds = downloadedHealthRecords.Select(x => x.Id);

                using (new QueryServiceLocker(_lock, this.ToString()))
                {
                    _connection.RunInTransaction(() =>
                    {
                        List<HealthRecord> currentHealthRecords = _connection.Table<HealthRecord>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList();
                        // Only records without pending changes are deleted and replaced.
                        List<HealthRecord> currentFilteredHealthRecords = currentHealthRecords.Where(x => x.HasPendingChanges == false).ToList();

                        List<PlannedDose> currentPlannedDoses = new List<PlannedDose>();

                        //sqlite has a specific number of variables (from the query portion "where healthrecordid in (id1, id2, ...)
                        //running into one query with an "in" condition with many variabls will cause an api exception
                        //we're running into this issue on android because the healthrecordids have followed the owner
                        //when transferring owners (health records need to follow the animals).  This guarentess that we'll stay
                        //under the bar for running into this issue
                        foreach (IEnumerable<Guid> batch in downloadedHealthRecordIds.Batch(500))
                        {
                            // Doses are looked up by downloaded record ids. Only those with no
                            // pending changes are deleted in the next step.
                            currentPlannedDoses.AddRange(_connection.Table<PlannedDose>().Where(x => batch.Contains(x.HealthRecordId)).ToList());
                        }
                        //end avoid api issue wth too many variables

                        _connection.DeleteAll(currentPlannedDoses.Where(x => !x.HasPendingChanges).ToList());
                        _connection.DeleteAll(currentFilteredHealthRecords);

                        // A local record completed today keeps its completion on the downloaded
                        // copy. These downloaded objects must be updated here, before
                        // InsertOrReplaceAll writes them.
                        foreach (HealthRecord deletedHealthRecord in currentFilteredHealthRecords.Where(x => x.CompletedDate != null && x.CompletedDate.Value.Date == DateTime.Now.Date).ToList())
                        {
                            HealthRecord dbHealthRecord = downloadedHealthRecords.FirstOrDefault(x => x.Id == deletedHealthRecord.Id);
                            if (dbHealthRecord != null)
                            {
                                dbHealthRecord.IsCompleted = deletedHealthRecord.IsCompleted;
                                dbHealthRecord.CompletedDate = deletedHealthRecord.CompletedDate;
                            }
                        }

                        IEnumerable<Guid> dbHealthRecordsToKeep = currentHealthRecords.Where(x => x.HasPendingChanges == true).Select(x => x.Id);
                        // Downloaded copies of records with pending changes are skipped so local
                        // edits survive.
                        IEnumerable<HealthRecord> dbHealthRecords = downloadedHealthRecords.Where(x => !dbHealthRecordsToKeep.Contains(x.Id));
                        _connection.InsertOrReplaceAll(dbHealthRecords);

                        //Get all available planned doses
                        IEnumerable<PlannedDose> allPlannedDoses = downloadedHealthRecords.Where(x => x.PlannedDoses != null).SelectMany(x => x.PlannedDoses);

                        //get the doses that we already have
                        IEnumerable<Guid> downloadedPlannedDoseIds = allPlannedDoses.Select(x => x.Id);
                        List<PlannedDose> matchingDoses = new List<PlannedDose>();

                        //sqlite has a specific number of variables (from the query portion "where healthrecordid in (id1, id2, ...)
                        //running into one query with an "in" condition with many variabls will cause an api exception
                        //we're running into this issue on android because the healthrecordids have followed the owner
                        //when transferring owners (health records need to follow the animals).  This guarentess that we'll stay
                        //under the bar for running into this issue
                        foreach (IEnumerable<Guid> batch in downloadedPlannedDoseIds.Batch(500))
                        {
                            // This lookup runs after the delete above, so any dose found here
                            // survived it.
                            matchingDoses.AddRange(_connection.Table<PlannedDose>().Where(x => batch.Contains(x.Id)).ToList());
                        }
                        //end avoid api issue wth too many variables

                        //get the ids of the matching doses
                        IEnumerable<Guid> matchingDoseIds = matchingDoses.Select(x => x.Id);

                        //update all the matching doses that have no changes.
                        _connection.InsertOrReplaceAll(matchingDoses.Where(x => !x.HasPendingChanges));

                        //all doses that don't match need to be brand new
                        //insert them
                        IEnumerable<PlannedDose> dosesToSave = allPlannedDoses.Where(x => !matchingDoseIds.Contains(x.Id));
                        // Doses found above are left out, so a surviving local row is never
                        // replaced by the downloaded copy.
                        _connection.InsertOrReplaceAll(dosesToSave);
                    });
                }
            }
			catch(Exception e)
			{
                // Context is added to the exception, and "throw;" rethrows it with its original
                // stack.
                e.Data["TransactionMethod"] = "HealthRecordsQueryService.UpdateAll";
                e.Data["ActionTried"] = "InsertOrReplace";
                e.Data["animalGroupBPNumber"] = animalGroupBPNumber;

                LogHelper.Error(nameof(HealthRecordsQueryService), e);
                throw;
			}
		}

		/// <summary>
		/// Takes the lock directly instead of through QueryServiceLocker. Relies on hr.PlannedDoses
		/// being loaded, and deletes the doses before the record.
		/// </summary>
		public override void Delete(HealthRecord hr)
		{
            lock(_lock)
            {
                foreach (PlannedDose dose in hr.PlannedDoses)
                {
                    _connection.Delete(dose);
                }

                _connection.Delete(hr);
            }
		}
	}
}
