/*
 * Downloads a herd's holding pen as a diff and stores it, then refreshes the herd's recent
 * activity and records the download on the herd. DownloadHoldingPenAsync sends the versions of the
 * events held locally and writes the returned events, removals and validation results in one
 * locked database call. DownloadRecentActivityAsync then fetches the activities, their missing
 * event data and the users of the period. _syncLock lets only one download run at a time. The two
 * events report the outcome, and _session.HoldingPenLastSyncSucceeded records it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Services;

/// <summary>
/// Brings a herd's holding pen (the events MINDA holds until they are approved, edited or deleted) into the local database.
/// Only what changed since the last download comes down: the versions of the events held locally go with the request.
/// The herd's recent activity comes down with it.
/// </summary>
public class HoldingPenDownloadService
{
    private const string _classname = nameof(HoldingPenDownloadService);
    /// <summary>
    /// Activities and users are requested from seven days before now.
    /// </summary>
    private static readonly TimeSpan RecentActivityPeriod = TimeSpan.FromDays(7);

    private readonly IMindaMobileAPIService _mindaAPIService;
    private readonly DataContext _dataContext;
    private readonly ApplicationSettings _settings;
    private readonly ApplicationSession _session;
    private readonly ConnectivityService _connectivityService;
    /// <summary>
    /// One permit: a second download waits until the first has finished, then sends the versions
    /// the first stored.
    /// </summary>
    private readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);

    public event Action HoldingPenSyncSucceeded;
    public event Action HoldingPenSyncFail;

    public HoldingPenDownloadService(IMindaMobileAPIService mindaAPIService, DataContext dataContext, ApplicationSettings settings,
        ApplicationSession session, ConnectivityService connectivityService)
    {
        _mindaAPIService = mindaAPIService;
        _dataContext = dataContext;
        _settings = settings;
        _session = session;
        _connectivityService = connectivityService;
    }

    /// <param name="animalGroupBPNumber">The herd; the selected herd when null.</param>
    /// <param name="userTriggered">The user asked for the sync, so it is recorded as their action.</param>
    /// <param name="ignoreIfActionNeedsDoing">Skip the sync while an edit of the herd's events is still to be sent to MINDA (it would be overwritten).</param>
    public void DoBackgroundSync(string animalGroupBPNumber = null, bool userTriggered = false, bool ignoreIfActionNeedsDoing = false)
    {
        ThreadHelper.RunOnBackgroundThread(async () =>
        {
            // The result is discarded, so callers learn the outcome only through
            // HoldingPenSyncSucceeded or HoldingPenSyncFail.
            await DownloadHoldingPenAsync(animalGroupBPNumber ?? _settings.SelectedHerdBPNumber, userTriggered, ignoreIfActionNeedsDoing);
        });
    }

    public async Task<bool> DownloadHoldingPenAsync(string animalGroupBPNumber, bool userTriggered = false, bool ignoreIfActionNeedsDoing = false)
    {
        // Checked before taking the lock; with no herd or no connection the sync fails at once and
        // leaves the session's last-sync flag as it was.
        if (string.IsNullOrEmpty(animalGroupBPNumber) || !_connectivityService.IsConnected)
        {
            HoldingPenSyncFail?.Invoke();
            return false;
        }

        // A local event that is not yet Uploaded would be replaced by MINDA's copy, so the sync is
        // dropped; this raises the success event yet returns false.
        if (ignoreIfActionNeedsDoing && _dataContext.HoldingPen.GetAllForHerd(animalGroupBPNumber).Any(x => x.UploadStatus != HoldingPenUploadStatus.Uploaded))
        {
            LogHelper.Info(_classname, "Holding pen sync skipped: an edit of its events is still to be sent");
            HoldingPenSyncSucceeded?.Invoke();
            return false;
        }

        if (userTriggered)
        {
            // Recorded before waiting for the lock, so a queued sync is recorded even while
            // another sync runs.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Sync", "user triggered");
        }

        await _syncLock.WaitAsync();
        try
        {
            // The local versions are read only after the lock is held; each collection in the
            // response may be null and is treated as empty below.
            EventDiffResponse response = await _mindaAPIService.GetHoldingPenEventsAsync(animalGroupBPNumber,
                _dataContext.HoldingPen.GetEventVersionsForHerd(animalGroupBPNumber));

            if (response == null || !response.IsResponseOK)
            {
                LogHelper.Info(_classname, "Holding pen download failed");
                _session.HoldingPenLastSyncSucceeded = false;
                HoldingPenSyncFail?.Invoke();
                return false;
            }

            // The response keys events by id; only the values are kept, and each is converted with
            // UploadStatus Uploaded, which is the value the pending-edit check above compares
            // against.
            var newOrUpdatedEvents = (response.NewOrUpdatedEvents ?? new Dictionary<Guid, HoldingPenEventDTO>()).Values
                .Select(dto => ToHoldingPenEvent(dto, animalGroupBPNumber))
                .ToList();
            var referenceHealthRecords = (response.ReferenceHealthRecords ?? new Dictionary<Guid, object>())
                .ToDictionary(x => x.Key, x => new ReferenceHealthRecord(x.Key, animalGroupBPNumber, x.Value));

            // One database-lock call applies the new or updated events, the removals, the
            // validation results and the reference health records together.
            _dataContext.RunWithDatabaseLock(() => _dataContext.HoldingPen.UpdateEvents(animalGroupBPNumber, newOrUpdatedEvents,
                response.ApprovedOrDeletedEventIds ?? new List<Guid>(),
                response.ValidationResults ?? new Dictionary<Guid, EventValidationResults>(),
                referenceHealthRecords));
            // If this throws, the sync counts as failed and UpdateHerd is not reached, although
            // the holding pen changes are already stored.
            await DownloadRecentActivityAsync(animalGroupBPNumber);

            UpdateHerd(animalGroupBPNumber, response.IsHerdLocked);
            _session.HoldingPenLastSyncSucceeded = true;

            // For example, 3 events and a null removal list log "3 new or updated, 0 gone".
            LogHelper.Info(_classname, $"Holding pen downloaded: {newOrUpdatedEvents.Count} new or updated, {response.ApprovedOrDeletedEventIds?.Count ?? 0} gone");
            HoldingPenSyncSucceeded?.Invoke();
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the recent activity download, fails the whole
            // sync; the finally still frees the lock.
            LogHelper.Error(_classname, ex);
            _session.HoldingPenLastSyncSucceeded = false;
            HoldingPenSyncFail?.Invoke();
            return false;
        }
        finally
        {
            _syncLock.Release();
        }
    }

    /// <summary>The activities after the newest one held, their event data (from the holding pen held, else from MINDA), and the users of the period.</summary>
    private async Task DownloadRecentActivityAsync(string animalGroupBPNumber)
    {
        DateTimeOffset since = DateTimeOffset.Now - RecentActivityPeriod;
        // The highest stored activity row id goes with the request, so only newer activities are
        // expected, within the seven-day period.
        RecentActivityResponse activities = await _mindaAPIService.GetRecentActivitiesAsync(animalGroupBPNumber, since,
            _dataContext.RecentActivity.GetMaxRecentActivityRowId(animalGroupBPNumber));
        _dataContext.RunWithDatabaseLock(() => _dataContext.RecentActivity.AddOrUpdateRecentActivities(
            activities.Select(dto => ToRecentActivity(dto, animalGroupBPNumber)).ToList()));
        // Fills in activity event data from the holding pen just stored, before MINDA is asked for
        // whatever is still missing.
        _dataContext.RunWithDatabaseLock(() => _dataContext.RecentActivity.CacheHoldingPenEventData(animalGroupBPNumber));

        var missingEventIds = _dataContext.RecentActivity.FindMissingEventIds(animalGroupBPNumber);
        // MINDA is called only when some activity still lacks its event data; a null reply stores
        // nothing.
        if (missingEventIds.Any())
        {
            var events = await _mindaAPIService.GetRecentActivityEventsAsync(animalGroupBPNumber, missingEventIds) ?? new List<HoldingPenEventDTO>();
            _dataContext.RunWithDatabaseLock(() => _dataContext.RecentActivity.StoreHoldingPenData(
                events.Select(dto => ToHoldingPenEvent(dto, animalGroupBPNumber)).ToList()));
        }

        RecentActivityUserResponse users = await _mindaAPIService.GetRecentActivityUsersAsync(animalGroupBPNumber, since);
        // Each user's MostRecentActivity is set to the time of the download, not to a time taken
        // from the response.
        _dataContext.RunWithDatabaseLock(() => _dataContext.RecentActivity.AddOrUpdateUsers(users.Select(dto => new User
        {
            Id = dto.Id,
            Username = dto.Username,
            AnimalGroupBpNumber = animalGroupBPNumber,
            MostRecentActivity = DateTime.Now,
        })));
    }

    private void UpdateHerd(string animalGroupBPNumber, bool isHerdLocked)
    {
        // One timestamp is taken, so the stored herd and the session's herd show the same download
        // time.
        DateTime downloaded = DateTime.Now;
        var herd = _dataContext.Herds.Get(animalGroupBPNumber);
        if (herd != null)
        {
            herd.HoldingPenLastDownloaded = downloaded;
            herd.HerdLocked = isHerdLocked;
            _dataContext.Herds.Update(herd);
        }

        // The session's current herd is updated as well as the stored herd, but only when it is
        // the same herd by BP number.
        if (_session.CurrentHerd?.AnimalGroupBPNumber == animalGroupBPNumber)
        {
            _session.CurrentHerd.HoldingPenLastDownloaded = downloaded;
            _session.CurrentHerd.HerdLocked = isHerdLocked;
        }
    }

    private static RecentActivity ToRecentActivity(RecentActivityDTO dto, string animalGroupBPNumber)
    {
        // The DTO's herd number is used when it has one; otherwise the requested herd is used.
        return new RecentActivity
        {
            Id = dto.Id,
            AnimalGroupBpNumber = dto.AnimalGroupBpNumber ?? animalGroupBPNumber,
            Date = dto.Date,
            SubmitterId = dto.SubmitterId,
            ImpersonatorId = dto.ImpersonatorId,
            ActivityType = RecentActivityHelper.MapEventType(dto.ActivityType),
            ActivityId = dto.ActivityInformation.ActivityId,
            Source = dto.ActivityInformation.SourceSystem,
            SubmissionType = dto.ActivityInformation.SubmissionType,
        };
    }

    private static HoldingPenEvent ToHoldingPenEvent(HoldingPenEventDTO dto, string animalGroupBPNumber)
    {
        // EventData is stored as JSON text, and null stays null; UploadStatus Uploaded marks the
        // event as matching MINDA's copy.
        return new HoldingPenEvent
        {
            Id = dto.Id,
            AnimalGroupBpNumber = dto.AnimalGroupBpNumber ?? animalGroupBPNumber,
            AnimalKey = dto.AnimalKey,
            EventType = HoldingPenEventHelper.MapEventType(dto.EventType),
            LandingPageType = HoldingPenEventHelper.MapEventLandingPageType(dto),
            Date = dto.Date,
            RecordedTime = dto.RecordedTime,
            Version = dto.Version,
            FinalValidationStatus = dto.FinalValidationStatus,
            Status = dto.Status,
            StatusDescription = dto.StatusDescription,
            AutoApprovable = dto.AutoApprovable,
            Source = dto.Source,
            LastEdited = dto.LastEdited,
            EventData = dto.EventData == null ? null : JsonConvert.SerializeObject(dto.EventData),
            HerdLocked = dto.HerdLocked,
            Warnings = dto.Warnings,
            Errors = dto.Errors,
            HistoricalManagementNumbers = dto.HistoricalManagementNumbers,
            UploadStatus = HoldingPenUploadStatus.Uploaded,
        };
    }
}
