/*
 * Pushes records kept on the device to the web API and moves each record's local status as its
 * request succeeds or fails. JustDoItAsync works through pasture covers, animal events, groups,
 * checklists, temporary tag uploads and deletions, animal notes and note deletions, herd audits
 * and nait-only events in that order. Most stages group records by herd BP number, because that
 * number is put into the endpoint path. The batched stages retry failures with halving batch sizes
 * and then one item at a time. Holding-pen deletes, approvals and edits are separate calls that
 * report through events, and Suspend returns in-flight Uploading records to a retryable state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

using CalvingEventDTO = DORVIREN.MINDAMobile.Core.WebService.CalvingEventDTO;
using EventType = DORVIREN.MINDAMobile.Core.Domain.EventType;
using SetType = DORVIREN.MINDAMobile.Core.Domain.SetType;
using GiveDoseEventDTO = DORVIREN.MINDAMobile.Core.WebService.DTO.GiveDoseEventDTO;
using PerformanceModels = DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.Services
{
    /// <summary>
    /// Overrides JustDoItAsync and Suspend from BackgroundWorker. The base class gets its name and
    /// timing through the constructor below.
    /// </summary>
    public class UploadService : BackgroundWorker
    {
        /// <summary>
        /// Used as the source name on every LogHelper call in this class.
        /// </summary>
        private const string _classname = nameof(UploadService);

        /// <summary>
        /// Minutes subtracted from now to build the cutoff passed to GetAllUnsent for animal and
        /// nait-only events when not every event is to be sent. With 5, a run at 10:00 passes
        /// 09:55.
        /// </summary>
        private const int EVENT_UPLOAD_TIMEOUT_MINUTES_AFTER_EDITING = 5;

        private DataContext _dataContext;
        private IMindaMobileAPIService _mindaAPIService;
        private DownloadService _downloadService;
        /// <summary>
        /// Checked only by the holding-pen methods. The periodic JustDoItAsync run never reads it.
        /// </summary>
        private ConnectivityService _connectivityService;
        /// <summary>
        /// Shared session. It holds the open checklist, herd audit and holding-pen batch, whose
        /// in-memory copies are updated here after uploads. Its HoldingPenLastSyncSucceeded flag
        /// both gates the holding-pen calls and is cleared by one of them.
        /// </summary>
        private ApplicationSession _session;

        /// <summary>
        /// Resolved from the IoC container on every read. Each mapping inside the DTO-building
        /// lambdas below therefore fetches the manager again instead of holding one instance.
        /// </summary>
        protected AutoMapperManager AutoMapper
        {
            get { return IoC.Get<AutoMapperManager>(); }
        }

        #region Events

        /// <summary>
        /// Raised when an upload attempt begins. That is once per pasture cover, once for the whole
        /// animal-event stage and once for the whole nait-only stage, and once per group, checklist
        /// batch or single checklist, temp tag upload or deletion batch, note batch, note deletion,
        /// and herd audit batch or single audit.
        /// </summary>
        public event System.Action UploadStart;
        private void OnUploadStart()
        {
            UploadStart?.Invoke();
        }

        public event System.Action UploadSuccess;
        private void OnUploadSuccess()
        {
            UploadSuccess?.Invoke();
        }

        /// <summary>
        /// Raised for every failed request. For animal and nait-only events it is raised again once
        /// per event still left with unsent members after the single-item pass, so one record can
        /// raise it more than once in a run.
        /// </summary>
        public event System.Action UploadFail;
        private void OnUploadFail()
        {
            UploadFail?.Invoke();
        }

        /// <summary>
        /// Carries a count. JustDoItAsync passes the count gathered by its last stage, and Suspend
        /// passes 0.
        /// </summary>
        public event System.Action<int> UploadsCompleted;
        private void OnUploadsFinish(int successfulUploads)
        {
            LogHelper.Verbose(_classname, "Uploads Finished ");
            UploadsCompleted?.Invoke(successfulUploads);
        }

        // Holdings pen events
        public event Action ApproveSuccess;
        /// <summary>
        /// Receives the event ids that were not approved and the number of single-event attempts
        /// refused as not approvable. When it fails before any request, it receives the caller's
        /// ids with 0, or with their full count when none of them are known locally.
        /// </summary>
        public event Action<IEnumerable<Guid>, int> ApproveFail;

        public event Action DeleteSuccess;
        /// <summary>
        /// Takes the same arguments as ApproveFail, filled the same way by the delete path.
        /// </summary>
        public event Action<IEnumerable<Guid>, int> DeleteFail;

        public event Action HoldingPenEditUploadSuccess;
        public event Action<IEnumerable<HoldingPenEventModel>> HoldingPenEditUploadFail;
        /// <summary>
        /// Raised only when the server answers EventVersionMismatch. Every other edit failure goes
        /// to HoldingPenEditUploadFail.
        /// </summary>
        public event Action<IEnumerable<HoldingPenEventModel>> HoldingPenEditInvalidStateUploadFail;

        #endregion

        /// <summary>
        /// When true, the next JustDoItAsync sends animal and nait-only events without a
        /// modified-time cutoff. That run clears the flag before its first request.
        /// </summary>
        public bool IsManualSync { get; set; }

        #region Constructors

        /// <summary>
        /// Passes the service name, a one-minute TimeSpan and 5000 to BackgroundWorker. The
        /// dependencies are kept in fields for the life of the service and are never replaced.
        /// </summary>
        public UploadService(DataContext dataContext, IMindaMobileAPIService mindaAPIService, DownloadService downloadService,
            ApplicationSession session, ConnectivityService connectivityService) : base(nameof(UploadService), new TimeSpan(0, 1, 0), 5000)
        {
            _dataContext = dataContext;
            _mindaAPIService = mindaAPIService;
            _downloadService = downloadService;
            _session = session;
            _connectivityService = connectivityService;
        }

        #endregion

        #region Override

        /// <summary>
        /// Runs every upload stage in a fixed order within one call. Each stage catches its own
        /// request errors, so one failing request does not stop later stages. An exception from a
        /// data-context call outside those try blocks, such as a query, ends the run before
        /// UploadsCompleted is raised.
        /// </summary>
        public override async Task JustDoItAsync()
        {
            // Everything is sent, with no modified-time cutoff, when the sync was started by hand
            // or when the EditUnsentEvents feature is off. Otherwise the cutoff built below is
            // handed to the animal-event and nait-only queries.
            var uploadAllEvents = IsManualSync || !FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents);
            // Cleared before any await, so only this run is forced. A later manual request has to
            // set it again.
            IsManualSync = false;
            //Upload Pasture cover events - these are not part of the holding pen system and are uploaded using a bespoke endpoint
            List<PastureCover> pastureEventsToUpload = _dataContext.PastureCovers.GetAllUnsentOrUploadingPastureCoverEvents();
            LogHelper.Verbose(_classname, pastureEventsToUpload.Count + " pasture cover events need uploading");
            var successfulUploads = 0;
            if (pastureEventsToUpload.Count > 0)
            {
                foreach (var pastureEvent in pastureEventsToUpload)
                {
                    // Each cover is marked Uploading and saved before its own request. If the run
                    // is interrupted, Suspend's ChangeUploadingToPending can then put it back.
                    pastureEvent.Status = PastureCoverStatus.Uploading;
                    _dataContext.PastureCovers.Update(pastureEvent);
                    OnUploadStart();
                    try
                    {
                        // A false result sets the cover back to Pending so a later run retries it.
                        // continue skips the success bookkeeping and the success event.
                        if (!await UploadSyncAsync(pastureEvent))
                        {
                            pastureEvent.Status = PastureCoverStatus.Pending;
                            OnUploadFail();
                            _dataContext.PastureCovers.Update(pastureEvent);
                            continue;
                        }

                        //Record is updated to be uploaded in either scenario since record is now available in database.
                        if (_dataContext.PastureCovers.GetPastureCover(pastureEvent.PaddockId, pastureEvent.Date)
                            .Status != PastureCoverStatus.Pending)
                        {
                            // Reached only when the stored copy, looked up again by paddock and
                            // date, is not Pending. If it went back to Pending while the request
                            // was in flight, this object keeps Uploading and is saved that way
                            // instead of as Uploaded.
                            pastureEvent.Status = PastureCoverStatus.Uploaded;
                        }

                        _dataContext.PastureCovers.Update(pastureEvent);
                        OnUploadSuccess();
                        successfulUploads++;
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one from the lookup above, puts the cover back
                        // to Pending for the next run.
                        pastureEvent.Status = PastureCoverStatus.Pending;
                        _dataContext.PastureCovers.Update(pastureEvent);
                        LogHelper.Error(_classname, ex);
                        OnUploadFail();
                    }
                }
            }

            // Called before the animal-event query below, so anything it changes in the health
            // records is already in place when unsent events are read.
            _dataContext.HealthRecords.CleanUpPendingCompleteHealthPlanEvents();

            // With the constant at 5, a run at 14:30 gives a cutoff of 14:25. It is only used when
            // uploadAllEvents is false.
            var maxModifiedTime = DateTime.Now.AddMinutes(-1 * EVENT_UPLOAD_TIMEOUT_MINUTES_AFTER_EDITING);
            // Null asks for every unsent event. Otherwise the cutoff is passed to GetAllUnsent,
            // which decides how modified times are compared.
            var animalEventsToUpload = _dataContext.AnimalEvents.GetAllUnsent(uploadAllEvents ? (DateTime?)null : maxModifiedTime);
            LogHelper.Verbose(_classname, animalEventsToUpload.Count + " animal events need uploading");
            // The counter is reset at the start of each stage, so it holds only the current
            // stage's total.
            successfulUploads = 0;

            // one request per herd.
            if (animalEventsToUpload.Count > 0)
            {
                // Every event is flagged Uploading and saved in one call before any request.
                // Suspend's ChangeUploadingToReady can reverse this if the run is stopped. The
                // status filters below accept both ReadyForUpload and Uploading, so flagged events
                // are still sent.
                animalEventsToUpload.ForEach(e => e.Status = EventStatus.Uploading);
                _dataContext.AnimalEvents.UpdateAll(animalEventsToUpload);
                OnUploadStart();

                // single attempt to upload batches of events.
                var herdIndexedEvents = from x in animalEventsToUpload
                                        group x by x.AnimalGroupBPNumber;
                // Events are split by herd and then by event type because each request goes to one
                // herd's endpoint and carries one DTO type, chosen by the batch UploadSyncAsync
                // overload.
                foreach (var herdEvents in herdIndexedEvents)
                {
                    var indexedEventsByType = from x in herdEvents
                                              group x by x.EventType;
                    foreach (var events in indexedEventsByType)
                    {                       
                        // Passes start at 1024 and halve while any batch in the pass failed,
                        // giving sizes 1024, 512, down to 4 and 2, ten passes at most. When the
                        // size reaches 1 the loop stops and leaves one-by-one sends to the
                        // fallback below.
                        int batchSize = 1024; // maximum batch size (limited by api call restrictions).
                        var tryAgain = true;
                        while (batchSize > 1 && tryAgain)
                        {
                            tryAgain = false;
                            // Rebuilt on every pass from current statuses, so pairs already set to
                            // Uploaded by an earlier batch drop out and only leftovers are resent.
                            // Each event is flattened into (event, associated cow) pairs. An event
                            // with 3 cows takes 3 slots and may be split across two batches.
                            var flatEventList = events
                                    .Where(x => x.Status == EventStatus.ReadyForUpload || x.Status == EventStatus.Uploading)
                                    .SelectMany(x =>
                                    {
                                        return x.AssociatedAnimals
                                        .Where(a => a.Status == EventStatus.ReadyForUpload || a.Status == EventStatus.Uploading)
                                        .Select(a => (x, a));
                                    })
                                    .ToList();

                            // A batch can hold pairs from several events of the same type. A
                            // failed batch leaves all its pairs unchanged, so they are picked up
                            // again by the next, smaller pass.
                            foreach (var batchedEvents in flatEventList.Batch(batchSize))
                            {
                                try
                                {
                                    if (await UploadSyncAsync(herdEvents.Key, events.Key, batchedEvents))
                                    {
                                        // Only the pairs in this batch are marked. A parent event
                                        // becomes Uploaded on the next line only once every one of
                                        // its cows is Uploaded, which matters when its cows fall
                                        // in different batches.
                                        SetAssociatedCowStatus(batchedEvents, EventStatus.Uploaded);
                                        successfulUploads += batchedEvents.Count();
                                        // conditionally update parent event statuses.
                                        SetEventStatus(events.Where(x => x.AssociatedAnimals.All(a => a.Status == EventStatus.Uploaded)), EventStatus.Uploaded);
                                    }
                                    else
                                    {
                                        // This should never happen unless there is a bug in the API code.
                                        OnUploadFail();
                                        // tryAgain makes the while loop run one more pass at half
                                        // the size. The rest of this pass's batches are still
                                        // sent.
                                        tryAgain = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    OnUploadFail();
                                    LogHelper.Error(_classname, ex);
                                    tryAgain = true;
                                    // try next batch.
                                }
                            }
                            // Halved even when every batch succeeded. The loop then ends anyway
                            // because tryAgain is false.
                            batchSize /= 2;
                        }

                        // one attempt per remaining event
                        if (tryAgain)
                        {
                            // Reached only if the size-2 pass still had a failure. Events already
                            // Uploaded are skipped by the status test. Within each remaining
                            // event, only cows still ReadyForUpload or Uploading are sent, one
                            // request each.
                            foreach (var animalEvent in events)
                            {
                                if (animalEvent.Status == EventStatus.ReadyForUpload || animalEvent.Status == EventStatus.Uploading)
                                {
                                    // Update animal events one animal at a time
                                    foreach (var associatedAnimal in animalEvent.AssociatedAnimals)
                                    {
                                        if (
                                            associatedAnimal.Status == EventStatus.ReadyForUpload ||
                                            associatedAnimal.Status == EventStatus.Uploading)
                                        {
                                            try
                                            {
                                                if (!await UploadSyncAsync(animalEvent, associatedAnimal))
                                                {
                                                    // Only report failures once.
                                                    associatedAnimal.Status = EventStatus.ReadyForUpload;
                                                    OnUploadFail();
                                                    // Saving ReadyForUpload lets the next run pick this
                                                    // cow up again through the same status filters.
                                                    // continue moves to the next cow of the same event.
                                                    _dataContext.AnimalEvents.UpdateAssociatedCow(associatedAnimal);
                                                    continue;
                                                }

                                                associatedAnimal.Status = EventStatus.Uploaded;
                                                _dataContext.AnimalEvents.UpdateAssociatedCow(associatedAnimal);
                                                successfulUploads++;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Only report failures once.
                                                associatedAnimal.Status = EventStatus.ReadyForUpload;
                                                OnUploadFail();
                                                _dataContext.AnimalEvents.UpdateAssociatedCow(associatedAnimal);
                                                LogHelper.Error(_classname, ex);
                                            }
                                        }
                                    }

                                    // Update event
                                    if (animalEvent.AssociatedAnimals.Any(x => x.Status != EventStatus.Uploaded))
                                    {
                                        // An event with any cow not Uploaded goes back to
                                        // ReadyForUpload and raises one more UploadFail for the
                                        // event as a whole. When all its cows are through, it gets
                                        // Uploaded and the current time instead.
                                        animalEvent.Status = EventStatus.ReadyForUpload;
                                        OnUploadFail();
                                    }
                                    else
                                    {
                                        animalEvent.Status = EventStatus.Uploaded;
                                        // Update only the event date.
                                        animalEvent.UploadedDate = DateTime.Now;
                                        OnUploadSuccess();
                                    }
                                    // Saved in both cases, which also replaces the Uploading
                                    // status set at the start of the stage.
                                    _dataContext.AnimalEvents.Update(animalEvent);
                                }
                            }
                        }
                    }
                }
            }

            // Local clean-up after the event stage. Sent animal events older than 8 days and event
            // batches last modified more than 90 days ago are deleted. This runs even when nothing
            // needed uploading.
            _dataContext.AnimalEvents.DeleteSentEventsBeforeDate(DateTime.Now.AddDays(-8));
            _dataContext.EventBatches.DeleteBatchesLastModifiedBeforeDate(DateTime.Now.AddDays(-90));

            //Groups.
            var groupsToUpload = _dataContext.Groups.GetAllUnsent();
            LogHelper.Verbose(_classname, groupsToUpload.Count + " groups need uploading");
            successfulUploads = 0;

            if (groupsToUpload.Count > 0)
            {
                // Groups are flagged Uploading in one call. Each group is then sent with its own
                // request, with no batching, and ends as Uploaded or ReadyForUpload.
                _dataContext.Groups.SetStatuses(groupsToUpload, GroupStatus.Uploading);
                foreach (var group in groupsToUpload)
                {
                    OnUploadStart();
                    try
                    {
                        // Three cases feed the troubleshooting record. A group never uploaded and
                        // with no RuleId is new. One with an UploadedDate is an edit. One with no
                        // UploadedDate but a RuleId is the remaining case logged as a second
                        // attempt.
                        var tryGenerateRuleNumber = group.UploadedDate == null && group.RuleId == null;
                        var isEditedGroup = group.UploadedDate != null;

                        var groupUploadedResponse = await UploadSyncAsync(group);
                        // Server values are copied before the response code is checked, so even a
                        // Fail response updates RuleId and Name on the local object. A null SetId
                        // keeps the local Id.
                        group.Id = groupUploadedResponse.SetId ?? group.Id;
                        group.RuleId = groupUploadedResponse.RuleId;
                        group.Name = groupUploadedResponse.Name;
                        switch (groupUploadedResponse.ResponseCode)
                        {
                            case GroupUploadedResponseCode.Success:
                                group.Status = GroupStatus.Uploaded;
                                group.UploadedDate = DateTime.Now;
                                _dataContext.Groups.Update(group);
                                if (tryGenerateRuleNumber)
                                {
                                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups,
                                        "New PYO group uploaded");
                                }
                                else if (isEditedGroup)
                                {
                                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups,
                                        "Edited PYO group uploaded");
                                }
                                else
                                {
                                    // Second attempt of generating rule number (first apparently succeeded, but was unable to write updated group back to device)
                                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups,
                                        "Second attempt of PYO group upload");
                                }

                                break;
                            case GroupUploadedResponseCode.Fail:
                                group.Status = GroupStatus.ReadyForUpload;
                                _dataContext.Groups.Update(group);
                                OnUploadFail();
                                // continue skips both the success count and OnUploadSuccess for
                                // this group.
                                continue;
                        }

                        successfulUploads++;
                    }
                    catch (Exception ex)
                    {
                        OnUploadFail();
                        //Update to pending again so it can be uploaded the next run of the upload service. Groups don't do partial upload
                        _dataContext.Groups.SetStatus(group, GroupStatus.ReadyForUpload);
                        LogHelper.Error(_classname, ex);
                        continue;
                    }

                    OnUploadSuccess();
                }
            }

            //Checklists

            //Get Pending Checklists
            var checklistsToUpload = _dataContext.Checklists.GetAllUnsent();
            LogHelper.Verbose(_classname, checklistsToUpload.Count + " checklists need uploading");
            successfulUploads = 0;

            if (checklistsToUpload.Count > 0)
            {
                // Checklists are flagged Uploading up front, then grouped by herd and by checklist
                // type, so each request goes to one herd endpoint with one type.
                _dataContext.Checklists.SetStatuses(checklistsToUpload, ChecklistStatus.Uploading);

                var indexedChecklists =
                    from x in checklistsToUpload
                    group x by x.AnimalGroupBPNumber;
                foreach (var checklist in indexedChecklists)
                {
                    var indexedChecklistsByType =
                        from x in checklist
                        group x by x.Type;
                    foreach (var checklistType in indexedChecklistsByType)
                    {
                        // Collects checklists already sent in this herd-and-type group. Except
                        // removes them from later passes and from the single fallback, so no
                        // checklist is sent twice in a run.
                        var uploadedChecklists = new List<ChecklistWithChecklistMembership>();
                        // Start with batched uploads
                        int batchSize = 1024; // maximum batch size (limited by api call restrictions).
                        var tryAgain = true;
                        while (batchSize > 1 && tryAgain) 
                        {
                            tryAgain = false;
                            // Except is evaluated afresh for each pass, so a pass only sends
                            // checklists that no earlier batch in this group reported as sent.
                            foreach (var batchedChecklists in checklistType.Except(uploadedChecklists).Batch(batchSize))
                            {
                                try
                                {
                                    OnUploadStart();
                                    // Captured before the request and handed to
                                    // SetBatchedChecklistStatus as the date stored along with the
                                    // Uploaded status.
                                    var uploadStartTime = DateTime.Now;
                                    if (await UploadSyncAsync(checklist.Key, checklistType.Key, batchedChecklists))
                                    {
                                        // Passes Uploading as the expected status alongside the
                                        // new Uploaded status. The helper also refreshes the
                                        // session's open checklist if it is in this batch.
                                        SetBatchedChecklistStatus(batchedChecklists, ChecklistStatus.Uploaded, ChecklistStatus.Uploading, uploadStartTime);
                                        uploadedChecklists.AddRange(batchedChecklists);
                                        successfulUploads += batchedChecklists.Count();
                                        // The message shows the stage's running total, not this
                                        // batch's size. After a first batch of 512 and a second of
                                        // 300, it reads 812.
                                        TroubleshootingSupportService.Instance.RecordEvent(
                                            EventCategory.Checklists,
                                            $"Batch of {successfulUploads} checklists succesfully uploaded");
                                    }
                                    else
                                    {
                                        // This should never happen unless there is a bug in the API code.
                                        OnUploadFail();
                                        // tryAgain sends the loop round again at half the size.
                                        // continue skips OnUploadSuccess for this batch only.
                                        tryAgain = true;
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    OnUploadFail();
                                    LogHelper.Error(_classname, ex);
                                    tryAgain = true;
                                    // try next batch.
                                    continue;
                                }
                                OnUploadSuccess();
                            }

                            batchSize /= 2;
                        }

                        // One attempt for each checklist
                        if (tryAgain)
                        {
                            // Fallback for checklists still unsent after the size-2 pass, with one
                            // request each. A false result or an exception puts the checklist back
                            // to ReadyForUpload so the next run tries again.
                            foreach (var singleChecklist in checklistType.Except(uploadedChecklists))
                            {
                                OnUploadStart();
                                try
                                {
                                    // Only chooses the troubleshooting label. A checklist never
                                    // uploaded and not downloaded counts as new; anything else
                                    // counts as an edit.
                                    var tryResolveConflict =
                                        singleChecklist.UploadedDate == null && !singleChecklist.Downloaded;
                                    var uploadStartTime = DateTime.Now;
                                    if (await UploadSyncAsync(singleChecklist))
                                    {
                                        // The single checklist is wrapped in an array so the same
                                        // status helper, with its session update, is used as for
                                        // batches.
                                        SetBatchedChecklistStatus(new[] { singleChecklist }, ChecklistStatus.Uploaded, ChecklistStatus.Uploading, uploadStartTime);
                                        successfulUploads++;
                                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                                            tryResolveConflict ? "New checklist uploaded" : "Edited checklist uploaded");
                                    }
                                    else
                                    {
                                        // This should never happen unless there is a bug in the API code.
                                        singleChecklist.Status = ChecklistStatus.ReadyForUpload;
                                        _dataContext.Checklists.Update(singleChecklist);
                                        OnUploadFail();
                                        continue;
                                    }

                                    successfulUploads++;
                                }
                                catch (Exception ex)
                                {
                                    OnUploadFail();
                                    //Update to pending again so it can be uploaded the next run of the upload service.
                                    _dataContext.Checklists.SetStatus(singleChecklist, ChecklistStatus.ReadyForUpload);
                                    LogHelper.Error(_classname, ex);
                                    continue;
                                }

                                OnUploadSuccess();
                            }
                        }
                    }
                }
            }

            //Upload temporary tags.
            var tempTagsToUpload = _dataContext.AnimalEvents.GetTempTagCalvingEvents()
                .Where(x => x.Data.TemporaryTagUploadedDate == null).ToList();
            // Calving events are picked when their temporary tag has no TemporaryTagUploadedDate.
            // Unlike the stages above, no Uploading status is set first, so a failed batch is
            // simply left as it was.
            LogHelper.Verbose(_classname, tempTagsToUpload.Count + " temp tags need uploading");
            successfulUploads = 0;

            if (tempTagsToUpload.Count > 0)
            {
                // batched uploads
                var indexedTags = from x in tempTagsToUpload
                                  group x by x.AnimalGroupBPNumber;
                foreach (var tempTagSet in indexedTags)
                {
                    // Fixed batches of 50 per herd, with one attempt each. This stage has no
                    // halving and no per-item retry.
                    foreach (var batchedTempTags in tempTagSet.Batch(50)) // maximum batch size (limited by api call restrictions).
                    {
                        try
                        {
                            OnUploadStart();
                            var uploadStartTime = DateTime.Now;
                            if (await UploadSyncAsync(tempTagSet.Key, batchedTempTags))
                            {
                                // Marks the batch with the time captured before the request,
                                // through SetTempTagStatusUploaded.
                                SetBatchedTempTagUploaded(batchedTempTags.ToList(), uploadStartTime);
                                successfulUploads += batchedTempTags.Count();
                                TroubleshootingSupportService.Instance.RecordEvent(
                                    EventCategory.Calving,
                                    $"Batch of {successfulUploads} temp tags succesfully uploaded");
                            }
                            else
                            {
                                // This should never happen unless there is a bug in the API code.
                                OnUploadFail();
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnUploadFail();
                            LogHelper.Error(_classname, ex);
                            continue;
                        }
                        OnUploadSuccess();
                    }
                }
            }

            //Delete temporary tags.
            var tempTagsToDelete = _dataContext.AnimalEvents.GetTemporaryTagDeletions();
            LogHelper.Verbose(_classname, tempTagsToDelete.Count + " temp tags need deleting");
            successfulUploads = 0;

            // Deletion records are sent in batches of 50 per herd. Only after a successful request
            // are the local deletion records removed, so a failed batch keeps its records.
            if (tempTagsToDelete.Count > 0)
            {
                // batched uploads
                var indexedTags = from x in tempTagsToDelete
                                  group x by x.AnimalGroupBPNumber;
                foreach (var deletionSet in indexedTags)
                {
                    foreach (var batchedDeletions in deletionSet.Batch(50)) // maximum batch size (limited by api call restrictions).
                    {
                        try
                        {
                            OnUploadStart();
                            var uploadStartTime = DateTime.Now;
                            if (await UploadSyncAsync(deletionSet.Key, batchedDeletions))
                            {
                                RemoveUploadedDeletions(batchedDeletions.ToList());
                                successfulUploads += batchedDeletions.Count();
                                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                                    $"Batch of {successfulUploads} temp tags succesfully deleted");
                            }
                            else
                            {
                                // This should never happen unless there is a bug in the API code.
                                OnUploadFail();
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnUploadFail();
                            LogHelper.Error(_classname, ex);
                            continue;
                        }
                        OnUploadSuccess();
                    }
                }
            }


            //Get Animal notes unsent
            var animalNotesToUpload = _dataContext.AnimalNotes.GetAllAnimalNotesReadyForUpload().ToList();
            LogHelper.Verbose(_classname, animalNotesToUpload.Count + " animal notes need uploading");
            successfulUploads = 0;

            // Notes ready for upload are batched 50 per herd. Success marks them uploaded under
            // the database lock with the pre-request time. Failed batches are left unchanged.
            if (animalNotesToUpload.Count > 0)
            {
                // batched uploads
                var indexedAnimalNotes = from x in animalNotesToUpload
                                         group x by x.AnimalGroupBpNumber;
                foreach (var animalNotesSet in indexedAnimalNotes)
                {
                    foreach (var batchedAnimalNotes in animalNotesSet.Batch(50)) // maximum batch size (limited by api call restrictions).
                    {
                        try
                        {
                            OnUploadStart();
                            var uploadStartTime = DateTime.Now;
                            if (await UploadSyncAsync(animalNotesSet.Key, batchedAnimalNotes))
                            {
                                SetBatchedAnimalNotesUploaded(batchedAnimalNotes.ToList(), uploadStartTime);
                                successfulUploads += batchedAnimalNotes.Count();
                                TroubleshootingSupportService.Instance.RecordEvent(
                                    EventCategory.Notes,
                                    $"Batch of {successfulUploads} animal notes succesfully uploaded");
                            }
                            else
                            {
                                // This should never happen unless there is a bug in the API code.
                                OnUploadFail();
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            OnUploadFail();
                            LogHelper.Error(_classname, ex);
                            continue;
                        }
                        OnUploadSuccess();
                    }
                }
            }

            // Get animals to delete
            var animalToDelete = _dataContext.AnimalNotes.GetAllAnimalNotesReadyToDelete();
            LogHelper.Verbose(_classname, animalToDelete.Count + " animal notes that need to be deleted");
            successfulUploads = 0;

            if (animalToDelete.Count > 0)
            {
                // Each note marked for deletion is sent on its own. After success the local note
                // is removed by Id; otherwise it stays for a later run.
                foreach (var deletedAnimal in animalToDelete)
                {
                    try
                    {
                        OnUploadStart();
                        var uploadStartTime = DateTime.Now;
                        if (await UploadSyncAsync(deletedAnimal))
                        {
                            RemoveUploadedDeletions(deletedAnimal);
                            successfulUploads++;
                            TroubleshootingSupportService.Instance.RecordEvent(
                                EventCategory.Notes,
                                $"Batch of {successfulUploads} animal notes succesfully deleted");
                        }
                        else
                        {
                            // This should never happen unless there is a bug in the API code.
                            OnUploadFail();
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnUploadFail();
                        LogHelper.Error(_classname, ex);
                        continue;
                    }
                    OnUploadSuccess();
                }
            }


            //Get Herd Audits
            var herdAuditsToUpload = _dataContext.HerdAudits.GetAllUnsent();
            LogHelper.Verbose(_classname, herdAuditsToUpload.Count + " herd audits need uploading");
            successfulUploads = 0;

            if (herdAuditsToUpload.Count > 0)
            {
                // Herd audits are flagged Uploading, then grouped by herd only, not by type. They
                // follow the same halving-then-single pattern as checklists.
                _dataContext.HerdAudits.SetStatuses(herdAuditsToUpload, HerdAuditStatus.Uploading);

                var indexedchecklists =
                    from x in herdAuditsToUpload
                    group x by x.AnimalGroupBPNumber;
                foreach (var herdaudit in indexedchecklists)
                {
                    var uploadedHerdAudits = new List<HerdAuditWithMembership>();
                    // Start with batched uploads
                    int batchSize = 1024; // maximum batch size (limited by api call restrictions).
                    var tryAgain = true;
                    while (batchSize > 1 && tryAgain)
                    {
                        tryAgain = false;
                        foreach (var batchedHerdAudit in herdaudit.Except(uploadedHerdAudits).Batch(batchSize))
                        {
                            try
                            {
                                OnUploadStart();
                                var uploadStartTime = DateTime.Now;
                                // The same start time goes into every DTO's UploadedDate and into
                                // the local status update, so the server and the device record one
                                // date for the batch.
                                if (await UploadSyncAsync(herdaudit.Key, batchedHerdAudit, uploadStartTime))
                                {
                                    SetBatchedHerdAuditStatus(batchedHerdAudit, HerdAuditStatus.Uploaded, HerdAuditStatus.Uploading, uploadStartTime);
                                    uploadedHerdAudits.AddRange(batchedHerdAudit);
                                    successfulUploads += batchedHerdAudit.Count();
                                    TroubleshootingSupportService.Instance.RecordEvent(
                                        EventCategory.HerdAudit, 
                                        $"Batch of {successfulUploads} herd audits succesfully uploaded");
                                }
                                else
                                {
                                    // This should never happen unless there is a bug in the API code.
                                    OnUploadFail();
                                    tryAgain = true;
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                OnUploadFail();
                                LogHelper.Error(_classname, ex);
                                tryAgain = true;
                                // try next batch.
                                continue;
                            }
                            OnUploadSuccess();
                        }

                        batchSize /= 2;
                    }

                    // One attempt for each herd audit
                    if (tryAgain)
                    {
                        // Single fallback for audits still unsent after the size-2 pass. A false
                        // result or an exception returns the audit to ReadyForUpload for a later
                        // run.
                        foreach (var singleHerdAudit in herdaudit.Except(uploadedHerdAudits))
                        {
                            OnUploadStart();
                            try
                            {
                                // Only picks the troubleshooting label. An audit never uploaded
                                // and modified after it was created counts as new; anything else
                                // counts as an edit.
                                var tryResolveConflict =
                                    singleHerdAudit.UploadedDate == null && singleHerdAudit.CreatedDate < singleHerdAudit.LastModifiedDate;
                                var uploadStartTime = DateTime.Now;
                                if (await UploadSyncAsync(singleHerdAudit, uploadStartTime))
                                {
                                    SetBatchedHerdAuditStatus(new[] { singleHerdAudit }, HerdAuditStatus.Uploaded, HerdAuditStatus.Uploading, uploadStartTime);
                                    successfulUploads++;
                                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit,
                                        tryResolveConflict ? "New herd audit uploaded" : "Edited herd audit uploaded");
                                }
                                else
                                {
                                    // This should never happen unless there is a bug in the API code.
                                    singleHerdAudit.Status = HerdAuditStatus.ReadyForUpload;
                                    _dataContext.HerdAudits.Update(singleHerdAudit);
                                    OnUploadFail();
                                    continue;
                                }

                                successfulUploads++;
                            }
                            catch (Exception ex)
                            {
                                OnUploadFail();
                                 //Update to pending again so it can be uploaded the next run of the upload service. 
                                _dataContext.HerdAudits.SetStatus(singleHerdAudit, HerdAuditStatus.ReadyForUpload);
                                LogHelper.Error(_classname, ex);
                                continue;
                            }

                            OnUploadSuccess();
                        }
                    }
                }
            }

            //Nait only events
            var naitOnlyEventsToUpload = _dataContext.NaitOnly.GetAllUnsent(uploadAllEvents ? (DateTime?)null : maxModifiedTime);
            LogHelper.Verbose(_classname, naitOnlyEventsToUpload.Count + " nait only events need uploading");
            successfulUploads = 0;
            // one request per herd.
            if (naitOnlyEventsToUpload.Count > 0)
            {
                // Mirrors the animal-event stage, but works on nait-only events and their
                // associated EIDs. The same cutoff applies unless uploadAllEvents is set.
                naitOnlyEventsToUpload.ForEach(e => e.Status = EventStatus.Uploading);
                _dataContext.NaitOnly.UpdateAll(naitOnlyEventsToUpload);
                OnUploadStart();

                // single attempt to upload batches of events.
                var herdIndexedEvents = from x in naitOnlyEventsToUpload
                                            group x by x.AnimalGroupBPNumber;
                foreach (var herdEvents in herdIndexedEvents)
                {
                    var indexedEventsByType = from x in herdEvents
                                              group x by x.EventType;
                    foreach (var events in indexedEventsByType)
                    {
                        int batchSize = 1024; // maximum batch size (limited by api call restrictions).
                        var tryAgain = true;
                        while (batchSize > 1 && tryAgain)
                        {
                            tryAgain = false;
                            // Flattened into (event, EID) pairs. As in the animal-event stage, the
                            // list is rebuilt on each pass so only pairs not yet Uploaded are
                            // resent.
                            var flatEventList = events
                                    .Where(x => x.Status == EventStatus.ReadyForUpload || x.Status == EventStatus.Uploading)
                                    .SelectMany(x =>
                                    {
                                        var associatedEids = x.AssociatedEids;
                                        return associatedEids
                                        .Where(a => a.Status == EventStatus.ReadyForUpload || a.Status == EventStatus.Uploading)
                                        .Select(a => (x, a));
                                    })
                                    .ToList();

                            foreach (var batchedEvents in flatEventList.Batch(batchSize))
                            {
                                try
                                {
                                    if (await UploadSyncAsync(herdEvents.Key, events.Key, batchedEvents))
                                    {
                                        // Besides the status, this also stamps UploadedTime on
                                        // each EID in the batch.
                                        SetAssociatedEidStatus(batchedEvents, EventStatus.Uploaded);
                                        successfulUploads += batchedEvents.Count();
                                        // conditionally update parent event statuses.
                                        SetEventStatus(events.Where(x => x.AssociatedEids.All(a => a.Status == EventStatus.Uploaded)), EventStatus.Uploaded);
                                    }
                                    else
                                    {
                                        // This should never happen unless there is a bug in the API code.
                                        OnUploadFail();
                                        tryAgain = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    OnUploadFail();
                                    LogHelper.Error(_classname, ex);
                                    tryAgain = true;
                                    // try next batch.
                                }
                            }
                            batchSize /= 2;
                        }

                        // one attempt per remaining event
                        if (tryAgain)
                        {
                            foreach (var naitOnlyEvent in events)
                            {
                                if (naitOnlyEvent.Status == EventStatus.ReadyForUpload || naitOnlyEvent.Status == EventStatus.Uploading)
                                {
                                    // Update animal events one eid at a time
                                    foreach (var associatedEid in naitOnlyEvent.AssociatedEids)
                                    {
                                        if (
                                            associatedEid.Status == EventStatus.ReadyForUpload ||
                                            associatedEid.Status == EventStatus.Uploading)
                                        {
                                            try
                                            {
                                                // Single sends go through UploadAsync and the
                                                // singular nait-only endpoints, while the batch path
                                                // uses the plural ones.
                                                if (!await UploadAsync(naitOnlyEvent, associatedEid))
                                                {
                                                    // Only report failures once.
                                                    associatedEid.Status = EventStatus.ReadyForUpload;
                                                    OnUploadFail();
                                                    _dataContext.NaitOnly.UpdateAssociatedEid(associatedEid);
                                                    continue;
                                                }

                                                associatedEid.Status = EventStatus.Uploaded;
                                                associatedEid.UploadedTime = DateTime.Now;
                                                _dataContext.NaitOnly.UpdateAssociatedEid(associatedEid);
                                                successfulUploads++;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Only report failures once.
                                                associatedEid.Status = EventStatus.ReadyForUpload;
                                                OnUploadFail();
                                                _dataContext.NaitOnly.UpdateAssociatedEid(associatedEid);
                                                LogHelper.Error(_classname, ex);
                                            }
                                        }
                                    }

                                    // Update event
                                    if (naitOnlyEvent.AssociatedEids.Any(x => x.Status != EventStatus.Uploaded))
                                    {
                                        naitOnlyEvent.Status = EventStatus.ReadyForUpload;
                                        OnUploadFail();
                                    }
                                    else
                                    {
                                        naitOnlyEvent.Status = EventStatus.Uploaded;
                                        // Update only the event date.
                                        naitOnlyEvent.UploadedDate = DateTime.Now;
                                        OnUploadSuccess();
                                    }
                                    _dataContext.NaitOnly.Update(naitOnlyEvent);
                                }
                            }
                        }
                    }
                }
            }

            // Sent nait-only events older than 8 days are deleted locally, whether or not anything
            // was uploaded this run.
            _dataContext.NaitOnly.DeleteSentEventsBeforeDate(DateTime.Now.AddDays(-8));

            LogHelper.Verbose(_classname, "Finished upload service succesfully");
            // Receives only the nait-only stage's count, because the counter was reset at each
            // stage.
            OnUploadsFinish(successfulUploads);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs the status change inside RunWithDatabaseLock. The other status helpers here call
        /// the data context directly.
        /// </summary>
        private void SetBatchedAnimalNotesUploaded(List<AnimalNote> batchedAnimalNotes, DateTime uploadStartTime)
        {
            _dataContext.RunWithDatabaseLock(() => _dataContext.AnimalNotes.SetAnimalNoteStatusUploaded(batchedAnimalNotes, uploadStartTime));
        }

        private void SetBatchedTempTagUploaded(List<CalvingEvent> batchedTempTags, DateTime uploadStartTime)
        {
            _dataContext.AnimalEvents.SetTempTagStatusUploaded(batchedTempTags, uploadStartTime);
        }

        /// <summary>
        /// Writes the status change through the data context, then keeps the session's in-memory
        /// checklists in step. If the open OriginalChecklist is in the batch, it gets the new
        /// status and date, and CurrentChecklist gets the date. With no open checklist, only the
        /// store changes.
        /// </summary>
        private void SetBatchedChecklistStatus(IEnumerable<ChecklistWithChecklistMembership> batchedChecklists, ChecklistStatus status, ChecklistStatus expectedStatus, DateTime? uploadedDate = null)
        {
            _dataContext.Checklists.SetStatuses(batchedChecklists, status, expectedStatus, uploadedDate);
            if (_session.OriginalChecklist != null && batchedChecklists.Any(x => x.Id == _session.OriginalChecklist.Id))
            {
                _session.OriginalChecklist.Status = status;
                _session.OriginalChecklist.UploadedDate = uploadedDate;
                if(_session.CurrentChecklist != null)
                {
                    _session.CurrentChecklist.UploadedDate = uploadedDate;
                }
            }
        }

        /// <summary>
        /// Same pattern as the checklist helper: the store is updated first, then the session's
        /// OriginalHerdAudit and CurrentHerdAudit when the open audit is in the batch.
        /// </summary>
        private void SetBatchedHerdAuditStatus(IEnumerable<HerdAuditWithMembership> batchedHerdAudit, HerdAuditStatus status, HerdAuditStatus expectedStatus, DateTime? uploadedDate = null)
        {
            _dataContext.HerdAudits.SetStatuses(batchedHerdAudit, status, expectedStatus, uploadedDate);
            if (_session.OriginalHerdAudit != null && batchedHerdAudit.Any(x => x.Id == _session.OriginalHerdAudit.Id))
            {
                _session.OriginalHerdAudit.Status = status;
                _session.OriginalHerdAudit.UploadedDate = uploadedDate;
                if (_session.CurrentHerdAudit != null)
                {
                    _session.CurrentHerdAudit.UploadedDate = uploadedDate;
                }
            }
        }

        /// <summary>
        /// Sets the status on every associated cow in the pairs and saves them in one call. Parent
        /// events are left untouched here.
        /// </summary>
        private void SetAssociatedCowStatus(IEnumerable<(AnimalEvent, AssociatedCow)> batchedEvents, EventStatus status)
        {
            foreach (var e in batchedEvents)
            {
                e.Item2.Status = status;
            }
            _dataContext.AnimalEvents.UpdateAssociatedCows(batchedEvents.Select(x => x.Item2));
        }

        /// <summary>
        /// Stamps UploadedTime on each EID, but only when the new status is Uploaded, then saves
        /// all EIDs in one call.
        /// </summary>
        private void SetAssociatedEidStatus(IEnumerable<(NaitOnlyEvent, NaitOnlyAssociatedEid)> batchedEvents, EventStatus status)
        {
            foreach (var e in batchedEvents)
            {
                var eid = e.Item2;
                eid.Status = status;
                if (status == EventStatus.Uploaded)
                {
                    eid.UploadedTime = DateTime.Now;
                }
            }
            _dataContext.NaitOnly.UpdateAssociatedEids(batchedEvents.Select(x => x.Item2));
        }

        /// <summary>
        /// Overload for animal events. UploadedDate is set only for Uploaded, and every event
        /// passed in is saved.
        /// </summary>
        private void SetEventStatus(IEnumerable<AnimalEvent> animalEvents, EventStatus status)
        {
            foreach (var e in animalEvents)
            {
                e.Status = status;
                if (status == EventStatus.Uploaded)
                {
                    e.UploadedDate = DateTime.Now;
                }
            }
            _dataContext.AnimalEvents.UpdateAll(animalEvents);
        }

        private void SetEventStatus(IEnumerable<NaitOnlyEvent> naitOnlyEvents, EventStatus status)
        {
            foreach (var e in naitOnlyEvents)
            {
                e.Status = status;
                if (status == EventStatus.Uploaded)
                {
                    e.UploadedDate = DateTime.Now;
                }
            }
            _dataContext.NaitOnly.UpdateAll(naitOnlyEvents);
        }

        /// <summary>
        /// Returns in-flight records to a state the next run will pick up: pasture covers go to
        /// Pending, and animal and nait-only events go to ReadyForUpload. The three returned counts
        /// are summed. If any record changed, UploadsCompleted fires with 0 before the base class
        /// suspends.
        /// </summary>
        public override void Suspend()
        {
            var successfulUploads = _dataContext.PastureCovers.ChangeUploadingToPending()
                + _dataContext.AnimalEvents.ChangeUploadingToReady()
                + _dataContext.NaitOnly.ChangeUploadingToReady();
            if (successfulUploads > 0)
            {
                OnUploadsFinish(0);
            }
            base.Suspend();
        }

        /// <summary>
        /// Sends one pasture cover to its own endpoint method. This stage is not grouped by herd.
        /// </summary>
        public async Task<bool> UploadSyncAsync(PastureCover pastureCover)
        {
            LogHelper.Info(_classname, "Uploading pasture cover event for paddock " + pastureCover.PaddockId);
            return await _mindaAPIService.PutPastureCoverEventAsync(new PastureCoverEventDTO(pastureCover));
        }

        /// <summary>
        /// Chooses the DTO and endpoint from the event type and maps the stored AnimalEvent to its
        /// specific subtype through AutoMapper. The herd's BP number replaces animalGroupBPNumber
        /// in the endpoint template. Any unlisted type returns false, which the caller treats as a
        /// failed batch.
        /// </summary>
        private async Task<bool> UploadSyncAsync(string bpNumber, EventType eventType, IEnumerable<(AnimalEvent, AssociatedCow)> eventsToUpload)
        {
            LogHelper.Info(_classname, "Uploading multiple animal events");

            switch (eventType)
            {
                case EventType.DIYMating:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new DIYMatingEventDTO(AutoMapper.Mapper.Map<MatingEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutDIYMatingEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.Heat:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new HeatEventDTO(e.Item1, e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutHeatEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.NaturalMating:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new NaturalMatingDTO(AutoMapper.Mapper.Map<MatingEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaturalMatingEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.HealthRecord:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new HealthPlanEventDTO(AutoMapper.Mapper.Map<HealthEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.EnrolAnimalInHealthPlanEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.Calving:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new CalvingEventDTO(AutoMapper.Mapper.Map<CalvingEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutCalvingEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.CompleteHealthPlan:
                    {
                        // dtos is a deferred query, so PutEventsAsync and the loop below each
                        // build their own DTOs from the pairs. The loop uses them only to read
                        // ids.
                        var dtos = eventsToUpload.Select(e => new CompleteHealthPlanEventDTO(AutoMapper.Mapper.Map<CompleteHealthPlanEvent>(e.Item1), e.Item2));
                        var success = await _mindaAPIService.PutEventsAsync(dtos, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutCompleteHealthPlan.Replace("animalGroupBPNumber", bpNumber));
                        if (success)
                        {
                            foreach (var dto in dtos)
                            {
                                // Runs only after the server accepted the batch, so pending
                                // changes are resolved only for health records whose events were
                                // sent.
                                _dataContext.HealthRecords.ResolvePendingChanges(dto.HealthRecordId);
                            }
                        }
                        return success;
                    }
                case EventType.GiveDose:
                    {
                        var dtos = eventsToUpload.Select(e => new GiveDoseEventDTO(AutoMapper.Mapper.Map<GiveDoseEvent>(e.Item1), e.Item2));
                        var success = await _mindaAPIService.PutEventsAsync(dtos, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutGiveDoseEvent.Replace("animalGroupBPNumber", bpNumber));
                        if (success)
                        {
                            foreach (var dto in dtos)
                            {
                                // After resolving the planned dose's pending change, each health
                                // record is also checked for complete events that have become
                                // ready.
                                _dataContext.HealthRecords.ResolvePendingChanges(dto.HealthRecordId, dto.PlannedDoseId);
                                _dataContext.HealthRecords.CheckForReadyCompleteEvents(dto.HealthRecordId);
                            }
                        }
                        return success;
                    }
                case EventType.AddDose:
                    {
                        var dtos = eventsToUpload.Select(e => new AddDoseEventDTO(AutoMapper.Mapper.Map<AddDoseEvent>(e.Item1), e.Item2));
                        var success = await _mindaAPIService.PutEventsAsync(dtos, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAddDose.Replace("animalGroupBPNumber", bpNumber));
                        if (success)
                        {
                            foreach (var dto in dtos)
                            {
                                _dataContext.HealthRecords.ResolvePendingChanges(dto.HealthRecordId, dto.EventId);
                                _dataContext.HealthRecords.CheckForReadyCompleteEvents(dto.HealthRecordId);
                            }
                        }
                        return success;
                    }
                case EventType.PregnancyDiagnosis:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new PregnancyDiagnosisEventDTO(AutoMapper.Mapper.Map<PregnancyDiagnosisEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutPregnancyDiagnosisEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.Removal:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new RemovalEventDTO(AutoMapper.Mapper.Map<RemovalEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutRemovalEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.Tag:
                    // Builds a lookup from AnimalKey to whether the animal has a
                    // PrimaryIdentifier, used as the third TagEventDTO argument. A key missing
                    // from the result makes the indexer throw KeyNotFoundException. A repeated key
                    // makes ToDictionary throw. Either exception is counted as a failed batch by
                    // the caller's catch.
                    var animalTags = _dataContext.Animals.GetWithTag(eventsToUpload.Select(x => x.Item2.AnimalKey)).ToDictionary(x => x.AnimalKey, x => x.PrimaryIdentifier != null);
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new TagEventDTO(AutoMapper.Mapper.Map<TagEvent>(e.Item1), e.Item2, animalTags[e.Item2.AnimalKey])), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutTagEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.BodyConditionScore:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new BodyConditionScoreEventDTO(AutoMapper.Mapper.Map<BodyConditionScoreEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutBodyConditionScoreEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.Liveweight:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new LiveweightEventDTO(AutoMapper.Mapper.Map<LiveweightEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutLiveweightEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.NaitMovement:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new NaitMovementEventDTO(AutoMapper.Mapper.Map<NaitMovementEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitMovementEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.AssignEid:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new AssignEidEventDTO(AutoMapper.Mapper.Map<AssignEidEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAssignEidEvent.Replace("animalGroupBPNumber", bpNumber));
                case EventType.DryOff:
                    return await _mindaAPIService.PutEventsAsync(eventsToUpload.Select(e => new DryOffEventDTO(AutoMapper.Mapper.Map<DryOffEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutDryOffEvent.Replace("animalGroupBPNumber", bpNumber));
            }
            return false;
        }

        /// <summary>
        /// Same mapping as the batch overload but for one cow. The BP number is taken from the
        /// event itself.
        /// </summary>
        private async Task<bool> UploadSyncAsync(AnimalEvent animalEvent, AssociatedCow animal)
        {
            LogHelper.Info(_classname, "Uploading animal event " + animalEvent.Id);

            switch (animalEvent.EventType)
            {
                case EventType.DIYMating:
                    return await _mindaAPIService.PutEventAsync(new DIYMatingEventDTO(AutoMapper.Mapper.Map<MatingEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutDIYMatingEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.Heat:
                    return await _mindaAPIService.PutEventAsync(new HeatEventDTO(animalEvent, animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutHeatEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.NaturalMating:
                    return await _mindaAPIService.PutEventAsync(new NaturalMatingDTO(AutoMapper.Mapper.Map<MatingEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaturalMatingEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.HealthRecord:
                    return await _mindaAPIService.PutEventAsync(new HealthPlanEventDTO(AutoMapper.Mapper.Map<HealthEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.EnrolAnimalInHealthPlanEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.Calving:
                    return await _mindaAPIService.PutEventAsync(new CalvingEventDTO(AutoMapper.Mapper.Map<CalvingEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutCalvingEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.CompleteHealthPlan:
                    {
                        var dto = new CompleteHealthPlanEventDTO(AutoMapper.Mapper.Map<CompleteHealthPlanEvent>(animalEvent), animal);
                        var success = await _mindaAPIService.PutEventAsync(dto, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutCompleteHealthPlan.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                        if (success)
                        {
                            _dataContext.HealthRecords.ResolvePendingChanges(dto.HealthRecordId);
                        }
                        return success;
                    }
                case EventType.GiveDose:
                    {
                        var dto = new GiveDoseEventDTO(AutoMapper.Mapper.Map<GiveDoseEvent>(animalEvent), animal);
                        var success = await _mindaAPIService.PutEventAsync(dto, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutGiveDoseEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                        if (success)
                        {
                            _dataContext.HealthRecords.ResolvePendingChanges(dto.HealthRecordId, dto.PlannedDoseId);
                            _dataContext.HealthRecords.CheckForReadyCompleteEvents(dto.HealthRecordId);
                        }
                        return success;
                    }
                case EventType.AddDose:
                    {
                        var dto = new AddDoseEventDTO(AutoMapper.Mapper.Map<AddDoseEvent>(animalEvent), animal);
                        var success = await _mindaAPIService.PutEventAsync(dto, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAddDose.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                        if (success)
                        {
                            _dataContext.HealthRecords.ResolvePendingChanges(dto.HealthRecordId, dto.EventId);
                            _dataContext.HealthRecords.CheckForReadyCompleteEvents(dto.HealthRecordId);
                        }
                        return success;
                    }
                case EventType.PregnancyDiagnosis:
                    return await _mindaAPIService.PutEventAsync(new PregnancyDiagnosisEventDTO(AutoMapper.Mapper.Map<PregnancyDiagnosisEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutPregnancyDiagnosisEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.Removal:
                    return await _mindaAPIService.PutEventAsync(new RemovalEventDTO(AutoMapper.Mapper.Map<RemovalEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutRemovalEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.Tag:
                    // In this path the tag flag comes from whether the stored animal has a
                    // ManagementNumber. If Get returns null, the property access throws and the
                    // caller logs a failure.
                    var existingTag = _dataContext.Animals.Get(animal.AnimalKey).ManagementNumber.HasValue;
                    return await _mindaAPIService.PutEventAsync(new TagEventDTO(AutoMapper.Mapper.Map<TagEvent>(animalEvent), animal, existingTag), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutTagEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.BodyConditionScore:
                    return await _mindaAPIService.PutEventAsync(new BodyConditionScoreEventDTO(AutoMapper.Mapper.Map<BodyConditionScoreEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutBodyConditionScoreEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.Liveweight:
                    return await _mindaAPIService.PutEventAsync(new LiveweightEventDTO(AutoMapper.Mapper.Map<LiveweightEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutLiveweightEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.NaitMovement:
                    return await _mindaAPIService.PutEventAsync(new NaitMovementEventDTO(AutoMapper.Mapper.Map<NaitMovementEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitMovementEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.AssignEid:
                    return await _mindaAPIService.PutEventAsync(new AssignEidEventDTO(AutoMapper.Mapper.Map<AssignEidEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAssignEidEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case EventType.DryOff:
                    return await _mindaAPIService.PutEventAsync(new DryOffEventDTO(AutoMapper.Mapper.Map<DryOffEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutDryOffEvent.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
            }
            return false;
        }


        /// <summary>
        /// Resends an edited holding-pen event. The first switch picks the DTO type and endpoint
        /// from the landing page type; the second rebuilds the DTO from the stored JSON. Unknown or
        /// unlisted types return OtherFailure without a request.
        /// </summary>
        private async Task<HoldingPenUploadResponse> UploadSyncForHoldingPenResponseAsync(HoldingPenEventModel holdingPenEvent, AnimalWithIds animal)
        {
            LogHelper.Info(_classname, $"Uploading animal event {holdingPenEvent.Id}");

            Type responseType;
            string endPoint;
            var existingTag = false;
            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.DIYMating:
                    responseType = typeof(DIYMatingEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutDIYMatingEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.Heat:
                    responseType = typeof(HeatEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutHeatEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.NaturalMating:
                    responseType = typeof(NaturalMatingDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaturalMatingEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.HealthRecord:
                    responseType = typeof(HealthPlanEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.EnrolAnimalInHealthPlanEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.Calving:
                    responseType = typeof(CalvingEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutCalvingEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.PregnancyDiagnosis:
                    responseType = typeof(PregnancyDiagnosisEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutPregnancyDiagnosisEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.Removal:
                    responseType = typeof(RemovalEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutRemovalEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.Tag:
                    // Only the Tag case reads the animal, so existingTag stays false for every
                    // other type.
                    existingTag = _dataContext.Animals.Get(animal.AnimalKey).ManagementNumber.HasValue;
                    responseType = typeof(TagEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutTagEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.BodyConditionScore:
                    responseType = typeof(BodyConditionScoreEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutBodyConditionScoreEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.Liveweight:
                    responseType = typeof(LiveweightEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutLiveweightEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.NaitMovement:
                    responseType = typeof(NaitMovementEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitMovementEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.AssignEid:
                    responseType = typeof(AssignEidEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAssignEidEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.DryOff:
                    responseType = typeof(DryOffEventDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutDryOffEvent.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    responseType = typeof(NaitOnlyRegisterDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyRegistration.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    responseType = typeof(NaitOnlyRemovalDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyRemoval.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    responseType = typeof(NaitOnlyFeederCalfDTO);
                    endPoint = DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyFeederCalf.Replace("animalGroupBPNumber", holdingPenEvent.AnimalGroupBpNumber);
                    break;
                case HoldingPenLandingPageType.Unknown:
                default:
                    return HoldingPenUploadResponse.OtherFailure;
            }

            switch (holdingPenEvent.LandingPageType)
            {
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    // EventData is deserialized into the type chosen above. Version, Date and
                    // EventId are then overwritten from the holding-pen model, so the request
                    // carries those values rather than whatever the JSON held.
                    var naitOnlyRegisterDto = (NaitOnlyRegisterDTO)JsonConvert.DeserializeObject(holdingPenEvent.EventData, responseType);
                    // Only the register DTO has its BirthDate converted to local time. A null
                    // BirthDate stays null.
                    naitOnlyRegisterDto.BirthDate = naitOnlyRegisterDto.BirthDate?.ToLocalTime();
                    naitOnlyRegisterDto.Version = holdingPenEvent.Version;
                    naitOnlyRegisterDto.Date = holdingPenEvent.Date.DateTime;
                    naitOnlyRegisterDto.EventId = holdingPenEvent.Id;
                    return await _mindaAPIService.EditNaitOnlyEventAsync(naitOnlyRegisterDto, endPoint);
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    var naitOnlyRemovalDto = (NaitOnlyRemovalDTO)JsonConvert.DeserializeObject(holdingPenEvent.EventData, responseType);
                    naitOnlyRemovalDto.Version = holdingPenEvent.Version;
                    naitOnlyRemovalDto.Date = holdingPenEvent.Date.DateTime;
                    naitOnlyRemovalDto.EventId = holdingPenEvent.Id;
                    return await _mindaAPIService.EditNaitOnlyEventAsync(naitOnlyRemovalDto, endPoint);
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    var naitOnlyFeederCalfDto = (NaitOnlyFeederCalfDTO)JsonConvert.DeserializeObject(holdingPenEvent.EventData, responseType);
                    naitOnlyFeederCalfDto.Version = holdingPenEvent.Version;
                    naitOnlyFeederCalfDto.Date = holdingPenEvent.Date.DateTime;
                    naitOnlyFeederCalfDto.EventId = holdingPenEvent.Id;
                    return await _mindaAPIService.EditNaitOnlyEventAsync(naitOnlyFeederCalfDto, endPoint);
                default:
                    // Every other type deserializes to its concrete DTO and is handled through the
                    // shared AnimalEventDTO base. AnimalKey is also set from the model.
                    var eventDto = (AnimalEventDTO)JsonConvert.DeserializeObject(holdingPenEvent.EventData, responseType);
                    eventDto.Version = holdingPenEvent.Version;
                    eventDto.Date = holdingPenEvent.Date.DateTime;
                    eventDto.EventId = holdingPenEvent.Id;
                    eventDto.AnimalKey = (int)holdingPenEvent.AnimalKey;
                    // TagEventDTO is the only type that needs an extra field before sending.
                    if (responseType == typeof(TagEventDTO))
                    {
                        var tagEventDto = eventDto as TagEventDTO;
                        tagEventDto.AlterExistingManagementNumber = existingTag;
                        return await _mindaAPIService.EditEventAsync(tagEventDto, endPoint);
                    }
                    return await _mindaAPIService.EditEventAsync(eventDto, endPoint);
            }
        }

        #region Uploads

        public async Task<GroupUploadedResponse> UploadSyncAsync(GroupWithAnimalKeys group)
        {
            LogHelper.Info(_classname, "Uploading group " + group.Id);

            // Only PickYourOwn groups are sent. Any other type returns null without a request.
            if (group.Type == SetType.PickYourOwn)
            {
                return await _mindaAPIService.PutGroupAsync(new GroupDTO(group), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutGroup.Replace("animalGroupBPNumber", group.AnimalGroupBPNumber));
            }

            return null;
        }

        public async Task<bool> UploadSyncAsync(ChecklistWithChecklistMembership checklist)
        {
            LogHelper.Info(_classname, "Uploading checklist " + checklist.Id);
            // Only Default checklists are sent. Other types return false without a request, so in
            // JustDoItAsync they fail every batch size and the single attempt, and end each run
            // back at ReadyForUpload.
            if (checklist.Type == ChecklistType.Default)
            {
                return await _mindaAPIService.PutChecklistAsync(new ChecklistDTO(checklist), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutChecklist.Replace("animalGroupBPNumber", checklist.AnimalGroupBPNumber));
            }
            return false;
        }

        public async Task<bool> UploadSyncAsync(string bpNumber, ChecklistType type, IEnumerable<ChecklistWithChecklistMembership> batchedChecklist)
        {
            LogHelper.Info(_classname, "Uploading multiple checklists");
            if (type == ChecklistType.Default)
            {
                return await _mindaAPIService.PutChecklistsAsync(batchedChecklist.Select(e => new ChecklistDTO(e)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutChecklist.Replace("animalGroupBPNumber", bpNumber));
            }
            return false;
        }

        public async Task<bool> UploadSyncAsync(HerdAuditWithMembership herdAudit, DateTime uploadStartTime)
        {
            LogHelper.Info(_classname, "Uploading herd audit " + herdAudit.Id);
            // The single DTO gets the start time as its UploadedDate, the same time the caller
            // stores locally on success.
            var dto = new HerdAuditDTO(herdAudit);
            dto.UploadedDate = uploadStartTime;
            return await _mindaAPIService.PutHerdAuditAsync(dto, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutHerdAudit.Replace("animalGroupBPNumber", herdAudit.AnimalGroupBPNumber));
        }

        public async Task<bool> UploadSyncAsync(string bpNumber, IEnumerable<HerdAuditWithMembership> batchedHerdAudit, DateTime uploadStartTime)
        {
            LogHelper.Info(_classname, "Uploading multiple herd audits");
            // Materialized with ToList so the dates set in the loop stay on the DTO objects that
            // are actually sent; a deferred Select would build new ones.
            var autditDTOs = batchedHerdAudit.Select(e => new HerdAuditDTO(e)).ToList();
            foreach (var audit in autditDTOs)
            {
                audit.UploadedDate = uploadStartTime;
                if (audit.HerdAuditMemberships.Any())
                {
                    foreach (var membership in audit.HerdAuditMemberships)
                    {
                        membership.UploadedDate = uploadStartTime;
                    }
                }
            }

            return await _mindaAPIService.PutHerdAuditsAsync(autditDTOs, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutHerdAudit.Replace("animalGroupBPNumber", bpNumber));
        }

        /// <summary>
        /// Deletes holding-pen events on the server for one herd and reports through DeleteSuccess
        /// or DeleteFail. It stops before any request when offline or when the last holding-pen
        /// sync failed. Only ids the local holding pen knows for this herd are sent.
        /// </summary>
        public async Task DeleteEventsAsync(IEnumerable<Guid> eventIds, string animalGroupBPNumber)
        {
            try
            {
                if (!_connectivityService.IsConnected)
                {
                    LogHelper.Info(_classname, "Upload delete failed - not connected");
                    DeleteFail?.Invoke(eventIds, 0);
                    return;
                }

                // The null-conditional comparison is false when the session is null, so only an
                // explicit false flag stops the call here.
                if (_session?.HoldingPenLastSyncSucceeded == false)
                {
                    LogHelper.Info(_classname, "Upload deletes failed - no MINDA connection");
                    DeleteFail?.Invoke(eventIds, 0);
                    return;
                }

                LogHelper.Info(_classname, $"Uploading deletes {eventIds.Count()}");

                int failedEditCount = 0;

                // A HashSet gives constant-time lookups. Ids the caller passed that are not in the
                // local holding pen for this herd are dropped here.
                var actionableEventIds = new HashSet<Guid>(_dataContext.HoldingPen.GetAllEventIdsForHerd(animalGroupBPNumber));
                var actionableEvents = eventIds.Where(x => actionableEventIds.Contains(x)).ToList();
                if (!actionableEvents.Any())
                {
                    LogHelper.Info(_classname, "Tried to delete events, but none were actionable");
                    DeleteFail?.Invoke(eventIds, eventIds.Count());
                    return;
                }

                var tryAgain = true;
                var eventCountIsIncorrect = false;
                // Passes start at the rounded-up count and halve down to 1, so, unlike the upload
                // stages, single-event requests happen inside this loop. Starting at 8, passes use
                // sizes 8, 4, 2 and 1. After 1, integer division gives 0 and the loop ends.
                var eventBatchSize = actionableEvents.Count.RoundUpToPowerOfTwo();
                while (eventBatchSize >= 1 && tryAgain && !eventCountIsIncorrect)
                {
                    tryAgain = false;
                    // actionableEvents is copied with ToList because RemoveAll below changes it
                    // while the batches are still being read.
                    foreach (var batchedEvents in actionableEvents.ToList().Batch(eventBatchSize))
                    {
                        try
                        {
                            var response = await _mindaAPIService.DeleteEventsAsync(batchedEvents, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.DeleteEvents.Replace("animalGroupBPNumber", animalGroupBPNumber));
                            if (response == HoldingPenUploadResponse.Success)
                            {
                                // Removing sent ids keeps actionableEvents as the list of ids
                                // still outstanding, which is what DeleteFail receives.
                                actionableEvents.RemoveAll(x => batchedEvents.Contains(x));
                                _dataContext.NaitOnly.MarkAssociatedEidsForEventIdsDeleted(batchedEvents, animalGroupBPNumber);
                                _dataContext.HoldingPen.MarkEventsAsActioned(batchedEvents, animalGroupBPNumber);
                            }
                            else if (response == HoldingPenUploadResponse.EventsNotInDeletableState)
                            {
                                // A single event could not be deleted
                                if (eventBatchSize == 1)
                                {
                                    // Counted only at size 1, where the refusal belongs to one
                                    // known event. At larger sizes the batch is just retried
                                    // smaller.
                                    failedEditCount += eventBatchSize;
                                }

                                tryAgain = true;
                            }
                            else
                            {
                                // Something else went wrong, so abandon future attempts
                                eventCountIsIncorrect = true;
                                // Any other response sets eventCountIsIncorrect, leaves this pass,
                                // and through the while condition stops all further passes.
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(_classname, ex);
                            // Move onto next batch
                            tryAgain = true;
                        }
                    }

                    // Reduce batch size.
                    eventBatchSize /= 2;
                }

                // Reports failure if the last pass still had a failure or the attempt was
                // abandoned. The ids passed are the ones never confirmed.
                if (tryAgain || eventCountIsIncorrect)
                {
                    DeleteFail?.Invoke(actionableEvents, failedEditCount);
                }
                else
                {
                    DeleteSuccess?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Errors outside the request loop are only logged. Neither DeleteSuccess nor
                // DeleteFail is raised in that case.
                LogHelper.Error(_classname, ex);
            }
        }

        /// <summary>
        /// Same flow as DeleteEventsAsync but for approvals. It has one more early exit when the
        /// session's current herd is locked, and no nait-only EID update on success.
        /// </summary>
        public async Task UploadApprovalsAsync(IEnumerable<Guid> eventIds, string animalGroupBPNumber)
        {
            try
            {
                if (!_connectivityService.IsConnected)
                {
                    LogHelper.Info(_classname, "Upload approvals failed - not connected");
                    ApproveFail?.Invoke(eventIds, 0);
                    return;
                }

                if (_session?.HoldingPenLastSyncSucceeded == false)
                {
                    LogHelper.Info(_classname, "Upload approvals failed - no MINDA connection");
                    ApproveFail?.Invoke(eventIds, 0);
                    return;
                }

                // A null CurrentHerd counts as not locked.
                if (_session.CurrentHerd?.HerdLocked ?? false)
                {
                    LogHelper.Info(_classname, "Upload approvals failed - herd locked");
                    ApproveFail?.Invoke(eventIds, 0);
                    return;
                }

                LogHelper.Info(_classname, $"Uploading approvals {eventIds.Count()}");

                int failedEditCount = 0;

                var actionableEventIds = new HashSet<Guid>(_dataContext.HoldingPen.GetAllEventIdsForHerd(animalGroupBPNumber));
                var actionableEvents = eventIds.Where(x => actionableEventIds.Contains(x)).ToList();
                if (!actionableEvents.Any())
                {
                    LogHelper.Info(_classname, "Tried to approve events, but none were actionable");
                    ApproveFail?.Invoke(eventIds, eventIds.Count());
                    return;
                }

                var tryAgain = true;
                var eventCountIsIncorrect = false;
                var eventBatchSize = actionableEvents.Count.RoundUpToPowerOfTwo();
                while (eventBatchSize >= 1 && tryAgain && !eventCountIsIncorrect)
                {
                    tryAgain = false;
                    foreach (var batchedEvents in actionableEvents.ToList().Batch(eventBatchSize))
                    {
                        try
                        {
                            var response = await _mindaAPIService.ApproveEventsAsync(batchedEvents, DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.ApproveEvents.Replace("animalGroupBPNumber", animalGroupBPNumber));
                            if (response == HoldingPenUploadResponse.Success)
                            {
                                actionableEvents.RemoveAll(x => batchedEvents.Contains(x));
                                _dataContext.HoldingPen.MarkEventsAsActioned(batchedEvents, animalGroupBPNumber);
                            }
                            else if (response == HoldingPenUploadResponse.EventsNotInApprovableState)
                            {
                                // A single event could not be approved
                                if (eventBatchSize == 1)
                                {
                                    failedEditCount += eventBatchSize;
                                }

                                tryAgain = true;
                            }
                            else
                            {
                                // Something else went wrong, so abandon future attempts
                                eventCountIsIncorrect = true;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(_classname, ex);
                            // Move onto next batch
                            tryAgain = true;
                        }
                    }

                    // Reduce batch size.
                    eventBatchSize /= 2;
                }

                if (tryAgain || eventCountIsIncorrect)
                {
                    ApproveFail?.Invoke(actionableEvents, failedEditCount);
                }
                else
                {
                    ApproveSuccess?.Invoke();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(_classname, ex);
            }
        }

        /// <summary>
        /// Sends a holding-pen edit and reports through one of three events. Only the first event
        /// in the sequence is sent. An empty sequence makes First throw, and the outer catch only
        /// logs that.
        /// </summary>
        public async Task UploadHoldingPenEditsAsync(IEnumerable<HoldingPenEventModel> events, string animalGroupBPNumber)
        {
            try
            {
                if (!_connectivityService.IsConnected)
                {
                    LogHelper.Info(_classname, "Upload holding pen edits failed - not connected");
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "not connected");
                    HoldingPenEditUploadFail?.Invoke(events);
                    return;
                }

                if (_session?.HoldingPenLastSyncSucceeded == false)
                {
                    LogHelper.Info(_classname, "Upload holding pen edits failed - no MINDA connection");
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "minda offline");
                    HoldingPenEditUploadFail?.Invoke(events);
                    return;
                }

                if (_session.CurrentHerd?.HerdLocked ?? false)
                {
                    LogHelper.Info(_classname, "Upload holding pen edits failed - herd locked");
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "herd locked");
                    HoldingPenEditUploadFail?.Invoke(events);
                    return;
                }

                LogHelper.Info(_classname, $"Uploading holding pen edits {events.Count()}");

                // The animal comes from the event itself. Only the Tag path reads its AnimalKey.
                var holdingPenEvent = events.First();
                var animal = holdingPenEvent.AnimalWithIds;

                try
                {
                    var response = await UploadSyncForHoldingPenResponseAsync(holdingPenEvent, animal);

                    if (response == HoldingPenUploadResponse.Success)
                    {
                        // On success, the session's open detail batch is updated in memory to show
                        // Processing and the store marks the event uploaded, both before listeners
                        // are told.
                        _session.CurrentHoldingPenDetailBatch.FirstEvent.UploadStatus =
                            HoldingPenUploadStatus.Uploaded;
                        _session.CurrentHoldingPenDetailBatch.FirstEvent.StatusDescription = "Processing";
                        _session.CurrentHoldingPenDetailBatch.FirstEvent.FinalValidationStatus = null;
                        _session.CurrentHoldingPenDetailBatch.FirstEvent.Status =
                            (int)HoldingPenStatus.Processing;

                        _dataContext.HoldingPen.MarkEventsAsUploaded(new List<Guid> { holdingPenEvent.Id },
                            animalGroupBPNumber);

                        HoldingPenEditUploadSuccess?.Invoke();
                    }
                    else if (response == HoldingPenUploadResponse.EventVersionMismatch)
                    {
                        // Reported through its own event. HoldingPenLastSyncSucceeded is left
                        // unchanged, unlike in the catch-all branch below.
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "invalid state");
                        HoldingPenEditInvalidStateUploadFail?.Invoke(events);
                    }
                    else if (response == HoldingPenUploadResponse.DeviceOffline)
                    {
                        LogHelper.Info(_classname, "Upload holding pen edits failed - not connected");
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "not connected");
                        HoldingPenEditUploadFail?.Invoke(events);
                    }
                    else
                    {
                        LogHelper.Info(_classname, "Upload holding pen edits failed - some other failure");
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "minda offline");
                        // Any unlisted response clears HoldingPenLastSyncSucceeded. Until
                        // something sets it again, the delete, approve and edit calls stop at
                        // their early check.
                        _session.HoldingPenLastSyncSucceeded = false;
                        HoldingPenEditUploadFail?.Invoke(events);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the request is reported as a plain edit failure, and
                    // HoldingPenLastSyncSucceeded is not changed.
                    LogHelper.Error(_classname, ex);
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "edit fail", "unknown error");
                    HoldingPenEditUploadFail?.Invoke(events);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(_classname, ex);
            }
        }

        /// <summary>
        /// Sends a batch of calving events as temporary-tag DTOs to the herd's TemporaryTags
        /// endpoint.
        /// </summary>
        public async Task<bool> UploadSyncAsync(string bpNumber, IEnumerable<CalvingEvent> batchedTempTags)
        {
            LogHelper.Info(_classname, "Uploading multiple temp tags");

            return await _mindaAPIService.PutTemporaryTagsAsync(batchedTempTags.Select(e => new TemporaryTagDTO(e)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.TemporaryTags.Replace("animalGroupBPNumber", bpNumber));
        }

        /// <summary>
        /// Sends only the deletion records' ids, using the same TemporaryTags endpoint template as
        /// the uploads.
        /// </summary>
        public async Task<bool> UploadSyncAsync(string bpNumber, IEnumerable<TemporaryTagDeletion> batchedDeletions)
        {
            LogHelper.Info(_classname, "Deleting multiple temp tags");

            return await _mindaAPIService.DeleteTemporaryTagsAsync(batchedDeletions.Select(e => e.Id), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.TemporaryTags.Replace("animalGroupBPNumber", bpNumber));
        }

        /// <summary>
        /// Deletes the local deletion records by id, once the server has accepted them.
        /// </summary>
        private void RemoveUploadedDeletions(List<TemporaryTagDeletion> list)
        {
            _dataContext.AnimalEvents.DeleteTemporaryTagDeletions(list.Select(x => x.Id).ToList());
        }

        public async Task<bool> UploadSyncAsync(string bpNumber, IEnumerable<AnimalNote> batchedAnimalNotes)
        {
            LogHelper.Info(_classname, "Uploading multiple animal notes");

            // The placeholder is spelled with a lowercase p here. string.Replace is ordinal and
            // case-sensitive, so this must match the PutAnimalNotes template exactly.
            return await _mindaAPIService.PutAnimalNotesAsync(batchedAnimalNotes.Select(e => new AnimalNoteDTO(e)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAnimalNotes.Replace("animalGroupBpNumber", bpNumber));
        }

        public async Task<bool> UploadSyncAsync(AnimalNote deletedAnimal)
        {
            LogHelper.Info(_classname, "Deleting animal note");

            // The delete request takes a full AnimalNoteDTO and uses the PutAnimalNotes template,
            // with the herd taken from the note itself.
            return await _mindaAPIService.DeleteAnimalNotesAsync(new AnimalNoteDTO(deletedAnimal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutAnimalNotes.Replace("animalGroupBpNumber", deletedAnimal.AnimalGroupBpNumber));
        }

        /// <summary>
        /// Removes the local note by Id after the server accepted its deletion.
        /// </summary>
        private void RemoveUploadedDeletions(AnimalNote deletedAnimal)
        {
            _dataContext.AnimalNotes.DeleteById(deletedAnimal.Id);
        }

        /// <summary>
        /// Batch path for nait-only events. It picks the DTO and plural endpoint by NaitOnlyType.
        /// Any other type returns false and counts as a failed batch.
        /// </summary>
        private async Task<bool> UploadSyncAsync(string bpNumber, NaitOnlyType eventType, IEnumerable<(NaitOnlyEvent, NaitOnlyAssociatedEid)> eventsToUpload)
        {
            LogHelper.Info(_classname, "Uploading multiple nait only events");

            switch (eventType)
            {
                case NaitOnlyType.Register:
                    return await _mindaAPIService.PutNaitOnlyEventsAsync(eventsToUpload.Select(e => new NaitOnlyRegisterDTO(AutoMapper.Mapper.Map<NaitOnlyRegisterEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyRegistrations.Replace("animalGroupBPNumber", bpNumber));
                case NaitOnlyType.Removal:
                    return await _mindaAPIService.PutNaitOnlyEventsAsync(eventsToUpload.Select(e => new NaitOnlyRemovalDTO(AutoMapper.Mapper.Map<NaitOnlyRemovalEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyRemovals.Replace("animalGroupBPNumber", bpNumber));
                case NaitOnlyType.FeederCalf:
                    return await _mindaAPIService.PutNaitOnlyEventsAsync(eventsToUpload.Select(e => new NaitOnlyFeederCalfDTO(AutoMapper.Mapper.Map<NaitOnlyFeederCalfEvent>(e.Item1), e.Item2)), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyFeederCalves.Replace("animalGroupBPNumber", bpNumber));
            }
            return false;
        }

        /// <summary>
        /// Single-EID path with the singular endpoints. It is called only from the fallback in
        /// JustDoItAsync, and unlisted types return false.
        /// </summary>
        private async Task<bool> UploadAsync(NaitOnlyEvent animalEvent, NaitOnlyAssociatedEid animal)
        {
            LogHelper.Info(_classname, "Uploading nait only event " + animalEvent.Id);

            switch (animalEvent.EventType)
            {
                case NaitOnlyType.Register:
                    return await _mindaAPIService.PutNaitOnlyEventAsync(new NaitOnlyRegisterDTO(AutoMapper.Mapper.Map<NaitOnlyRegisterEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyRegistration.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case NaitOnlyType.Removal:
                    return await _mindaAPIService.PutNaitOnlyEventAsync(new NaitOnlyRemovalDTO(AutoMapper.Mapper.Map<NaitOnlyRemovalEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyRemoval.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
                case NaitOnlyType.FeederCalf:
                    return await _mindaAPIService.PutNaitOnlyEventAsync(new NaitOnlyFeederCalfDTO(AutoMapper.Mapper.Map<NaitOnlyFeederCalfEvent>(animalEvent), animal), DORVIREN.MINDAMobile.Core.WebService.MindaMobileAPIService.EndPoints.PutNaitOnlyFeederCalf.Replace("animalGroupBPNumber", animalEvent.AnimalGroupBPNumber));
            }
            return false;
        }

        #endregion

        #endregion

    }
}
