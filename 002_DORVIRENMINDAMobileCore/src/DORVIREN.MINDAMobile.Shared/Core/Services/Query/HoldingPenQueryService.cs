/*
 * Stores and queries holding-pen events and reference health records in SQLite, with each event
 * keyed by Guid and tied to an animal-group BP number. Every method first takes the lock held by
 * QueryServiceBase through QueryServiceLocker, so services sharing one lock object never touch the
 * connection at the same time. An event counts as pending while ActionAtTime is null.
 * MarkEventsAsActioned stamps that time, and most herd queries then skip the event. UpdateEvents,
 * which applies synced data, keeps stamps younger than one day and clears older ones.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    public class HoldingPenQueryService : QueryServiceBase<HoldingPenEvent>
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(HoldingPenQueryService)}";
        
        /// <summary>
        /// How long an ActionAtTime stamp is honoured by UpdateEvents. For example, an event
        /// stamped Monday 10:00 is still protected by a sync on Tuesday 09:00. A sync on Tuesday
        /// 11:00 computes a cutoff of Monday 11:00, so that event counts as expired.
        /// </summary>
        private static readonly TimeSpan EventActionExpiryTime = TimeSpan.FromDays(1);
        
        /// <summary>
        /// Passes a null connection and a new lock object that no other service shares; only the
        /// second constructor lets services share a connection and lock.
        /// </summary>
        public HoldingPenQueryService()
            : base(null, new object()) { }
        public HoldingPenQueryService(SQLite.SQLiteConnection connection, object contextLock)
            : base(connection, contextLock) { }


        public virtual List<HoldingPenEvent> GetAllForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock))
            {
                return _connection.Table<HoldingPenEvent>().Where(ev => ev.AnimalGroupBpNumber == animalGroupBPNumber && ev.ActionAtTime == null).ToList();
            }
        }

        public virtual List<Guid> GetAllEventIdsForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock))
            {
                return _connection.Table<HoldingPenEvent>().Where(ev => ev.AnimalGroupBpNumber == animalGroupBPNumber && ev.ActionAtTime == null).Select(x => x.Id)
                    .ToList();
            }
        }
        
        public virtual List<HoldingPenEvent> GetAllByDateAndType(string animalGroupBPNumber, DateTimeOffset date, HoldingPenLandingPageType landingPageType)
        {
            using (new QueryServiceLocker(_lock))
            {
                // Herd, pending state and landing page are filtered in SQL first. The date test
                // then runs in memory on the listed rows, comparing local calendar days. For
                // example, in a UTC+1 zone, an event at 23:30 UTC on the 1st matches a date on the
                // 2nd.
                return _connection.Table<HoldingPenEvent>().Where(ev => ev.AnimalGroupBpNumber == animalGroupBPNumber && ev.ActionAtTime == null && ev.LandingPageType == landingPageType).ToList().Where(x => x.Date.ToLocalTime().Date == date.ToLocalTime().Date).ToList();
            }
        }

        public virtual List<HoldingPenEventTypeSummary> GetHoldingPenSummary(string bpNumber)
        {
            using (new QueryServiceLocker(_lock))
            {
                // The three branches split the herd's pending events into disjoint sets: errors,
                // warnings only, and neither; '[]' marks an empty serialised list. An event with
                // both errors and warnings therefore counts only in ErrorCount. The three ?
                // placeholders are all bound to bpNumber. Rows are then grouped in memory by local
                // calendar day and landing page. An event is approvable only when it is neither
                // processing nor in error, so warnings alone never block approval.
                return _connection.Query<HoldingPenEventForSummary>($@"
WITH statusIndicators AS (
-- get animals with errors
	SELECT
		{nameof(HoldingPenEventForSummary.Id)},
		{nameof(HoldingPenEventForSummary.Date)},
		CAST(1 as bit) AS errorIndicator,
		CAST(0 as bit) AS warningIndicator,
		{nameof(HoldingPenEventForSummary.StatusDescription)} = 'Processing' AS isProcessing,
		{nameof(HoldingPenEventForSummary.LandingPageType)}
	FROM {nameof(HoldingPenEvent)}
	WHERE {nameof(HoldingPenEventForSummary.AnimalGroupBpNumber)} = ?
		AND {nameof(HoldingPenEventForSummary.ActionAtTime)} is null
		AND {nameof(HoldingPenEventForSummary.SerialisedErrors)} != '[]'
	
UNION ALL
-- get animals with only warnings
	SELECT
		{nameof(HoldingPenEventForSummary.Id)},
		{nameof(HoldingPenEventForSummary.Date)},
		CAST(0 as bit) AS errorIndicator,
		CAST(1 as bit) AS warningIndicator,
		{nameof(HoldingPenEventForSummary.StatusDescription)} = 'Processing' AS isProcessing,
		{nameof(HoldingPenEventForSummary.LandingPageType)}
	FROM {nameof(HoldingPenEvent)}
	WHERE {nameof(HoldingPenEventForSummary.AnimalGroupBpNumber)} = ?
		AND {nameof(HoldingPenEventForSummary.ActionAtTime)} is null
		AND {nameof(HoldingPenEventForSummary.SerialisedErrors)} = '[]'
		AND {nameof(HoldingPenEventForSummary.SerialisedWarnings)} != '[]'
	
UNION ALL
-- get animals with no errors or warnings
	SELECT
		{nameof(HoldingPenEventForSummary.Id)},
		{nameof(HoldingPenEventForSummary.Date)},
		CAST(0 as bit) AS errorIndicator,
		CAST(0 as bit) AS warningIndicator,
		{nameof(HoldingPenEventForSummary.StatusDescription)} = 'Processing' AS isProcessing,
		{nameof(HoldingPenEventForSummary.LandingPageType)}
	FROM {nameof(HoldingPenEvent)}
	WHERE {nameof(HoldingPenEventForSummary.AnimalGroupBpNumber)} = ?
		AND {nameof(HoldingPenEventForSummary.ActionAtTime)} is null
		AND {nameof(HoldingPenEventForSummary.SerialisedErrors)} = '[]'
		AND {nameof(HoldingPenEventForSummary.SerialisedWarnings)} = '[]'
)

SELECT 
	{nameof(HoldingPenEventForSummary.Id)} AS {nameof(HoldingPenEventForSummary.EventId)},
	{nameof(HoldingPenEventForSummary.Date)} AS {nameof(HoldingPenEventForSummary.EventDate)},
	{nameof(HoldingPenEventForSummary.LandingPageType)} AS {nameof(HoldingPenEventForSummary.LandingPageType)},
	errorIndicator AS {nameof(HoldingPenEventForSummary.HasError)},
	warningIndicator AS {nameof(HoldingPenEventForSummary.HasWarning)},
	isProcessing AS {nameof(HoldingPenEventForSummary.IsProcessing)}
FROM statusIndicators
", bpNumber, bpNumber, bpNumber)
.GroupBy(x => (x.EventDate.ToLocalTime().Date, x.LandingPageType))
.Select(x => new HoldingPenEventTypeSummary
{
	EventDate = x.Key.Date,
	LandingPageType = x.Key.LandingPageType,
	ErrorCount = x.Count(y => y.HasError),
	WarningCount = x.Count(y => y.HasWarning),
	EventApprovable = x.ToDictionary(y => y.EventId, y => !y.IsProcessing && !y.HasError),
	AnyProcessing = x.Any(y => y.IsProcessing)
}).ToList();
            }
        }


        /// <summary>
        /// Applies one sync result for a herd: removals, new or changed events, fresh validation
        /// results and the full set of reference health records.
        /// </summary>
        public virtual void UpdateEvents(
		    string animalGroupBpNumber,
		    List<HoldingPenEvent> newOrUpdatedEvents,
		    List<Guid> approvedOrDeletedEventIds,
		    Dictionary<Guid, EventValidationResults> validationResults,
		    Dictionary<Guid, ReferenceHealthRecord> referenceHealthRecords
		)
        {
			using (new QueryServiceLocker(_lock))
			{
				// Update events
				DateTime actionExpiryTime = DateTime.Now - EventActionExpiryTime;
				// Steps run in one transaction, so a failure rolls back every delete and insert
				// together. The order matters. Removed events are deleted first. Ids whose
				// ActionAtTime falls within the last day are then collected from all herds. New or
				// updated events with those ids are skipped, so incoming data cannot overwrite an
				// event the user is acting on.
				_connection.RunInTransaction(() =>
				{
					// Delete approved or deleted events
					foreach (var batch in approvedOrDeletedEventIds.Batch(batchSize: 500))
					{
						// Deletion is limited to this herd, so a matching id that belongs to
						// another herd is kept.
						_connection.Table<HoldingPenEvent>().Delete(x =>
							x.AnimalGroupBpNumber == animalGroupBpNumber &&
							batch.Contains(x.Id)
						);
						// Recent-activity rows whose ActivityId matches a removed event go with
						// it.
						_connection.Table<RecentActivityData>().Delete(x =>
							x.AnimalGroupBpNumber == animalGroupBpNumber &&
							batch.Contains(x.ActivityId)
						);
					}
					
					// Get events that are currently being acted on
					List<Guid> unexpiredActionEvents = _connection
						.Table<HoldingPenEvent>()
						.Where(x => x.ActionAtTime != null && x.ActionAtTime >= actionExpiryTime)
						.Select(x => x.Id)
						.ToList();
					
					// Overwrite existing events
					_connection.InsertOrReplaceAll(newOrUpdatedEvents.Where(x => !unexpiredActionEvents.Contains(x.Id)));

					// Update validation status for remaining events
					foreach (var batch in validationResults.Batch(batchSize: 500))
					{
						// Events are fetched by id alone, without a herd filter. Ids that have no
						// stored row are skipped silently.
						List<Guid> keys = batch.Select(x => x.Key).ToList();
						List<HoldingPenEvent> events = _connection.Table<HoldingPenEvent>().Where(x => keys.Contains(x.Id)).ToList();
						foreach (HoldingPenEvent ev in events)
						{
							// This indexer cannot miss, because every fetched id came from this
							// batch's keys.
							var valRes = validationResults[ev.Id];
							ev.Errors = valRes.Errors;
							ev.Warnings = valRes.Warnings;
							ev.FinalValidationStatus = valRes.FinalValidationStatus;
							ev.Status = valRes.Status;
							ev.StatusDescription = valRes.StatusDescription;

							// A stamp survives only when it is under a day old. Older stamps are
							// reset to null, which makes the event pending again in the herd
							// queries.
							if (!unexpiredActionEvents.Contains(ev.Id))
							{
								ev.ActionAtTime = null;
							}
						}
						
						_connection.InsertOrReplaceAll(events);
					}
					
					// We replace all of the reference health records for simplicity
					_connection.DeleteAll<ReferenceHealthRecord>();
					// DeleteAll has no herd filter, so the records of every herd are replaced. An
					// empty dictionary leaves the table empty.
					if (referenceHealthRecords.Any())
						_connection.InsertAll(referenceHealthRecords.Values);
				});
            }
        }

        /// <summary>
        /// All events in the call share one timestamp. Ids that belong to another herd, or that are
        /// not stored, are ignored.
        /// </summary>
        public virtual void MarkEventsAsActioned(IEnumerable<Guid> eventIds, string animalGroupBpNumber)
        {
	        using (new QueryServiceLocker(_lock))
	        {
		        DateTime time = DateTime.Now;
		        foreach (var batch in eventIds.Batch(batchSize: 500))
		        {
			        List<HoldingPenEvent> events = _connection
				        .Table<HoldingPenEvent>()
				        .Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber && batch.Contains(x.Id))
				        .ToList();

			        foreach (HoldingPenEvent ev in events)
			        {
				        ev.ActionAtTime = time;
			        }
			        
			        _connection.UpdateAll(events);
		        }
	        }
        }

        /// <summary>
        /// Status 1 and StatusDescription "Processing" make GetHoldingPenSummary treat these events
        /// as processing, so they are not approvable. Clearing FinalValidationStatus makes them
        /// eligible again for MockEditedEventsAsValidated.
        /// </summary>
        public virtual void MarkEventsAsUploaded(IEnumerable<Guid> eventIds, string animalGroupBpNumber)
        {
	        using (new QueryServiceLocker(_lock))
	        {
		        foreach (var batch in eventIds.Batch(batchSize: 500))
		        {
			        List<HoldingPenEvent> events = _connection
				        .Table<HoldingPenEvent>()
				        .Where(x => x.AnimalGroupBpNumber == animalGroupBpNumber && batch.Contains(x.Id))
				        .ToList();

			        foreach (HoldingPenEvent ev in events)
			        {
				        ev.UploadStatus = HoldingPenUploadStatus.Uploaded;
				        ev.StatusDescription = "Processing";
				        ev.FinalValidationStatus = null;
				        ev.Status = 1;
			        }
			        
			        _connection.UpdateAll(events);
		        }
	        }
        }

        
        /// <summary>
        /// Counts the same pending set that GetAllForHerd returns.
        /// </summary>
        public virtual int GetEventCount(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock))
            {
                return _connection.Table<HoldingPenEvent>().Where(ev => ev.AnimalGroupBpNumber == animalGroupBPNumber && ev.ActionAtTime == null).Count();
            }
        }

        /// <summary>
        /// Unlike the other herd queries, this includes actioned events. ToDictionary throws if an
        /// Id appears twice.
        /// </summary>
        public virtual Dictionary<Guid, int> GetEventVersionsForHerd(string animalGroupBPNumber)
        {
	        using (new QueryServiceLocker(_lock))
	        {
		        string sql = $@"
				SELECT {nameof(HoldingPenIdAndVersion.Id)} as {nameof(HoldingPenIdAndVersion.Id)},
						{nameof(HoldingPenIdAndVersion.Version)} as {nameof(HoldingPenIdAndVersion.Version)}
				FROM {nameof(HoldingPenEvent)}
				WHERE {nameof(HoldingPenEvent.AnimalGroupBpNumber)} = ?";
	        
		        return _connection
					.Query<HoldingPenIdAndVersion>(sql, animalGroupBPNumber)
					.ToDictionary(
						x => x.Id,
						x => x.Version
					);
	        }
        }

		/// <summary>
		/// No herd or pending filter is applied; returns null when the id is not found.
		/// </summary>
		public virtual HoldingPenEvent GetEventById(Guid id)
		{
			using (new QueryServiceLocker(_lock))
			{
				return _connection.Table<HoldingPenEvent>().Where(x => x.Id == id).FirstOrDefault();
			}
		}
		
		/// <summary>
		/// Unlike the update methods, the id list is passed to Contains in one piece, without
		/// batching.
		/// </summary>
		public virtual List<HoldingPenEvent> GetEventByIds(List<Guid> guids)
		{
			using (new QueryServiceLocker(_lock))
			{
				return _connection.Table<HoldingPenEvent>().Where(x => guids.Contains(x.Id)).ToList();
			}
		}

		
		public virtual List<ReferenceHealthRecord> GetReferenceHealthRecords(string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock))
			{
				return _connection.Table<ReferenceHealthRecord>()
					.Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber)
					.ToList();
			}
		}

     
        /// <summary>
        /// The row is matched by its primary key; every mapped column is overwritten with this
        /// object's values.
        /// </summary>
        public virtual void UpdateEvent(HoldingPenEvent holdingPenEvent)
        {
            using (new QueryServiceLocker(_lock))
            {
                _connection.Update(holdingPenEvent, typeof(HoldingPenEvent));
            }
        }

        /// <summary>
        /// Searches every herd for the first pending calving event on this animal key, or returns
        /// null.
        /// </summary>
        public virtual HoldingPenEvent FindDuplicateCalvingEventInHoldingPen(int animalKey)
        {
            using (new QueryServiceLocker(_lock))
            {
                return _connection.Table<HoldingPenEvent>()
	                .Where(ev => ev.AnimalKey == animalKey && ev.EventType == HoldingPenEventType.Calving && ev.ActionAtTime == null)
	                .FirstOrDefault();
            }
        }

        /// <summary>
        /// Touches every event in any herd whose FinalValidationStatus is null. A StatusDescription
        /// of exactly "Error" maps to "Invalid", and anything else, including "Processing", maps to
        /// "Valid".
        /// </summary>
        public virtual void MockEditedEventsAsValidated()
        {
	        using (new QueryServiceLocker(_lock))
	        {
		        List<HoldingPenEvent> events = _connection
			        .Table<HoldingPenEvent>()
			        .Where(x => x.FinalValidationStatus == null)
			        .ToList();

		        foreach (HoldingPenEvent ev in events)
		        {
			        ev.FinalValidationStatus = ev.StatusDescription == "Error" ? "Invalid" : "Valid";
		        }
			        
		        _connection.UpdateAll(events);
	        }
        }

        /// <summary>
        /// Each edited, unvalidated event is replaced by a copy under a new Guid: the loaded rows
        /// are deleted by their old ids, and the copies are inserted.
        /// </summary>
        public virtual void MockEditedAnimalEventsAsSuccessful()
        {
	        using (new QueryServiceLocker(_lock))
	        {
		        List<HoldingPenEvent> edits = _connection
			        .Table<HoldingPenEvent>()
			        .Where(x => x.FinalValidationStatus == null && x.AnimalWasEdited)
			        .ToList();

		        List<HoldingPenEvent> newEvents = new List<HoldingPenEvent>();

		        // The old ids must be captured here, because the loop below overwrites Id on the
		        // same objects.
		        List<Guid> eventIdsToRemove = edits.Select(x => x.Id).ToList();

		        foreach (var ev in edits)
		        {
			        ev.Id = Guid.NewGuid();
			        ev.FinalValidationStatus = ev.StatusDescription == "Error" ? "Invalid" : "Valid";
			        // Copies the event, whose Id and FinalValidationStatus were just updated,
			        // through the HoldingPenEvent copy constructor.
			        newEvents.Add(new HoldingPenEvent(ev));
		        }

		        foreach (var batch in eventIdsToRemove.Batch(batchSize: 500))
		        {
			        _connection
				        .Table<HoldingPenEvent>()
				        .Delete(x => batch.Contains(x.Id));
		        }
		        
		        _connection.InsertOrReplaceAll(newEvents);
	        }
        }
	}
}
