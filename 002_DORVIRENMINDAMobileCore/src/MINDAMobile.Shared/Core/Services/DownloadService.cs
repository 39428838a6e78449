/*
 * Copies a signed-in user's farms, herds, herd animals, herd reference data and farm paddocks from
 * the web API into the local DataContext. It also merges server copies of groups, checklists and
 * temporary tags with whatever the user is editing in the ApplicationSession. JustDoItAsync drives
 * a run: it checks for an access token, refreshes farm and herd permissions, downloads the
 * selected herd through DownloadAnimalsSyncAsync, then the selected farm's paddocks, and reports
 * the outcome through the Refresh events. Network calls are retried by RetryGet or by the animal
 * paging loop, and each part's progress goes into CurrentDownloadStatusDetail through
 * UpdateStatus. A downloadStartTime taken before any request is shared by the checklist and
 * temp-tag merges, which treat local items uploaded more than a minute before it as already known
 * to the server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

using SetType = DORVIREN.MINDAMobile.Core.Domain.SetType;

namespace DORVIREN.MINDAMobile.Core.Services;

/// <summary>
/// Runs as a BackgroundWorker whose unit of work is JustDoItAsync. JustDoItAsync catches the
/// exceptions of its download steps, so callers learn the outcome through the events below rather
/// than through exceptions.
/// </summary>
public class DownloadService : BackgroundWorker
{
    private const string _classname = nameof(DownloadService);
    /// <summary>
    /// Page size for GetHerdAnimalsAsync and also the signal for the last page: a page holding
    /// fewer than this many animals ends the paging loop.
    /// </summary>
    private const int ANIMAL_BATCH_COUNT = 500;
    /// <summary>
    /// Retry limit shared by the animal paging loop and both RetryGet overloads. A call is tried at
    /// most four times, because the fourth consecutive failure pushes the counter to 4, which
    /// exceeds 3.
    /// </summary>
    private const int MAX_SUBSEQUENT_FAILURES = 3;

    /// <summary>
    /// Log prefix combining the app-wide tag with the class name; it labels the LoggingStopwatch
    /// timings and some log lines.
    /// </summary>
    private readonly string TAG = $"{MobileAppConstants.TAG} {_classname}";
    private IMindaMobileAPIService _mindaAPIService;
    private DataContext _dataContext;
    private ApplicationSettings _settings;
    private NotificationDownloadService _notificationDownloadService;
    private AnimalNotesDownloadService _animalNotesDownloadService;

    /// <summary>
    /// Copied from IsManualSync at the start of each JustDoItAsync run and passed to the
    /// notification download. A manual request therefore still forces the notification refresh even
    /// though IsManualSync is reset straight away.
    /// </summary>
    private bool _forceNotificationSync;
    private bool _forceAnimalNotesSync;

    public bool IsSyncing { get; set; }

    /// <summary>
    /// Why a JustDoItAsync run failed. The final RefreshFail carries one of these, while
    /// DownloadingPaddocksFailed is raised separately as soon as the paddock step fails.
    /// </summary>
    public enum RefreshFailReason
    {
        None,
        NotSignedIn,
        DownloadingHerdsAndFarmsFailed,
        DownloadingAnimalsFailed,
        DownloadingPaddocksFailed,
        NoAnimals
    }

    public event Action RefreshStart;

    /// <summary>
    /// Each On* raiser checks for subscribers first, so a run with no listeners does not throw a
    /// NullReferenceException.
    /// </summary>
    private void OnRefreshStart()
    {
        if (this.RefreshStart != null)
        {
            this.RefreshStart();
        }
    }

    public event Action RefreshSuccess;

    private void OnRefreshSuccess()
    {
        if (this.RefreshSuccess != null)
        {
            this.RefreshSuccess();
        }
    }

    public event Action<RefreshFailReason> RefreshFail;

    private void OnRefreshFail(RefreshFailReason reason)
    {
        if (this.RefreshFail != null)
        {
            this.RefreshFail(reason);
        }
    }

    /// <summary>
    /// GroupsSyncFail, ChecklistsSyncFail and TempTagsSyncFail are raised near the end of
    /// DownloadAnimalsSyncAsync when that part failed every attempt.
    /// </summary>
    public event Action GroupsSyncFail;
    public event Action ChecklistsSyncFail;
    public event Action TempTagsSyncFail;
    public event Action AnimalNotesSyncFail;
    public event Action AnimalNoteCategorySyncFail;
    /// <summary>
    /// After a herd download its arguments carry the highest SyncFeature value, the NAIT enrolment
    /// flag and the herd number.
    /// </summary>
    public event EventHandler<UpdateCacheEventArgs> UpdateCacheDetails;

    /// <summary>
    /// Resolved from the IoC container on every access rather than stored, so each read uses
    /// whatever ApplicationSession the container returns at that moment.
    /// </summary>
    protected ApplicationSession _session => IoC.Get<ApplicationSession>();

    public bool IsManualSync { get; set; }

    #region Current Status

    // This is only used for something that is Attended, as in, blocking UI
    public HerdDownloadProgress CurrentDownloadStatusDetail { get; private set; }
    /// <summary>
    /// Result wrapper for RetryGet. Successful separates a part that failed from one that succeeded
    /// with a null result; failed groups, checklists and notes are then skipped instead of
    /// replacing local data.
    /// </summary>
    class SyncResult<T> where T : class
    {
        public bool Successful { get; set; }
        public T Result { get; set; }
    }

    /// <summary>
    /// Raised by ProcessDownloadedGroups after a server copy was merged into the pick-your-own
    /// group being edited.
    /// </summary>
    public event Action EditedGroupDownloaded;

    /// <summary>
    /// The checklist events are raised by ProcessDownloadedChecklists after the database is
    /// written. The completed and reopened events replace the edited one when the completion state
    /// itself changed.
    /// </summary>
    public event Action EditedChecklistDownloaded;

    public event Action EditedChecklistDeletedFromDownload;
    
    public event Action EditedChecklistCompletedFromDownload;
    
    public event Action EditedChecklistReopenedFromDownload;

    /// <summary>
    /// Raised by UpdateStatus after every progress change and when JustDoItAsync resets progress at
    /// the start of a run.
    /// </summary>
    public event EventHandler CurrentDownloadStatusDetailUpdated;
    #endregion

    /// <summary>
    /// Keeps the API client, the local DataContext, the settings and the two helper download
    /// services for all later steps. Nothing is downloaded until JustDoItAsync or one of the
    /// Download methods is called.
    /// </summary>
    public DownloadService(
        IMindaMobileAPIService mindaAPIService,
        DataContext dataContext,
        ApplicationSettings settings,
        NotificationDownloadService notificationDownloadService,
        AnimalNotesDownloadService animalNotesDownloadService) :
        base(_classname, new TimeSpan(8, 0, 0), 5000)
    {
        _mindaAPIService = mindaAPIService;
        _dataContext = dataContext;
        _settings = settings;
        _notificationDownloadService = notificationDownloadService;
        this._animalNotesDownloadService = animalNotesDownloadService;
    }

    public async override Task JustDoItAsync()
    {
        // IsManualSync is consumed here: its value goes into the force flags and is then cleared.
        // Only the run that starts after a manual request forces the notification refresh.
        _forceNotificationSync = IsManualSync;
        _forceAnimalNotesSync = IsManualSync;
        IsManualSync = false;

        OnRefreshStart();
        bool refreshFailed = false;
        RefreshFailReason failReason = RefreshFailReason.None;

        // Gives each run a fresh progress object and announces it at once, so listeners can drop
        // the previous run's progress before any part starts.
        CurrentDownloadStatusDetail = new HerdDownloadProgress();
        CurrentDownloadStatusDetailUpdated?.Invoke(this, EventArgs.Empty);

        //before we download check if we are signed in
        if (_settings.AccessToken == null)
        {
            // A missing access token fails the run as NotSignedIn, and the refreshFailed checks
            // below skip the herd and animal steps. The paddock step does not check refreshFailed
            // and still runs.
            LogHelper.Info(_classname, "Not Signed In");
            refreshFailed = true;
            failReason = RefreshFailReason.NotSignedIn;
        }


        // Farm and herd permissions are refreshed before herd data is fetched. An exception here
        // stops the animal download but not the paddock download.
        if (!refreshFailed)
        {
            //download herds and farms
            try
            {
                LogHelper.Verbose(_classname, "Downloading herds and farms");
                await DownloadFarmsAndHerdsAsync();
            }
            catch (Exception e)
            {
                LogHelper.Info(_classname, "Downloading herds and farms failed");
                LogHelper.Error(_classname, e);
                refreshFailed = true;
                failReason = RefreshFailReason.DownloadingHerdsAndFarmsFailed;
            }
        }

        //if download herds and farm works then
        if (!refreshFailed)
        {
            //if the user is on an herd then download animal information
            try
            {
                // Animals are downloaded only for the selected herd; with none selected this step
                // is skipped and is not a failure. A false result means paging returned no animals
                // and is reported as NoAnimals, although the herd's other parts have already been
                // processed and saved by then.
                if (_settings.SelectedHerdBPNumber != null)
                {
                    LogHelper.Verbose(_classname, "Downloading Animals");
                    if (!await DownloadAnimalsSyncAsync(_settings.SelectedHerdBPNumber))
                    {
                        LogHelper.Info(_classname, "Herd has no animals");
                        refreshFailed = true;
                        failReason = RefreshFailReason.NoAnimals;
                    }
                }
            }
            catch (WebException e)
            {
                // A WebException is logged with the request URI when a response is present; both
                // catch blocks record the same DownloadingAnimalsFailed reason.
                LogHelper.Info(_classname, "Downloading Animals failed");
                LogHelper.Error(_classname,
                    "Web error requesting uri: " + (e.Response?.ResponseUri.ToString() ?? "unknown"), e);
                refreshFailed = true;
                failReason = RefreshFailReason.DownloadingAnimalsFailed;
            }
            catch (Exception e)
            {
                LogHelper.Info(_classname, "Downloading Animals failed");
                LogHelper.Error(_classname, "Animals download error: " + e.GetType().Name, e);
                refreshFailed = true;
                failReason = RefreshFailReason.DownloadingAnimalsFailed;
            }
        }

        //if the user is on a farm then download the paddocks
        try
        {
            // The paddock step does not check refreshFailed, so it is attempted even when sign-in
            // or the herd download failed.
            if (_settings.SelectedFarmID != null)
            {
                LogHelper.Verbose(_classname, "Downloading Paddocks");
                await DownloadPaddocksAsync(_settings.SelectedFarmID.Value);
            }
        }
        catch (Exception e)
        {
            // An HTTP 403 protocol error deselects the farm and raises no fail event. Any other
            // error raises RefreshFail(DownloadingPaddocksFailed) at once, so one run can raise
            // that and then RefreshSuccess, or a second RefreshFail, below.
            if (e is WebException { Status: WebExceptionStatus.ProtocolError } and { Response: HttpWebResponse { StatusCode: HttpStatusCode.Forbidden } })
            {
                LogHelper.Info(_classname, "Lost permission to farm, deselecting");
                _settings.SelectedFarmID = null;
            }
            else
            {
                LogHelper.Info(_classname, "Downloading Paddocks failed");
                LogHelper.Error(_classname, "Paddocks download error: " + e.GetType().Name, e);
                OnRefreshFail(RefreshFailReason.DownloadingPaddocksFailed);
            }
        }

        // One final outcome event per run, carrying the first failure recorded by the sign-in,
        // herd or animal steps.
        if (refreshFailed)
        {
            OnRefreshFail(failReason);
        }
        else
        {
            OnRefreshSuccess();
        }
    }

    /// <summary>
    /// Downloads every part of one herd and writes it to the DataContext, returning true when at
    /// least one animal came back. Animals are paged first and every other part is then fetched
    /// through RetryGet. Animal records are written only after all fetches finish, so a part that
    /// throws after its retries leaves the stored animals as they were. Temp tags, groups,
    /// checklists, notes and note categories may fail without aborting; the NAIT parts, EIDs,
    /// reference lists and notifications rethrow after four failed attempts.
    /// </summary>
    public virtual async Task<bool> DownloadAnimalsSyncAsync(string animalGroupBPNumber)
    {

        // Taken before the first request. The checklist and temp-tag processing compare local
        // upload times against it to tell items the server should already know from ones uploaded
        // during this download.
        DateTime downloadStartTime = DateTime.Now;


        using (new LoggingStopwatch($"{TAG} {"Total Animal Sync"}"))
        {
            LogHelper.Info(_classname, "Downloading animals");
            List<AnimalDTO> animalDTOs = new List<AnimalDTO>();
            int failures = 0;
            int lastKey = 0;
            // Seeded with the batch size so the while condition holds for the first page; after
            // that it holds the real size of the previous page.
            int lastCount = ANIMAL_BATCH_COUNT;
            int pageIndex = 0;

            // Awaited before the first page, so the token call either completes or throws out of
            // this method before any herd request is made.
            await _mindaAPIService.GetAccessTokenAsync(true);

            // Keyset paging: each request asks for ANIMAL_BATCH_COUNT animals after lastKey. For a
            // herd of 1200 the pages hold 500, 500 and 200, and the short third page ends the
            // loop. With exactly 1000 animals a third request returns 0 and ends it.
            while (lastCount == ANIMAL_BATCH_COUNT && failures <= MAX_SUBSEQUENT_FAILURES)
            {
                UpdateStatus(x => x.StartPage(pageIndex));
                PagedAnimalsDTO pageAnimalsDTO;
                try
                {
                    pageAnimalsDTO = await _mindaAPIService.GetHerdAnimalsAsync(animalGroupBPNumber, lastKey, ANIMAL_BATCH_COUNT);
                }
                catch (Exception e)
                {
                    // The counter tracks consecutive errors on the same page. lastKey and
                    // pageIndex do not move, so continue retries that page, and the fourth
                    // consecutive failure rethrows to the caller.
                    failures++;
                    var dict = new Dictionary<object, object> { { "afterKey", lastKey }, { "count", ANIMAL_BATCH_COUNT } };
                    LogHelper.Error(_classname, "Failed getting page of animals", e, dict);
                    UpdateStatus(x => x.FailPage(pageIndex, failures));
                    if (failures > MAX_SUBSEQUENT_FAILURES) { throw; }
                    continue;
                }

                animalDTOs.AddRange(pageAnimalsDTO.Animals);
                // The next request starts after the key the server reports as last, not after a
                // key taken from the animals list.
                lastCount = pageAnimalsDTO.Animals.Count();
                lastKey = pageAnimalsDTO.LastKey;
                LogHelper.Info(_classname, $"Got {animalDTOs.Count}/{pageAnimalsDTO.TotalCount} animals, last key: {lastKey}");
                // The page count is recomputed from the server's TotalCount after each page. For
                // example, 1201 animals gives Ceiling(1201 / 500) = 3 pages; decimal division
                // keeps the remainder that integer division would drop.
                int totalPages = (int)decimal.Ceiling((decimal)pageAnimalsDTO.TotalCount / (decimal)ANIMAL_BATCH_COUNT);
                CurrentDownloadStatusDetail.InitPages(totalPages);
                UpdateStatus(x => x.EndPage(pageIndex, failures));
                // A successful page resets the counter, so the retry limit applies to each page
                // separately and not to the whole download.
                failures = 0;
                pageIndex++;
            }

            LogHelper.Verbose(_classname, "Downloading temp tags");
            // Temporary tags may fail without aborting. The Successful flag later decides whether
            // their download time is stored and whether TempTagsSyncFail is raised.
            SyncResult<TemporaryTagsDTO> tempTagsResult = await RetryGet(HerdDownloadPartType.TemporaryTags, async () =>
                await _mindaAPIService.GetTemporaryTagsAsync(animalGroupBPNumber), "Failed getting temp tags",
                throwOnCompleteFailure: false);
            TemporaryTagsDTO tempTagsDTO = tempTagsResult.Result;
            DateTime tempTagsLastDownloadTime = DateTime.Now;
            
            LogHelper.Verbose(_classname, "Downloading NAIT only animals");
            // NAIT-only animals, NAIT details and available EIDs use throwOnCompleteFailure: true,
            // so a fourth failure ends the whole herd download before any animal data below is
            // stored.
            var naitOnlyAnimalsDTO = (await RetryGet(HerdDownloadPartType.NaitOnlyAnimals, async () =>
                await _mindaAPIService.GetNaitOnlyAnimalsAsync(animalGroupBPNumber), "Failed getting nait only animals",
                throwOnCompleteFailure: true)).Result;
            
            LogHelper.Verbose(_classname, "Downloading NAIT details");
            NaitDetailsDTO naitDetailsDTO =
                (await RetryGet(HerdDownloadPartType.NaitDetails, async () =>
                    await _mindaAPIService.GetNaitDetailsAsync(animalGroupBPNumber), "Failed getting nait details",
                    throwOnCompleteFailure: true)).Result;
            
            LogHelper.Verbose(_classname, "Downloading available EIDs");
            AvailableIdentifiersDTO availableIdentifiersDTO =
                (await RetryGet(HerdDownloadPartType.AvailableEids, async () =>
                    await _mindaAPIService.GetAvailableIdentifiersAsync(animalGroupBPNumber),
                    "Failed getting available eids", throwOnCompleteFailure: true)).Result;
            
            LogHelper.Verbose(_classname, "Downloading removal reasons");
            // These reference parts store their own data inside the delegate, and RetryGet retries
            // the whole delegate. In the diagnoses and treatments step, a failure fetching
            // products repeats the conditions download and write on the next attempt.
            await RetryGet(HerdDownloadPartType.RemovalReasons, async () => await DownloadRemovalReasonsSyncAsync(),
                "Failed getting removal reasons", true);
            
            LogHelper.Verbose(_classname, "Downloading diagnoses and treatments");
            await RetryGet(HerdDownloadPartType.TreatmentInfo, async () => await DownloadDiagnosisAndTreatmentsListsSyncAsync(),
                "Failed getting diagnoses and treatments", true);
            
            LogHelper.Verbose(_classname, "Downloading NAIT constants");
            await RetryGet(HerdDownloadPartType.NaitConstants, async () => await DownloadNaitConstantsSyncAsync(),
                "Failed getting NAIT constants", true);
            
            LogHelper.Verbose(_classname, "Downloading groups");
            SyncResult<GroupsDetailsDTO> groupsSyncResult = await RetryGet(HerdDownloadPartType.Groups, async () =>
                await _mindaAPIService.GetGroupsDetailsAsync(animalGroupBPNumber), "Failed getting groups",
                throwOnCompleteFailure: false);
            var groupsDTO = groupsSyncResult.Result;
            DateTime groupsLastDownloadTime = DateTime.Now;
            
            LogHelper.Verbose(_classname, "Downloading checklists");
            SyncResult<ChecklistDetailsDTO> checklistsSyncResult = await RetryGet(HerdDownloadPartType.Checklists, async () =>
                await _mindaAPIService.GetChecklistsDetailsAsync(animalGroupBPNumber), "Failed getting checklists",
                throwOnCompleteFailure: false);
            var checklistsDTO = checklistsSyncResult.Result;
            DateTime checklistsLastDownloadTime = DateTime.Now;
            
            var animalnotesSyncResult = await RetryGet(HerdDownloadPartType.AnimalNotes, async () =>
                await _mindaAPIService.GetAnimalNotesAsync(animalGroupBPNumber), "Failed getting animal notes",
                throwOnCompleteFailure: false);
            var animalNotesDTO = animalnotesSyncResult.Result;
            DateTime animalNotesLastDownloadedTime = DateTime.Now;
            
            // Note categories report progress under the same AnimalNotes part type as the notes.
            // Both results must succeed for the notes to be processed below.
            var animalnoteCategorySyncResult = await RetryGet(HerdDownloadPartType.AnimalNotes, async () =>
                await _mindaAPIService.GetAnimalNoteCategoriesAsync(), "Failed getting animal note categories",
                throwOnCompleteFailure: false);
            var interestCategories = animalnoteCategorySyncResult.Result;
            
            LogHelper.Verbose(_classname, "Downloading notifications: herd sync");
            // Notifications go through the notification service with the force flag captured at
            // the start of the run; this part rethrows after four failures.
            await RetryGet(HerdDownloadPartType.Notifications,
                async () => await _notificationDownloadService.DownloadNotifications(_forceNotificationSync),
                "Failed getting notifications", throwOnCompleteFailure: true);
            
            UpdateStatus(x => x.StartPart(HerdDownloadPartType.ProcessingData));

            // Diagnosis and treatment types are read after the lists above were refreshed and
            // include deleted entries, so health records that use retired codes still find a
            // description.
            var diagnosisTypes = _dataContext.DiagnosisTypes.GetAllWithDeleted().SelectMany(x => x.DiagnosisTypes)
                .ToList();
            var treatmentTypes = _dataContext.TreatmentTypes.GetAllWithDeleted().SelectMany(x => x.TreatmentTypes)
                .ToList();

            LogHelper.Info(_classname, "Processing downloaded animals");

            // Each AnimalDTO becomes one Animal for this herd. Optional sections (ancestry, worth,
            // reproduction, production) are copied only when present; otherwise the Animal keeps
            // its defaults.
            List<Animal> downloadedAnimals = new List<Animal>();
            using (var temp = new LoggingStopwatch($"{TAG} {"Processed Animal DTOs"}"))
            {

                foreach (AnimalDTO animalDTO in animalDTOs)
                {
                    // Breeds are joined with single spaces: two breed entries whose ToString
                    // values are A and B give "A B". A null or empty breed list gives an empty
                    // string rather than null.
                    Animal animal = new Animal
                    {
                        AnimalGroupBPNumber = animalGroupBPNumber,
                        AnimalKey = animalDTO.AnimalKey,
                        Name = animalDTO.Name,
                        BirthId = animalDTO.BirthId,
                        EId = animalDTO.EId,
                        AhbId = animalDTO.AhbId,
                        ManagementNumber = animalDTO.ManagementNumber,
                        NaitLocationNumber = animalDTO.NaitLocationNumber,
                        DateOfBirth = animalDTO.BirthDate,
                        Sex = (Sex)animalDTO.Sex,
                        BreedMakeUp = animalDTO.Breed != null && animalDTO.Breed.Any()
                            ? animalDTO.Breed.Select(b => b.ToString()).Aggregate((a, b) => $"{a} {b}")
                            : string.Empty,
                        IsDNAProfiled = animalDTO.IsDnaProfiled,
                        DnaProfileCode = animalDTO.DnaProfileCode,
                    };

                    if (animalDTO.Ancestry != null)
                    {
                        animal.DamManagementNumber = animalDTO.Ancestry.DamManagementNumber;
                        animal.DamName = animalDTO.Ancestry.DamName;
                        animal.SireBullCode = animalDTO.Ancestry.SireBullCode;
                        animal.SireName = animalDTO.Ancestry.SireName;
                        animal.DamBirthId = animalDTO.Ancestry.DamBirthId;
                        animal.SireBirthId = animalDTO.Ancestry.SireBirthId;
                    }

                    // Unlike the other optional sections, a missing contract-calf section
                    // explicitly sets both fields to null.
                    if (animalDTO.ContractCalf != null)
                    {
                        animal.ContractCalfSeason = animalDTO.ContractCalf.Season;
                        animal.ContractCalfType = animalDTO.ContractCalf.ContractType;
                    }
                    else
                    {
                        animal.ContractCalfSeason = null;
                        animal.ContractCalfType = null;
                    }

                    if (animalDTO.ProductionWorth != null)
                    {
                        animal.ProductionWorthValue = animalDTO.ProductionWorth.Value;
                        animal.ProductionWorthReliability = animalDTO.ProductionWorth.Reliability;
                    }

                    if (animalDTO.BreedingWorth != null)
                    {
                        animal.BreedingWorthValue = animalDTO.BreedingWorth.Value;
                        animal.BreedingWorthReliability = animalDTO.BreedingWorth.Reliability;
                    }

                    animal.A2Status = animalDTO.A2Status;

                    if (animalDTO.LactationWorth.HasValue)
                    {
                        animal.LactationWorthValue = animalDTO.LactationWorth.Value;
                    }

                    if (animalDTO.Reproduction != null)
                    {
                        animal.ExpectedCalvingDate = animalDTO.Reproduction.ExpectedCalvingDate;
                        animal.ExpectedCalfShortGestationLength = animalDTO.Reproduction.ExpectedCalfShortGestationLength;
                        animal.ExpectedCalfEmbryoTransfer = animalDTO.Reproduction.ExpectedCalfEmbryoTransfer;
                        animal.ExpectedCalfSire = animalDTO.Reproduction.ExpectedCalfSire;
                        animal.ExpectedCalfSireBullCode = animalDTO.Reproduction.ExpectedCalfSireBullCode;
                        animal.ExpectedCalfSireName = animalDTO.Reproduction.ExpectedCalfSireName;
                        animal.ExpectedCalfSireOfficialId = animalDTO.Reproduction.ExpectedCalfSireOfficialId;
                        animal.ExpectedCalfSemenProductCode = animalDTO.Reproduction.ExpectedCalfSemenProductCode;
                        animal.ExpectedCalfSemenProductType = animalDTO.Reproduction.ExpectedCalfSemenProductType;
                        animal.IsDueDateBasedOnAgedPregnancyDiagnosis =
                            animalDTO.Reproduction.IsDueDateBasedOnAgedPregnancyDiagnosis;

                        if (animalDTO.Reproduction.ExpectedCalfSireBreed != null && animalDTO.Reproduction.ExpectedCalfSireBreed.Any())
                        {
                            animal.ExpectedCalfSireBreedMakeup =
                                animalDTO.Reproduction.ExpectedCalfSireBreed.Select(b => b.ToString()).Aggregate((a, b) =>
                                    $"{a} {b}");
                        }
                        // Expected-calf worths are stored as rounded value/reliability text, so
                        // 123.6 with reliability 45.2 becomes "124/45". Math.Round rounds halves
                        // to the even neighbour here, so 2.5 gives 2.
                        if (animalDTO.Reproduction.ExpectedCalfBw != null)
                        {
                            animal.ExpectedCalfBW =
                                $"{Math.Round(animalDTO.Reproduction.ExpectedCalfBw.Value)}/{Math.Round(animalDTO.Reproduction.ExpectedCalfBw.Reliability)}";
                        }

                        if (animalDTO.Reproduction.ExpectedCalfPw != null)
                        {
                            animal.ExpectedCalfPW =
                                $"{Math.Round(animalDTO.Reproduction.ExpectedCalfPw.Value)}/{Math.Round(animalDTO.Reproduction.ExpectedCalfPw.Reliability)}";
                        }

                        if (animalDTO.Reproduction.PregnancyDiagnosis != null)
                        {
                            animal.PregnancyDiagnosisDate = animalDTO.Reproduction.PregnancyDiagnosis.Date;
                            animal.PregnancyDiagnosisStatus = animalDTO.Reproduction.PregnancyDiagnosis.Status;
                        }
                    }

                    if (animalDTO.Production != null)
                    {
                        // The threshold is computed first because SCCExceeded counts tests against
                        // it. SCCExceeded also needs SCC results and a season parturition date,
                        // and returns an empty string without them.
                        animal.SccThreshold = GetAnimalSccThreshold(animalDTO);
                        animal.SomaticCellCountExceeded = SCCExceeded(animalDTO, animal.SccThreshold);

                        if (animalDTO.Production.LatestTestResults != null)
                        {
                            animal.HasLatestHerdTest = true;
                            animal.LatestHerdTestDate = animalDTO.Production.LatestTestResults.HerdTestDate;
                            animal.LatestAMVolume = animalDTO.Production.LatestTestResults.AmVolume;
                            animal.LatestAMVolumeIsDerived = animalDTO.Production.LatestTestResults.AmVolumeIsDerived;
                            animal.LatestFatIsDerived = animalDTO.Production.LatestTestResults.FatIsDerived;
                            animal.LatestFatKg = animalDTO.Production.LatestTestResults.FatKg;
                            animal.LatestFatPercentage = animalDTO.Production.LatestTestResults.FatPercentage;
                            animal.LatestPMVolume = animalDTO.Production.LatestTestResults.PmVolume;
                            animal.LatestPMVolumeIsDerived = animalDTO.Production.LatestTestResults.PmVolumeIsDerived;
                            animal.LatestProteinIsDerived = animalDTO.Production.LatestTestResults.ProteinIsDerived;
                            animal.LatestProteinKg = animalDTO.Production.LatestTestResults.ProteinKg;
                            animal.LatestProteinPercentage = animalDTO.Production.LatestTestResults.ProteinPercentage;
                            animal.LatestSolidsIsDerived = animalDTO.Production.LatestTestResults.SolidsKgIsDerived;
                            animal.LatestSolidsKg = animalDTO.Production.LatestTestResults.SolidsKg;
                            animal.LatestSomaticCellCount = animalDTO.Production.LatestTestResults.SomaticCellCount;
                            animal.LatestIsForCurrentHerd = animalDTO.Production.LatestTestResults.IsForCurrentHerd;
                        }

                        if (animalDTO.Production.PreviousTestResults != null)
                        {
                            animal.HasPreviousHerdTest = true;
                            animal.PreviousHerdTestDate = animalDTO.Production.PreviousTestResults.HerdTestDate;
                            animal.PreviousAMVolume = animalDTO.Production.PreviousTestResults.AmVolume;
                            animal.PreviousAMVolumeIsDerived = animalDTO.Production.PreviousTestResults.AmVolumeIsDerived;
                            animal.PreviousFatIsDerived = animalDTO.Production.PreviousTestResults.FatIsDerived;
                            animal.PreviousFatKg = animalDTO.Production.PreviousTestResults.FatKg;
                            animal.PreviousFatPercentage = animalDTO.Production.PreviousTestResults.FatPercentage;
                            animal.PreviousPMVolume = animalDTO.Production.PreviousTestResults.PmVolume;
                            animal.PreviousPMVolumeIsDerived = animalDTO.Production.PreviousTestResults.PmVolumeIsDerived;
                            animal.PreviousProteinIsDerived = animalDTO.Production.PreviousTestResults.ProteinIsDerived;
                            animal.PreviousProteinKg = animalDTO.Production.PreviousTestResults.ProteinKg;
                            animal.PreviousProteinPercentage =
                                animalDTO.Production.PreviousTestResults.ProteinPercentage;
                            animal.PreviousSolidsIsDerived = animalDTO.Production.PreviousTestResults.SolidsKgIsDerived;
                            animal.PreviousSolidsKg = animalDTO.Production.PreviousTestResults.SolidsKg;
                            animal.PreviousSomaticCellCount = animalDTO.Production.PreviousTestResults.SomaticCellCount;
                            animal.PreviousIsForCurrentHerd = animalDTO.Production.PreviousTestResults.IsForCurrentHerd;
                        }

                        if (animalDTO.Production.SeasonToDateResults != null)
                        {
                            animal.HasSeasonToDate = true;
                            animal.SeasonToDateDaysInMilk = animalDTO.Production.SeasonToDateResults.DaysInMilk;
                            animal.SeasonToDateExcessDaysInMilk =
                                animalDTO.Production.SeasonToDateResults.ExcessDaysInMilk;
                            animal.SeasonToDateFatIsDerived = animalDTO.Production.SeasonToDateResults.FatIsDerived;
                            animal.SeasonToDateFatKg = animalDTO.Production.SeasonToDateResults.FatKg;
                            animal.SeasonToDateExcessFatKg = animalDTO.Production.SeasonToDateResults.ExcessFatKg;
                            animal.SeasonToDateFatPercentage = animalDTO.Production.SeasonToDateResults.FatPercentage;
                            animal.SeasonToDateExcessFatPercentage =
                                animalDTO.Production.SeasonToDateResults.ExcessFatPercentage;
                            animal.SeasonToDateProteinIsDerived = animalDTO.Production.SeasonToDateResults.ProteinIsDerived;
                            animal.SeasonToDateProteinKg = animalDTO.Production.SeasonToDateResults.ProteinKg;
                            animal.SeasonToDateExcessProteinKg =
                                animalDTO.Production.SeasonToDateResults.ExcessProteinKg;
                            animal.SeasonToDateProteinPercentage = animalDTO.Production.SeasonToDateResults.ProteinPercentage;
                            animal.SeasonToDateExcessProteinPercentage =
                                animalDTO.Production.SeasonToDateResults.ExcessProteinPercentage;
                            animal.SeasonToDateSolidsKg = animalDTO.Production.SeasonToDateResults.SolidsKg;
                            animal.SeasonToDateExcessSolidsKg = animalDTO.Production.SeasonToDateResults.ExcessSolidsKg;
                            animal.SeasonToDateSolidsKgIsDerived = animalDTO.Production.SeasonToDateResults.SolidsKgIsDerived;
                            animal.SeasonToDateVolume = animalDTO.Production.SeasonToDateResults.Volume;
                            animal.SeasonToDateExcessVolume = animalDTO.Production.SeasonToDateResults.ExcessVolume;
                            animal.SeasonToDateVolumeIsDerived = animalDTO.Production.SeasonToDateResults.VolumeIsDerived;
                            animal.DryOffDate = animalDTO.Production.SeasonToDateResults.DryOffDate;

                        }

                        if (animalDTO.Production.PreviousSeasonResults != null)
                        {
                            animal.HasPreviousSeason = true;
                            animal.PreviousSeasonDaysInMilk = animalDTO.Production.PreviousSeasonResults.DaysInMilk;
                            animal.PreviousSeasonExcessDaysInMilk =
                                animalDTO.Production.PreviousSeasonResults.ExcessDaysInMilk;
                            animal.PreviousSeasonFatIsDerived = animalDTO.Production.PreviousSeasonResults.FatIsDerived;
                            animal.PreviousSeasonFatKg = animalDTO.Production.PreviousSeasonResults.FatKg;
                            animal.PreviousSeasonExcessFatKg = animalDTO.Production.PreviousSeasonResults.ExcessFatKg;
                            animal.PreviousSeasonFatPercentage = animalDTO.Production.PreviousSeasonResults.FatPercentage;
                            animal.PreviousSeasonExcessFatPercentage =
                                animalDTO.Production.PreviousSeasonResults.ExcessFatPercentage;
                            animal.PreviousSeasonProteinIsDerived =
                                animalDTO.Production.PreviousSeasonResults.ProteinIsDerived;
                            animal.PreviousSeasonProteinKg = animalDTO.Production.PreviousSeasonResults.ProteinKg;
                            animal.PreviousSeasonExcessProteinKg =
                                animalDTO.Production.PreviousSeasonResults.ExcessProteinKg;
                            animal.PreviousSeasonProteinPercentage =
                                animalDTO.Production.PreviousSeasonResults.ProteinPercentage;
                            animal.PreviousSeasonExcessProteinPercentage =
                                animalDTO.Production.PreviousSeasonResults.ExcessProteinPercentage;
                            animal.PreviousSeasonSolidsKg = animalDTO.Production.PreviousSeasonResults.SolidsKg;
                            animal.PreviousSeasonExcessSolidsKg = animalDTO.Production.PreviousSeasonResults.ExcessSolidsKg;
                            animal.PreviousSeasonSolidsKgIsDerived =
                                animalDTO.Production.PreviousSeasonResults.SolidsKgIsDerived;
                            animal.PreviousSeasonVolume = animalDTO.Production.PreviousSeasonResults.Volume;
                            animal.PreviousSeasonExcessVolume = animalDTO.Production.PreviousSeasonResults.ExcessVolume;
                            animal.PreviousSeasonVolumeIsDerived = animalDTO.Production.PreviousSeasonResults.VolumeIsDerived;
                            animal.PreviousSeasonDryOffDate = animalDTO.Production.PreviousSeasonResults.DryOffDate;
                        }
                    }

                    // Only animals from the paged download reach this list; animal data is not
                    // written to the database before the saving phase.
                    downloadedAnimals.Add(animal);
                }
            }

            LogHelper.Verbose(TAG, "There are {0} [{1}] animals for {2}", downloadedAnimals.Count,
                animalDTOs.Count(), animalGroupBPNumber);
            UpdateStatus(x => x.EndPart(HerdDownloadPartType.ProcessingData, 0));
            UpdateStatus(x => x.StartPart(HerdDownloadPartType.SavingData));


            using (var temp = new LoggingStopwatch($"{TAG} {"Database Processing"}"))
            {

                using (new LoggingStopwatch($"{TAG} {"Update Animals"}"))
                {
                    // Each save below runs inside its own LoggingStopwatch, so the log shows how
                    // long each table took.
                    _dataContext.Animals.UpdateAllAnimals(downloadedAnimals, animalGroupBPNumber);
                }
                
                using (new LoggingStopwatch($"{TAG} {"Update Nait Only Animals"}"))
                {
                    // NAIT-only EIDs pass through FormatNaitOnlyEid, which changes only
                    // 15-character values.
                    var downloadedNaitOnlyAnimals = naitOnlyAnimalsDTO.Select(x => new NaitOnlyAnimal
                    {
                        EId = FormatNaitOnlyEid(x.EId),
                        AnimalGroupBPNumber = animalGroupBPNumber,
                        VisualId = x.VisualIdentifier
                    }).ToList();
                    _dataContext.NaitOnlyAnimals.UpdateAll(downloadedNaitOnlyAnimals, animalGroupBPNumber);
                }

                using (new LoggingStopwatch($"{TAG} {"Update CowToMates"}"))
                {
                    _dataContext.CowsToMate.DeleteOldCowsToMate(animalGroupBPNumber,
                        downloadedAnimals.Select(x => x.AnimalKey));
                }

                // Matings, heats and calvings are flattened from each animal's reproduction
                // section, skipping animals whose section or list is null. A null MatingType
                // becomes the enum's zero value through GetValueOrDefault.
                List<Mating> matings = animalDTOs.Where(x => x.Reproduction != null && x.Reproduction.Matings != null)
                    .SelectMany(animal => animal.Reproduction.Matings.Select(mating => new Mating
                    {
                        AnimalKey = animal.AnimalKey,
                        BullAnimalKey = mating.BullAnimalKey,
                        BullName = mating.BullName,
                        MatingDate = mating.MatingDate,
                        PreMatingHeatDate = mating.PreMatingHeatDate,
                        MatingType = (MatingType)mating.MatingType.GetValueOrDefault()
                    }))
                    .ToList();
                using (new LoggingStopwatch($"{TAG} {"Update Matings"}"))
                {
                    _dataContext.Animals.UpdateMatings(matings);
                }

                List<Heat> heats = animalDTOs.Where(x => x.Reproduction != null && x.Reproduction.Heats != null)
                    .SelectMany(animal => animal.Reproduction.Heats.Select(heat => new Heat
                    {
                        AnimalKey = animal.AnimalKey,
                        Date = heat
                    }))
                    .ToList();
                using (new LoggingStopwatch($"{TAG} {"Update Heats"}"))
                {
                    _dataContext.Animals.UpdateHeats(heats);
                }

                List<Calving> calvings = animalDTOs.Where(x => x.Reproduction != null && x.Reproduction.Calvings != null)
                    .SelectMany(animal => animal.Reproduction.Calvings.Select(calving => new Calving
                    {
                        AnimalKey = animal.AnimalKey,
                        BirthId = calving.BirthId,
                        CalfAnimalKey = calving.CalfAnimalKey,
                        CalfFate = (CalfFate)calving.CalfFate,
                        CalfSex = (CalfSex)calving.CalfSex,
                        AssistanceLevel = (AssistanceLevel)calving.AssistanceLevel,
                        CalvingDate = calving.CalvingDate,
                        Notes = calving.Notes,
                        BirthingCodes = calving.Comments.Cast<BirthingCode>()
                    }))
                    .ToList();
                using (new LoggingStopwatch($"{TAG} {"Update Calvings"}"))
                {
                    _dataContext.Animals.UpdateCalvings(calvings);
                }

                List<HealthRecord> healthRecords = animalDTOs.Where(x => x.HealthRecords != null)
                    .SelectMany(animal => animal.HealthRecords.Select(dto =>
                    {
                        // Records from a health plan use the plan id as their Guid; all others get
                        // a new random Guid on every download, so their Id changes between syncs.
                        // Guid.Parse throws FormatException on a malformed id, and that fails the
                        // whole animal download.
                        Guid guid = string.IsNullOrEmpty(dto.HealthPlanId)
                            ? Guid.NewGuid()
                            : Guid.Parse(dto.HealthPlanId);
                        // The display label prefers the management number, then birth id, then
                        // EId, then AhbId. An animal with none of these is logged and gets an
                        // empty label.
                        string animalDisplay = string.Empty;
                        if (animal.ManagementNumber != null)
                        {
                            animalDisplay = animal.ManagementNumber.Value.ToString();
                        }
                        else if (animal.BirthId != null)
                        {
                            animalDisplay = animal.BirthId;
                        }
                        else if (animal.EId != null)
                        {
                            animalDisplay = animal.EId;
                        }
                        else if (animal.AhbId != null)
                        {
                            animalDisplay = animal.AhbId;
                        }
                        else
                        {
                            LogHelper.Info(TAG, $"Animal with no ID, AnimalKey: {animal.AnimalKey}, Name: {animal.Name}");
                        }


                        string conditionDescription = null;                   
                        // A condition code missing from the diagnosis list is logged as an error
                        // and stored as "Unknown condition"; a null code leaves the description
                        // null.
                        if (dto.ConditionCode != null)
                        {
                      
                            conditionDescription =
                                diagnosisTypes.FirstOrDefault(x => x.Code == dto.ConditionCode)?.Description;
                            if (conditionDescription == null)
                            {
                                LogHelper.Error(_classname, "Processing downloaded health records, diagnosis not found: " + dto.ConditionCode);
                                conditionDescription = "Unknown condition";
                            }
                        }

                        // IsCompleted is true for a completion still pending as well as for one
                        // with a CompletedDate. The meat-withholding and return-to-vat dates go
                        // through TimeZoneInfo.ConvertTimeToUtc, which converts Local and
                        // Unspecified values from local time and leaves Utc values as they are.
                        HealthRecord healthRecord = new HealthRecord
                        {
                            Id = guid,
                            AnimalKey = animal.AnimalKey,
                            AnimalGroupBPNumber = animalGroupBPNumber,
                            AnimalDisplay = animalDisplay,
                            CreatedDate = dto.DateCreated,
                            DiagnosisCode = dto.ConditionCode,
                            DiagnosisDescription = conditionDescription,
                            IsLFAffected = dto.IsLFAffected,
                            IsLRAffected = dto.IsLRAffected,
                            IsRFAffected = dto.IsRFAffected,
                            IsRRAffected = dto.IsRRAffected,
                            MilkWithholdingDuration = dto.MilkWithholdingDuration,
                            MilkWithholdingUnitOfDuration = dto.MilkWithholdingUnitOfDuration,
                            MeatWithholdingDays = dto.MeatWithholdingDays,
                            MeatWithholdingReturnDate = dto.MeatWithholdingReturnDate == null ? null : TimeZoneInfo.ConvertTimeToUtc(dto.MeatWithholdingReturnDate.Value),
                            ReturnToVatDate = dto.ReturnToVatDate == null ? null : TimeZoneInfo.ConvertTimeToUtc(dto.ReturnToVatDate.Value),
                            ReturnToVatDateTimeOfDay = dto.ReturnToVatTimeOfDay,
                            SeparatedDate = dto.SeparatedDate,
                            IsCompleted = dto.IsCompletedPending || (dto.CompletedDate != null),
                            CompletedDate = dto.CompletedDate,
                            IsHealthPlan = !string.IsNullOrEmpty(dto.HealthPlanId),
                            IsPendingApproval = dto.IsPending,
                        };

                        // An unknown product code is logged and stored as "Unknown treatment",
                        // matching the diagnosis case; a null AppliedDoseCount is stored as 0.
                        if (dto.Treatment != null)
                        {
                            string treatmentDescription = treatmentTypes
                                .FirstOrDefault(x => x.Code == dto.Treatment.ProductCode)?.Description;
                            if (treatmentDescription == null)
                            {
                                LogHelper.Error(_classname, "Processing downloaded health records, treatment not found: " + dto.Treatment.ProductCode);
                            }
                            healthRecord.TreatmentCode = dto.Treatment.ProductCode;
                            healthRecord.TreatmentDescription = treatmentDescription ?? "Unknown treatment";
                            healthRecord.AppliedDoseCount = dto.Treatment.AppliedDoseCount ?? 0;
                            healthRecord.LastTreatmentDate = dto.Treatment.LastTreatmentDate;
                            healthRecord.LastTreatmentTimeOfDay = dto.Treatment.LastTreatmentTimeOfDay;
                            healthRecord.DoseAmount = dto.Treatment.DoseAmount;
                            healthRecord.DoseUnitOfMeasure = dto.Treatment.DoseUnitOfMeasure;
                            // Planned doses are sorted by planned time before numbering, so
                            // DoseNumber runs from 1 to n in time order whatever order the server
                            // sent them in.
                            if (dto.Treatment.PlannedDoses != null && dto.Treatment.PlannedDoses.Any())
                            {
                                healthRecord.PlannedDoseCount = dto.Treatment.PlannedDoses.Count;
                                healthRecord.PlannedDoses = new List<PlannedDose>();
                                List<PlannedDoseDTO> plannedDoses = dto.Treatment.PlannedDoses.OrderBy(x => x.PlannedTime).ToList();
                                // A schedule counts as daily when every dose after the first falls
                                // exactly on local midnight. Doses at 08:00 on day one and 00:00
                                // on days two and three leave zero non-midnight doses after
                                // Skip(1), so IsDailySchedule is true; a single dose is also
                                // daily.
                                healthRecord.IsDailySchedule = plannedDoses.Skip(1).Count(x => ((x.PlannedTime).ToLocalTime().Ticks % TimeSpan.TicksPerDay) != 0) == 0;
                                for (int i = 0; i < plannedDoses.Count; i++)
                                {
                                    // Each dose copies the record's Guid, dose count, treatment
                                    // description and display label, so it can be shown without
                                    // its health record. Guid.Parse throws on a malformed
                                    // PlannedDoseId.
                                    healthRecord.PlannedDoses.Add(new PlannedDose
                                    {
                                        Id = Guid.Parse(plannedDoses[i].PlannedDoseId),
                                        HealthRecordId = guid,
                                        AnimalGroupBPNumber = animalGroupBPNumber,
                                        PlannedTime = plannedDoses[i].PlannedTime,
                                        AdministeredTime = plannedDoses[i].AdministeredTime,
                                        DoseNumber = i + 1,
                                        PlannedDoseCount = healthRecord.PlannedDoseCount,
                                        TreatmentDescription = healthRecord.TreatmentDescription,
                                        AnimalKey = healthRecord.AnimalKey,
                                        AnimalDisplay = healthRecord.AnimalDisplay
                                    });
                                }
                            }
                        }

                        return healthRecord;
                    }))
                    .ToList();
                using (new LoggingStopwatch($"{TAG} {"Update Health Records"}"))
                {
                    _dataContext.HealthRecords.UpdateAll(healthRecords, animalGroupBPNumber);
                }

                using (new LoggingStopwatch($"{TAG} {"Update Contracts"}"))
                {
                    _dataContext.Animals.UpdateContracts(animalDTOs);
                }

                // GetAll flattens one collection per animal into a single list, skipping animals
                // whose collection is null.
                List<CustomAttribute> customAttributes = GetAll(animalDTOs, x => x.CustomAttributes, (a, attribute) =>
                    new CustomAttribute
                    {
                        AnimalKey = a.AnimalKey,
                        Id = attribute.Id,
                        Name = attribute.Name,
                        Value = attribute.Value
                    });
                using (new LoggingStopwatch($"{TAG} {"Update Custom Attributes"}"))
                {
                    _dataContext.Animals.UpdateCustomAttributes(customAttributes);
                }

                List<Liveweight> liveweights = GetAll(animalDTOs, x => x.Liveweights, (a, lw) => new Liveweight
                {
                    AnimalGroupBpNumber = animalGroupBPNumber,
                    AnimalKey = a.AnimalKey,
                    Date = lw.Date,
                    Weight = lw.Weight
                });
                // Liveweights and body condition scores are replaced as a whole: everything stored
                // for the herd is deleted, then the downloaded set is inserted. An animal with no
                // weights in the download ends up with none locally.
                using (new LoggingStopwatch($"{TAG} {"Update Liveweights"}"))
                {
                    _dataContext.Animals.DeleteLiveweights(animalGroupBPNumber);
                    _dataContext.Animals.InsertLiveweights(liveweights);
                }

                List<BodyConditionScore> bodyConditionScores = GetAll(animalDTOs, x => x.BodyConditionScores,
                    (a, bcs) => new BodyConditionScore
                    {
                        AnimalGroupBpNumber = animalGroupBPNumber,
                        AnimalKey = a.AnimalKey,
                        Date = bcs.Date,
                        ConditionScore = bcs.ConditionScore
                    });
                using (new LoggingStopwatch($"{TAG} {"Update Body Condition Scores"}"))
                {
                    _dataContext.Animals.DeleteBodyConditionScores(animalGroupBPNumber);
                    _dataContext.Animals.InsertBodyConditionScores(bodyConditionScores);
                }
            }

            LogHelper.Verbose(_classname, "Processing Nait Details");
            // These writes happen after the Database Processing stopwatch closes. Available EIDs
            // for the herd are cleared before the downloaded list is added.
            _dataContext.NaitDetails.Add(naitDetailsDTO, animalGroupBPNumber);

            LogHelper.Verbose(_classname, "Processing Available Identifiers");
            _dataContext.AvailableEids.DeleteForHerd(animalGroupBPNumber);
            _dataContext.AvailableEids.Add(availableIdentifiersDTO?.AvailableEids, animalGroupBPNumber);

            // Groups and checklists are processed only when their download succeeded, so a failed
            // part keeps the local copy. Groups run before LastSyncStatus is updated below, which
            // lets ProcessDownloadedGroups see whether RefactoredGroups had been synced before
            // this run.
            if (groupsSyncResult.Successful)
            {
                ProcessDownloadedGroups(animalGroupBPNumber, groupsDTO);
            }

            if (checklistsSyncResult.Successful)
            {
                ProcessDownloadedChecklists(animalGroupBPNumber, checklistsDTO, downloadStartTime);
            }

            // Notes need both the notes and the categories downloads to succeed; otherwise the
            // notes service is told which of the two failed.
            if (animalnoteCategorySyncResult.Successful && animalnotesSyncResult.Successful)
            {
                _animalNotesDownloadService.ProcessNotesDownload(animalGroupBPNumber, interestCategories,
                    animalNotesDTO, animalNotesLastDownloadedTime);
            }
            else
            {
                _animalNotesDownloadService.FailedNotesSync(!animalnoteCategorySyncResult.Successful,
                    !animalnotesSyncResult.Successful);
            }

            // Temporary tags are processed either way, but a failed download leaves a null DTO,
            // which ProcessDownloadedTemporaryTags ignores.
            ProcessDownloadedTemporaryTags(animalGroupBPNumber, tempTagsDTO, downloadStartTime);

            LogHelper.Info(_classname, "Finished Processing");

            // Download times are stored after processing. Each part's time was taken right after
            // its own fetch and is stored only when that part succeeded.
            UpdateLastDownloadTimes(animalGroupBPNumber, downloadedAnimals,
                groupsLastDownloadTime, groupsSyncResult.Successful,
                checklistsLastDownloadTime, checklistsSyncResult.Successful,
                tempTagsLastDownloadTime, tempTagsResult.Successful);

            if (!groupsSyncResult.Successful) { this.GroupsSyncFail?.Invoke(); }
            if (!checklistsSyncResult.Successful) { this.ChecklistsSyncFail?.Invoke(); }
            if (!tempTagsResult.Successful) { this.TempTagsSyncFail?.Invoke(); }

            // Marks the herd as synced up to the highest SyncFeature value defined; the same value
            // is sent with the NAIT enrolment flag through UpdateCacheDetails.
            SyncFeature lastFeature = Enum.GetValues(typeof(SyncFeature)).Cast<SyncFeature>().Max();
            _dataContext.LastSyncStatus.Update(animalGroupBPNumber, lastFeature);
            UpdateCacheDetails?.Invoke(this, new UpdateCacheEventArgs(lastFeature, naitDetailsDTO.Enrolled, animalGroupBPNumber));

            UpdateStatus(x => x.EndPart(HerdDownloadPartType.SavingData, 0));
            // Returns false only when paging produced no animals, and by then everything above has
            // run, so the herd's other parts are saved before JustDoItAsync reports NoAnimals.
            return animalDTOs.Any();
        }
    }

    /// <summary>
    /// Writes the herd's download timestamps and copies them onto the session herd when it is the
    /// same herd, so screens reading the session see the new times without reloading.
    /// </summary>
    private void UpdateLastDownloadTimes(string animalGroupBPNumber, List<Animal> downloadedAnimals, DateTime groupsLastDownloadTime,
        bool groupsSuccessful, DateTime checklistsLastDownloadTime, bool checklistsSuccessful, DateTime tempTagsLastDownloadTime,
        bool tempTagsSuccessful)
    {
        DateTime newDownload = DateTime.Now;
        // Latest SCC date per animal: the latest herd test if it belongs to the current herd and
        // has an SCC, else the previous test under the same conditions, else null. A descending
        // sort puts nulls last, so the first non-null value is the newest such date, or null when
        // no animal qualifies.
        DateTime? lastSccSyncDate = downloadedAnimals.Select(a =>
                a.LatestHerdTestDate is { } && a.LatestIsForCurrentHerd && a.LatestSomaticCellCount is not null ? a.LatestHerdTestDate :
                a.PreviousHerdTestDate is { } && a.PreviousIsForCurrentHerd && a.PreviousSomaticCellCount is not null ? a.PreviousHerdTestDate :
                (DateTime?)null)
            .OrderByDescending(x => x)
            .Select(x => x)
            .FirstOrDefault(x => x != null);

        _dataContext.Herds.UpdateHerdLastDownloadTimes(animalGroupBPNumber, newDownload, lastSccSyncDate, groupsLastDownloadTime, groupsSuccessful, checklistsLastDownloadTime, checklistsSuccessful, tempTagsLastDownloadTime, tempTagsSuccessful);
        // LastDownloaded is always updated on the session herd. The per-part times change only
        // when that part succeeded, matching what was written to the Herds table.
        if (_session.CurrentHerd?.AnimalGroupBPNumber == animalGroupBPNumber)
        {
            _session.CurrentHerd.LastDownloaded = newDownload;
            if (groupsSuccessful)
            {
                _session.CurrentHerd.GroupsLastDownloaded = groupsLastDownloadTime;
            }

            if (checklistsSuccessful)
            {
                _session.CurrentHerd.ChecklistsLastDownloaded = checklistsLastDownloadTime;
            }

            if (tempTagsSuccessful)
            {
                _session.CurrentHerd.TemporaryTagsLastDownloaded = tempTagsLastDownloadTime;
            }
        }
    }

    /// <summary>
    /// Replaces the herd's stored checklists with the server copy while protecting the checklist
    /// the user has open. A null DTO changes nothing.
    /// </summary>
    private void ProcessDownloadedChecklists(string animalGroupBPNumber, ChecklistDetailsDTO checklistsDTO, DateTime downloadStartTime)
    {
        LogHelper.Verbose(_classname, "Processing Checklists");

        if (checklistsDTO != null)
        {
            // Server rows become ChecklistWithChecklistMembership objects marked Uploaded and
            // Downloaded, and each membership is also marked Downloaded. The merge logic later
            // uses these flags to tell which local rows came from the server.
            var downloadedChecklists = checklistsDTO.Select(x => new ChecklistWithChecklistMembership
            {
                Id = x.Id,
                AnimalGroupBPNumber = x.AnimalGroupBPNumber,
                Animals = x.ChecklistMemberships.Select(m => new ChecklistMembership
                {
                    Id = m.Id,
                    AnimalKey = m.AnimalKey,
                    AnimalGroupBPNumber = m.AnimalGroupBPNumber,
                    Checked = m.Checked,
                    ChecklistId = m.ChecklistId,
                    CreatedByUserId = m.CreatedByUserId,
                    CreatedDate = m.CreatedDate,
                    Deleted = m.Deleted,
                    LastDeletedChangedByUserId = m.LastDeletedChangedByUserId,
                    LastDeletedChangedDate = m.LastDeletedChangedDate,
                    LastCheckedChangedByUserId = m.LastCheckedChangedByUserId,
                    LastCheckedChangedDate = m.LastCheckedChangedDate,
                    LastModifiedByUserId = m.LastModifiedByUserId,
                    LastModifiedDate = m.LastModifiedDate,
                    Downloaded = true
                }).ToList(),
                Completed = x.Completed,
                CreatedByUserId = x.CreatedByUserId,
                CreatedDate = x.CreatedDate,
                Deleted = x.Deleted,
                Description = x.Description,
                LastCompletedChangedByUserId = x.LastCompletedChangedByUserId,
                LastCompletedChangedDate = x.LastCompletedChangedDate,
                LastDeletedChangedByUserId = x.LastDeletedChangedByUserId,
                LastDeletedChangedDate = x.LastDeletedChangedDate,
                LastModifiedByUserId = x.LastModifiedByUserId,
                LastModifiedDate = x.LastModifiedDate,
                LastNameDescriptionChangedByUserId = x.LastNameDescriptionChangedByUserId,
                LastNameDescriptionChangedDate = x.LastNameDescriptionChangedDate,
                Name = x.Name,
                Status = ChecklistStatus.Uploaded,
                Type = (ChecklistType)x.Type,
                Downloaded = true
            }).ToList();

            bool editedFromDownload = false;
            bool deletedFromDownload = false;
            bool editedStatusFromDownload = false;
            // The open checklist is examined only when it belongs to the herd being processed. If
            // it is in the download, only a ClearForSale checklist is merged, and only when
            // DownloadHasChanges finds something newer. If it is missing, it is kept when
            // local-only or when its delete flag changed after upload; otherwise it is treated as
            // deleted on the server.
            if (_session.CurrentChecklist != null)
            {
                ChecklistWithChecklistMembership downloadChecklist = downloadedChecklists.FirstOrDefault(x => x.Id == _session.CurrentChecklist.Id);
                if (_session.CurrentHerd.AnimalGroupBPNumber == animalGroupBPNumber)
                {
                    if (downloadChecklist != null)
                    {
                        if (downloadChecklist.Type == ChecklistType.ClearForSale)
                        {
                            // we only want to update the currently set checklist if it's on a Clear For Sale. For Reset Mob
                            // last modified isn't actually updated when hitting 'Continue' with no membership changes
                            _session.CurrentChecklist.Downloaded = true;
                            if (DownloadHasChanges(downloadChecklist, downloadStartTime))
                            {
                                editedFromDownload = true;
                                // A newer completion change on the server means the completed
                                // state itself changed, which selects the completed or reopened
                                // event instead of the plain edited one.
                                if (downloadChecklist.LastCompletedChangedDate > (_session.CurrentChecklist.LastCompletedChangedDate ?? DateTime.MinValue))
                                {
                                    editedStatusFromDownload = true;
                                }
                                // MergeSessionChecklists saves the merged checklist and also
                                // updates OriginalChecklist, so a later sync compares against the
                                // merged state.
                                MergeSessionChecklists(downloadChecklist, downloadStartTime);
                            }
                        }
                    }
                    else if (!_session.CurrentChecklist.Downloaded && !(_session.CurrentChecklist.UploadedDate < downloadStartTime.AddMinutes(-1)))
                    {        
                        // never downloaded and not uploaded before this download started - keep it.
                    }
                    else if (!_session.CurrentChecklist.Deleted && _session.CurrentChecklist.LastDeletedChangedDate is { } date && !(date < _session.CurrentChecklist.UploadedDate)
                             && (_session.CurrentChecklist.UploadedDate != null || _session.CurrentChecklist.Status != ChecklistStatus.Uploaded))
                    {
                        // not deleted, and its deleted flag was changed after it was uploaded - keep it.
                    }
                    else
                    {
                        deletedFromDownload = true;
                    }
                }
            }
     

            // The hard delete runs before insert-or-merge. Both calls get the open checklist's id
            // along with the downloaded list and downloadStartTime.
            _dataContext.Checklists.HardDeleteChecklistsExcept(animalGroupBPNumber, downloadedChecklists, downloadStartTime,
                _session.CurrentChecklist?.Id);
            _dataContext.Checklists.InsertOrMergeDownloaded(animalGroupBPNumber, downloadedChecklists, downloadStartTime,
                _session.CurrentChecklist?.Id);


            // Events fire after the database is written. A status change raises only the completed
            // or reopened event, not EditedChecklistDownloaded, and a deletion is reported
            // separately.
            if (editedStatusFromDownload)
            {
                if (_session.CurrentChecklist.Completed)
                {
                    this.EditedChecklistCompletedFromDownload?.Invoke();
                }
                else
                {
                    this.EditedChecklistReopenedFromDownload?.Invoke();
                }
            }
            else if (editedFromDownload)
            {
                this.EditedChecklistDownloaded?.Invoke();
            }
            if (deletedFromDownload)
            {
                this.EditedChecklistDeletedFromDownload?.Invoke();
            }
        }
    }

    /// <summary>
    /// Refreshes only the checklists of one herd. Fetch and processing errors are logged and
    /// swallowed, so the caller gets no signal beyond the missing update. The herd's checklist time
    /// is stored only after processing succeeds.
    /// </summary>
    public async Task DownloadJustChecklistsAsync(string animalGroupBPNumber)
    {
        LogHelper.Verbose(_classname, "Downloading checklists");
        DateTime downloadStartTime = DateTime.Now;
        ChecklistDetailsDTO checklistsDTO;
        try
        {
            checklistsDTO = await _mindaAPIService.GetChecklistsDetailsAsync(animalGroupBPNumber);
        }
        catch (Exception e)
        {
            LogHelper.Error(_classname, "Failed getting just checklists", e);
            return;
        }

        //if it worked to download then we are authoristed
        try
        {
            // The stored time is taken after the fetch, while downloadStartTime, taken before it,
            // is what the merge compares uploads against.
            DateTime checklistsLastDownloaded = DateTime.Now;
            ProcessDownloadedChecklists(animalGroupBPNumber, checklistsDTO, downloadStartTime);
            _dataContext.Herds.UpdateHerdChecklistLastDownloaded(animalGroupBPNumber, checklistsLastDownloaded);
            if (_session.CurrentHerd?.AnimalGroupBPNumber == animalGroupBPNumber)
            {
                _session.CurrentHerd.ChecklistsLastDownloaded = checklistsLastDownloaded;
            }
        }
        catch (Exception e)
        {
            LogHelper.Error(_classname, "Failed processing downloaded just checklists", e);
            return;
        }
    }

    // Fully compare a download with the session checklist to see if it's changed
    // this is so we're not updating against an oblivious checklist without reason.
    private bool DownloadHasChanges(ChecklistWithChecklistMembership downloadedChecklist, DateTime downloadStartTime)
    {
        // Compares against the session's OriginalChecklist rather than CurrentChecklist, so edits
        // made to CurrentChecklist do not by themselves count as changes.
        ChecklistWithChecklistMembership sessionChecklist = _session.OriginalChecklist;
        // Any header date that is newer on the server counts as a change. Null session dates fall
        // back to DateTime.MinValue, so any server date beats a missing one; a null server date
        // compares as false.
        if (downloadedChecklist.CreatedDate > sessionChecklist.CreatedDate ||
            downloadedChecklist.LastModifiedDate > sessionChecklist.LastModifiedDate ||
            downloadedChecklist.LastNameDescriptionChangedDate > sessionChecklist.LastNameDescriptionChangedDate ||
            downloadedChecklist.LastCompletedChangedDate > (sessionChecklist.LastCompletedChangedDate ?? DateTime.MinValue) ||
            downloadedChecklist.LastDeletedChangedDate > (sessionChecklist.LastDeletedChangedDate ?? DateTime.MinValue))
        {
            return true;
        }

        // Memberships soft-deleted locally are loaded so that a server membership is not counted
        // as new only because the session list no longer shows it.
        var softDeletedAnimals =
            _dataContext.Checklists.GetAnimalMembership(_session.OriginalChecklist.Id, _session.CurrentHerd.AnimalGroupBPNumber, false)
                .Where(x => x.Deleted).ToList();
        // A server membership whose Id is in neither the session list nor the soft-deleted set was
        // added on the server.
        if (downloadedChecklist.Animals.Any(x =>
                !sessionChecklist.Animals.Any(s => s.Id == x.Id)
                && !softDeletedAnimals.Any(s => s.Id == x.Id)))
        {
            return true;
        }

        for (int sessionAnimalIndex = 0; sessionAnimalIndex < sessionChecklist.Animals.Count; sessionAnimalIndex++)
        {
            ChecklistMembership sessionAnimal = sessionChecklist.Animals[sessionAnimalIndex];
            ChecklistMembership downloadAnimal = downloadedChecklist.Animals.FirstOrDefault(x => x.Id == sessionAnimal.Id);
            if (downloadAnimal == null)
            {
                // A session membership absent from the download counts as a server-side removal
                // only if it came from the server or was uploaded more than a minute before the
                // download started. A membership added locally since then is expected to be
                // missing; a null UploadedDate makes the comparison false.
                if (sessionAnimal.Downloaded || sessionAnimal.UploadedDate < downloadStartTime.AddMinutes(-1))
                {
                    return true;
                }

                continue;
            }

            // The same newer-date rule as the header, applied to each membership matched by Id.
            if (downloadAnimal.CreatedDate > sessionAnimal.CreatedDate
                || downloadAnimal.LastModifiedDate > sessionAnimal.LastModifiedDate
                || downloadAnimal.LastCheckedChangedDate > (sessionAnimal.LastCheckedChangedDate ?? DateTime.MinValue)
                || downloadAnimal.LastDeletedChangedDate > (sessionAnimal.LastDeletedChangedDate ?? DateTime.MinValue))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Merges the server checklist into the session's CurrentChecklist and saves it. It then
    /// repeats the merge on OriginalChecklist without database writes, so both session copies hold
    /// the same merged state.
    /// </summary>
    private void MergeSessionChecklists(ChecklistWithChecklistMembership downloadedChecklist, DateTime downloadStartTime)
    {
        ChecklistWithChecklistMembership updatedChecklistWithMembership = MergeChecklist(downloadedChecklist, _session.CurrentChecklist, downloadStartTime, true);
        // The saved checklist takes its creation date and creator from the server and keeps the
        // session's UploadedDate.
        Checklist sessionChecklist = new Checklist(updatedChecklistWithMembership)
        {
            CreatedDate = downloadedChecklist.CreatedDate,
            CreatedByUserId = downloadedChecklist.CreatedByUserId,
            UploadedDate = _session.CurrentChecklist.UploadedDate
        };

        // Memberships are stamped with the session checklist's herd number and id and marked
        // Downloaded before saving.
        List<ChecklistMembership> downloadedMemberships = updatedChecklistWithMembership.Animals.Select(m => new ChecklistMembership
        {
            Id = m.Id,
            AnimalKey = m.AnimalKey,
            AnimalGroupBPNumber = _session.CurrentChecklist.AnimalGroupBPNumber,
            Checked = m.Checked,
            ChecklistId = _session.CurrentChecklist.Id,
            CreatedByUserId = m.CreatedByUserId,
            CreatedDate = m.CreatedDate,
            Deleted = m.Deleted,
            LastDeletedChangedByUserId = m.LastDeletedChangedByUserId,
            LastDeletedChangedDate = m.LastDeletedChangedDate,
            LastCheckedChangedByUserId = m.LastCheckedChangedByUserId,
            LastCheckedChangedDate = m.LastCheckedChangedDate,
            LastModifiedByUserId = m.LastModifiedByUserId,
            LastModifiedDate = m.LastModifiedDate,
            UploadedDate = m.UploadedDate,
            Downloaded = true
        }).ToList();
        _dataContext.Checklists.Update(sessionChecklist, downloadedMemberships);

        MergeChecklist(downloadedChecklist, _session.OriginalChecklist, downloadStartTime, false);
    }

    /// <summary>
    /// Changes sessionChecklist in place and returns the same object; updateDatabase controls only
    /// whether removed memberships are also deleted from the database.
    /// </summary>
    private ChecklistWithChecklistMembership MergeChecklist(ChecklistWithChecklistMembership downloadedChecklist,
        ChecklistWithChecklistMembership sessionChecklist, DateTime downloadStartTime, bool updateDatabase)
    {
        ChecklistMergeService.MergeChecklistData(sessionChecklist, downloadedChecklist);
        MergeChecklistAnimals(downloadedChecklist.Animals, sessionChecklist.Animals, downloadStartTime, updateDatabase);
        return sessionChecklist;
    }

    /// <summary>
    /// Three passes align sessionMemberships, a list the caller holds by reference, with the
    /// server: remove rows the server dropped, merge the rows both sides have, then add rows only
    /// the server has.
    /// </summary>
    private void MergeChecklistAnimals(List<ChecklistMembership> downloadedMemberships, List<ChecklistMembership> sessionMemberships,
        DateTime downloadStartTime, bool updateDatabase)
    {
        // first remove soft/hard deleted downloaded animals that match, we don't want them in the session checklist at all
        var downloadedAnimalsToRemove = sessionMemberships.Where(s => downloadedMemberships.Any(d => d.Id == s.Id)==false).Where(x => x.Downloaded || x.UploadedDate <= downloadStartTime.AddMinutes(-1) || downloadedMemberships.Any(d => d.AnimalKey == x.AnimalKey)).ToList();
        // Removal candidates have an Id the server no longer lists and also came from the server,
        // were uploaded at least a minute before the download, or share an AnimalKey with a server
        // row under another Id. All their animals are deleted from the database by key. Only those
        // whose AnimalKey is absent from the download leave the list; the rest get their new Id in
        // the second pass.
        if (downloadedAnimalsToRemove.Count > 0)
        {
            if (updateDatabase)
            {
                _dataContext.Checklists.DeleteAnimals(_session.CurrentChecklist.AnimalGroupBPNumber,
                    downloadedAnimalsToRemove.Select(x => x.AnimalKey).ToList(),
                    _session.CurrentChecklist.Id);
            }

            foreach (var ds in downloadedAnimalsToRemove.Where(x => !downloadedMemberships.Any(d => d.AnimalKey == x.AnimalKey)).ToList())
            {
                sessionMemberships.Remove(ds);
            }
        }

        // second iterate and update all session memberships
        foreach (var membership in sessionMemberships)
        {
            ChecklistMembership downloadedMembership =
                downloadedMemberships.FirstOrDefault(x => x.Id == membership.Id);
            if (downloadedMembership == null)
            {
                // id of Id is different, or it doesn't exist anymore, try and find in case it got deleted after checklist was uploaded - (the id would change).
                // Can happen when editing a checklist, user removes an animal, user uploads, continues with the *original id*, returns to list, syncs before confirming uploaded.
                downloadedMembership = downloadedMemberships.FirstOrDefault(x => x.AnimalKey == membership.AnimalKey);
                if (downloadedMembership == null)
                {
                    continue;
                }

                // A match found by AnimalKey adopts the server's Id and clears the local delete
                // flag, taking the server's delete metadata before the general merge.
                membership.Id = downloadedMembership.Id;
                membership.Deleted = false;
                membership.LastDeletedChangedByUserId = downloadedMembership.LastDeletedChangedByUserId;
                membership.LastDeletedChangedDate = downloadedMembership.LastDeletedChangedDate;
            }
            
            // Field-level merging of each matched pair is done by ChecklistMergeService.
            ChecklistMergeService.MergeChecklistMembership(membership, downloadedMembership);
        }
        
        // third add any not ID'd downloaded animals, they are new.
        var animalKeysInSessionMemberships = sessionMemberships.Select(c => c.AnimalKey);
        // Server memberships for animals not yet in the session list are copied through the
        // ChecklistMembership copy constructor. ToList evaluates the key query before InsertRange
        // changes the list.
        var downloadedAnimals = downloadedMemberships
            .Where(x => !animalKeysInSessionMemberships.Contains(x.AnimalKey))
            .Select(x => new ChecklistMembership(x)).ToList();
        if (downloadedAnimals.Count > 0)
        {
            // Insert at start of list. Caller is inspecting sessionMemberships by reference and manipulates it as it
            // outputs Checklist.Update, so we must manipulate sessionMemberships or we end up getting whatever we modified ourselves.
            sessionMemberships.InsertRange(0, downloadedAnimals);
        }
    }

    /// <summary>
    /// Syncs temporary-tag calving events: changed tag text is updated, unknown ids are created,
    /// and local tags uploaded well before the download but missing from it are deleted. A null
    /// DTO, as left by a failed download, does nothing.
    /// </summary>
    private void ProcessDownloadedTemporaryTags(string animalGroupBPNumber, TemporaryTagsDTO temporaryTagsDTO,
        DateTime downloadStartTime)
    {
        LogHelper.Verbose(_classname, "Processing Temp Tags");

        if (temporaryTagsDTO != null)
        {
            // The local set is loaded once before the loop, so tags created in this loop are not
            // in it and cannot be deleted below.
            var currentTemporaryTags = _dataContext.AnimalEvents.GetTempTagCalvingEvents(animalGroupBPNumber).ToDictionary(x => x.Id);

            foreach (TemporaryTagDTO dto in temporaryTagsDTO)
            {
                // current temp tags = store list
                if (currentTemporaryTags.ContainsKey(dto.Id))
                {
                    CalvingEvent temporaryTag = currentTemporaryTags[dto.Id];
                    // Only the alphanumeric tag text is compared; other fields of an existing tag
                    // are not refreshed from the server.
                    if (temporaryTag.Data.TemporaryTagIdAlphanumeric == dto.TemporaryTagIdAlphanumeric)
                    {
                        //no changes to the tag
                        continue;
                    }

                    //temp has changed
                    temporaryTag.Data.TemporaryTagIdAlphanumeric = dto.TemporaryTagIdAlphanumeric;
                    temporaryTag.UpdateData();
                    _dataContext.AnimalEvents.UpdateTemporaryTag(temporaryTag);
                }

                //new temp tag
                if (_dataContext.AnimalEvents.GetEventById<CalvingEvent>(dto.Id) == null)
                {
                    //create new temp tag
                    Animal animal = _dataContext.Animals.Get(dto.AnimalKey);
                    // Reached only for ids not stored locally, because an id found in the
                    // dictionary above is also found by GetEventById. The linked cow is built from
                    // the local Animal when there is one, otherwise from the key alone.
                    AssociatedCow associatedCow;

                    if (animal != null)
                    {
                        associatedCow = new AssociatedCow(animal);
                    }
                    else
                    {
                        associatedCow = new AssociatedCow { AnimalKey = dto.AnimalKey };
                    }

                    CalvingEvent temporaryTag = new CalvingEvent
                    {
                        Id = dto.Id,
                        AnimalGroupBPNumber = dto.AnimalGroupBpNumber,
                        EventDate = dto.EventDate,
                        CreatedDate = dto.CreatedDate,
                        AssociatedAnimals = new List<AssociatedCow> { associatedCow },
                        Notes = dto.Notes
                    };
                    temporaryTag.Data.CalfSexId = dto.CalfSexId;
                    temporaryTag.Data.CalfFateId = dto.CalfFateId;
                    temporaryTag.Data.BirthIdPrefix = dto.BirthIdPrefix;
                    temporaryTag.Data.BirthIdYear = dto.BirthIdYear;
                    temporaryTag.Data.BirthIdSequence = dto.BirthIdSequence;
                    temporaryTag.Data.TemporaryTagIdAlphanumeric = dto.TemporaryTagIdAlphanumeric;
                    temporaryTag.Data.TemporaryTagColourId = dto.TemporaryTagColourId;
                    temporaryTag.Data.AssistanceLevelId = dto.AssistanceLevelId;
                    temporaryTag.Data.Comments = dto.Comments;
                    // Setting downloadStartTime as the upload date and setting Downloaded marks
                    // the tag as known to the server, so a later sync can delete it once the
                    // server no longer lists it.
                    temporaryTag.Data.TemporaryTagUploadedDate = downloadStartTime;
                    temporaryTag.Data.TemporaryTagDownloaded = true;

                    _dataContext.AnimalEvents.SaveTemporaryTag(temporaryTag);
                }
            }

            var downloadedTemporaryTagIds = temporaryTagsDTO.Select(x => x.Id);
            // A local tag is deleted only when its upload date is more than a minute before this
            // download started and its id is not in the download. If the download started at
            // 10:00:00, a missing tag uploaded at 09:59:30 survives and one uploaded at 09:58:00
            // is removed. Tags with no upload date are kept.
            var toDelete = currentTemporaryTags.Values.Where(x => x.Data.TemporaryTagUploadedDate != null && x.Data.TemporaryTagUploadedDate < downloadStartTime.AddMinutes(-1)).Select(x => x.Id).Except(downloadedTemporaryTagIds).ToList();
            
            _dataContext.AnimalEvents.DeleteTemporaryTags(toDelete);
        }
    }

    /// <summary>
    /// Replaces the herd's uploaded groups with the server set, folding in unsaved edits to the
    /// open pick-your-own group. A null or empty AnimalSets list does nothing, so local groups are
    /// kept.
    /// </summary>
    private void ProcessDownloadedGroups(string animalGroupBPNumber, GroupsDetailsDTO groupsDTO)
    {
        LogHelper.Verbose(_classname, "Processing Groups");
        if (groupsDTO?.AnimalSets != null && groupsDTO.AnimalSets.Any())
        {
            // x.Id.Value throws if a server group has no Id, which stops processing before
            // anything is replaced.
            List<GroupWithAnimalKeys> downloadedGroups = groupsDTO.AnimalSets.Select(x => new GroupWithAnimalKeys
                {
                    Id = x.Id.Value,
                    RuleId = x.RuleId,
                    Name = x.Name,
                    AnimalGroupBPNumber = animalGroupBPNumber,
                    Status = GroupStatus.Uploaded,
                    Type = (SetType)x.Type,
                    AnimalKeys = x.AnimalKeys,
                    CreatedById = x.CreatedById,
                    ModifiedById = x.ModifiedById
                })
                .ToList();

            bool sessionChanged = false;
            // Only a group open in the session with a recorded original animal list, and found in
            // the download as PickYourOwn, is merged.
            if (_session.CurrentGroupId != null && _session.CurrentGroupOriginalAnimals != null)
            {
                GroupWithAnimalKeys downloadedGroup = downloadedGroups.FirstOrDefault(x => x.Id == _session.CurrentGroupId.Value);
                if (downloadedGroup != null)
                {
                    if (downloadedGroup.Type == SetType.PickYourOwn)
                    {
                        // The local edit is rebuilt as a diff: stored animals minus the original
                        // are additions, and the original minus stored are removals. With original
                        // {1,2,3}, stored {2,3,4} and server {1,2,3,5}, additions are {4},
                        // removals {1}, and the merged group is {2,3,5,4}.
                        List<int> newAnimalKeys = _dataContext.Groups.GetAnimals(_session.CurrentGroupId.Value, animalGroupBPNumber);
                        IEnumerable<int> addedAnimalKeys = newAnimalKeys.Except(_session.CurrentGroupOriginalAnimals);
                        IEnumerable<int> removedAnimalKeys = _session.CurrentGroupOriginalAnimals.Except(newAnimalKeys);

                        // The server list becomes the baseline for the next diff, and the merged
                        // group is saved as Editing so it still counts as unsaved work.
                        _session.CurrentGroupOriginalAnimals = downloadedGroup.AnimalKeys;
                        downloadedGroup.AnimalKeys = downloadedGroup.AnimalKeys.Concat(addedAnimalKeys).Except(removedAnimalKeys).Distinct().ToList();
                        downloadedGroup.Status = GroupStatus.Editing;
                        sessionChanged = true;
                    }
                }
            }

            // EditedGroupDownloaded fires only after the replacement is written.
            _dataContext.Groups.ReplaceAllUploaded(downloadedGroups, animalGroupBPNumber);

            if (sessionChanged)
            {
                this.EditedGroupDownloaded?.Invoke();
            }

            // Adds the default interest when RefactoredGroups has not been recorded for the herd.
            // In the full herd download, LastSyncStatus is updated only after this method runs.
            if (!_dataContext.LastSyncStatus.HasSyncedFeature(animalGroupBPNumber, SyncFeature.RefactoredGroups))
            {
                _dataContext.Groups.AddDefaultInterest(animalGroupBPNumber, SetType.Permanent, "Numbered Animals");
            }
        }
    }

    /// <summary>
    /// Refreshes only the groups of one herd. Fetch and processing errors are logged and swallowed,
    /// and the herd's group time is stored only after processing succeeds.
    /// </summary>
    public async Task DownloadJustGroupsAsync(string animalGroupBPNumber)
    {
        LogHelper.Verbose(_classname, "Downloading groups");
        GroupsDetailsDTO groupsDTO;
        try
        {
            groupsDTO = await _mindaAPIService.GetGroupsDetailsAsync(animalGroupBPNumber);
        }
        catch (Exception e)
        {
            LogHelper.Error(_classname, "Failed getting just groups", e);
            return;
        }

        try
        {
            DateTime groupsLastDownloaded = DateTime.Now;
            ProcessDownloadedGroups(animalGroupBPNumber, groupsDTO);
            _dataContext.Herds.UpdateHerdGroupLastDownloadTime(animalGroupBPNumber, groupsLastDownloaded);
            if (_session.CurrentHerd?.AnimalGroupBPNumber == animalGroupBPNumber)
            {
                _session.CurrentHerd.GroupsLastDownloaded = groupsLastDownloaded;
            }
        }
        catch (Exception e)
        {
            LogHelper.Error(_classname, "Failed processing downloaded just groups", e);
            return;
        }
    }

    /// <summary>
    /// Runs func up to four times and returns its result marked Successful. After the fourth
    /// failure it rethrows the last exception when throwOnCompleteFailure is set; otherwise it
    /// returns Successful false with a null Result. Progress gets StartPart once, FailPart with the
    /// running count and EndPart with the number of failures before success.
    /// </summary>
    private async Task<SyncResult<T>> RetryGet<T>(HerdDownloadPartType type, Func<Task<T>> func, string message, bool throwOnCompleteFailure = true) where T : class
    {
        UpdateStatus(x => x.StartPart(type));
        int failures = 0;
        while (failures <= MAX_SUBSEQUENT_FAILURES)
        {
            try
            {
                T result = await func();
                UpdateStatus(x => x.EndPart(type, failures));
                return new SyncResult<T>
                {
                    Successful = true,
                    Result = result
                };
            }
            catch (Exception e)
            {
                failures++;
                LogHelper.Error(_classname, message, e);
                UpdateStatus(x => x.FailPart(type, failures));
                if (failures > MAX_SUBSEQUENT_FAILURES && throwOnCompleteFailure)
                {
                    throw;
                }
            }
        }

        return new SyncResult<T>
        {
            Successful = false,
            Result = default
        };
    }

    /// <summary>
    /// The same retry loop for delegates without a result. With throwOnCompleteFailure false, a
    /// fourth failure returns normally and the caller gets no sign of it.
    /// </summary>
    private async Task RetryGet(HerdDownloadPartType type, Func<Task> func, string message, bool throwOnCompleteFailure = true)
    {
        UpdateStatus(x => x.StartPart(type));
        int failures = 0;
        while (failures <= MAX_SUBSEQUENT_FAILURES)
        {
            try
            {
                await func();
                UpdateStatus(x => x.EndPart(type, failures));
                break;
            }
            catch (Exception e)
            {
                failures++;
                LogHelper.Error(_classname, message, e);
                UpdateStatus(x => x.FailPart(type, failures));
                if (failures > MAX_SUBSEQUENT_FAILURES && throwOnCompleteFailure)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Creates the progress object on demand, so methods called directly rather than through
    /// JustDoItAsync can still report progress. Every update raises
    /// CurrentDownloadStatusDetailUpdated on the calling thread, which is a background thread when
    /// started by DoBackgroundSync.
    /// </summary>
    private void UpdateStatus(Action<HerdDownloadProgress> updater)
    {
        if (CurrentDownloadStatusDetail == null)
        {
            CurrentDownloadStatusDetail = new HerdDownloadProgress();
        }

        updater?.Invoke(CurrentDownloadStatusDetail);
        CurrentDownloadStatusDetailUpdated?.Invoke(this, EventArgs.Empty);
    }



    /// <summary>
    /// getter runs twice per animal, once for the null test and once to enumerate the items.
    /// </summary>
    private static List<R> GetAll<T, R>(IEnumerable<AnimalDTO> dtos,
        Func<AnimalDTO, IEnumerable<T>> getter, Func<AnimalDTO, T, R> maker)
    {
        return dtos
            .Where(animal => getter(animal) != null)
            .SelectMany(animal => getter(animal).Select(thing => maker(animal, thing))).ToList();
    }

    /// <summary>
    /// Fetches a farm's paddocks and replaces the stored paddocks and uploaded pasture covers.
    /// Fetch exceptions reach the caller; JustDoItAsync turns an HTTP 403 into deselecting the
    /// farm.
    /// </summary>
    public virtual async Task DownloadPaddocksAsync(int farmId)
    {
        LogHelper.Verbose(_classname, "Downloading paddocks {0}", farmId);
        UpdateStatus(x => x.StartPart(HerdDownloadPartType.Paddocks));
        List<PaddockDTO> paddocks = await _mindaAPIService.GetPaddocksAsync(farmId);
        UpdateStatus(x => x.EndPart(HerdDownloadPartType.Paddocks, 0));
        UpdateStatus(x => x.StartPart(HerdDownloadPartType.SavingPaddocks));

        // Deletion starts only after the fetch succeeded, but the deletes and inserts below are
        // separate calls with no transaction around them.
        _dataContext.Paddocks.DeleteAllPaddocksForFarm(farmId);

        var sqlPaddocks = paddocks.Select(p => new Paddock
        {
            ID = p.ID,
            FarmId = p.FarmID,
            Name = p.Name,
            WalkOrder = p.WalkOrder,
            Area = p.Area,
            InRotation = p.InRotation
        });
        _dataContext.Paddocks.UpdatePaddocks(sqlPaddocks);

        _dataContext.PastureCovers.DeleteUploadedPastureCovers(DateTime.Now, farmId);

        foreach (PaddockDTO paddock in paddocks.Where(x => x.PastureCovers != null && x.PastureCovers.Any()))
        {
            // Covers are grouped by date and the first entry of each date is kept, so two covers
            // for the same day with values 2100 then 2200 store only 2100.
            List<PastureCover> cvs = paddock.PastureCovers
                .GroupBy(x => x.Date).Select(pc => new PastureCover
                {
                    FarmId = farmId,
                    PaddockId = paddock.ID,
                    Date = pc.First().Date,
                    Cover = pc.First().Cover,
                    Status = PastureCoverStatus.Uploaded
                })
                .ToList();

            _dataContext.PastureCovers.UpdatePastureCovers(cvs);
        }

        // The farm's LastDownloaded is set only after all paddock and cover data is written.
        var dbFarm = _dataContext.Farms.Get(farmId);
        dbFarm.LastDownloaded = DateTime.Now;
        _dataContext.Farms.Update(dbFarm);

        UpdateStatus(x => x.EndPart(HerdDownloadPartType.SavingPaddocks, 0));
    }

    /// <summary>
    /// Refreshes farm and herd access from the permissions endpoint in two separate transactions.
    /// rethrow: true lets a failure inside either one reach JustDoItAsync as a herds-and-farms
    /// failure.
    /// </summary>
    public virtual async Task DownloadFarmsAndHerdsAsync()
    {
        UpdateStatus(x => x.StartPart(HerdDownloadPartType.HerdsAndFarms));

        //get the dtos
        UserPermissionsResponse herdsAndFarms = await _mindaAPIService.GetPermissionsAsync();
        UpdateStatus(x => x.EndPart(HerdDownloadPartType.HerdsAndFarms, 0));
        UpdateStatus(x => x.StartPart(HerdDownloadPartType.SavingFarms));

        _dataContext.RunInTransaction(() =>
        {
            //clear previous hasAccess flags to facilitate deleting everything else
            LogHelper.Verbose(_classname, "Clearing previous farms access");
            // All farm access flags are cleared and set back to true only for farms in the
            // response. A farm the user lost access to is left with HasAccess false rather than
            // removed.
            _dataContext.Farms.ClearFarmsAccess();

            //get the sqls
            IEnumerable<Farm> sqlFarms = _dataContext.Farms.GetAll();

            LogHelper.Verbose(_classname, "Processing downloaded farms");

            using (new LoggingStopwatch())
            {
                LogHelper.Verbose(_classname, "Persisting farms to database");
                //for each dto
                foreach (FarmDTO farmDTO in herdsAndFarms.Farms)
                {
                    //find the sql
                    Farm farm = sqlFarms.FirstOrDefault(x => x.ID == farmDTO.Id);

                    // New farms get defaults for fields the server does not send; in both branches
                    // the permissions come from the Accesses list.
                    if (farm == null)
                    {
                        //add a new sql if no sql exists
                        _dataContext.Farms.UpdateFarm(
                            new Farm
                            {
                                //copy
                                ID = farmDTO.Id,
                                Name = farmDTO.Name,
                                OwnerName = string.IsNullOrEmpty(farmDTO.OwnerName) ? null : farmDTO.OwnerName.Trim(),
                                PreGrazingTarget = farmDTO.PreGrazingTarget,
                                PostGrazingTarget = farmDTO.PostGrazingTarget,

                                //set the new item defaults
                                HasAccess = true,
                                LastContinuedFarmWalkDate = DateTime.MinValue.Date,
                                LastDownloaded = DateTime.MinValue,
                                RecordPermission = farmDTO.Accesses.Contains(Permissions.Record),
                                ViewPermission = farmDTO.Accesses.Contains(Permissions.View)
                            });
                        continue;
                    }

                    farm.Name = farmDTO.Name;
                    farm.OwnerName = farmDTO.OwnerName;
                    farm.PreGrazingTarget = farmDTO.PreGrazingTarget;
                    farm.PostGrazingTarget = farmDTO.PostGrazingTarget;
                    farm.HasAccess = true;
                    farm.RecordPermission = farmDTO.Accesses.Contains(Permissions.Record);
                    farm.ViewPermission = farmDTO.Accesses.Contains(Permissions.View);
                    _dataContext.Farms.UpdateFarm(farm);
                }
            }
        }, rethrow: true);

        UpdateStatus(x => x.EndPart(HerdDownloadPartType.SavingFarms, 0));

        UpdateStatus(x => x.StartPart(HerdDownloadPartType.SavingHerds));

        _dataContext.RunInTransaction(() =>
        {
            //clear herd access
            LogHelper.Verbose(_classname, "Clearing previous herds access");
            // The session herd also loses access first and regains it only if the response still
            // lists it, so code reading the session sees revoked access without reloading.
            _dataContext.Herds.ClearHerdsAccess();

            //if we have the CurrentHerd object updated (not sure when this would happen)
            if (_session.CurrentHerd != null)
            {
                //set the has access to false
                _session.CurrentHerd.HasAccess = false;
            }

            //get the sqls
            IEnumerable<Herd> sqlHerds = _dataContext.Herds.GetAll();

            LogHelper.Verbose(_classname, "Processing downloaded herds");

            using (new LoggingStopwatch())
            {
                LogHelper.Verbose(_classname, "Persisting herds to database");
                //for each dto
                foreach (HerdDTO herdDTO in herdsAndFarms.Herds)
                {
                    //find the sql
                    Herd herd = sqlHerds.FirstOrDefault(x => x.AnimalGroupBPNumber == herdDTO.AnimalGroupBPNumber);

                    if (herd == null)
                    {
                        //add a new sql if no sql exists

                        _dataContext.Herds.Add(
                            new Herd
                            {
                                //copy
                                AnimalGroupBPNumber = herdDTO.AnimalGroupBPNumber,
                                Name = herdDTO.Name,
                                CustomerName = string.IsNullOrEmpty(herdDTO.CustomerName) ? null : herdDTO.CustomerName.Trim(),

                                //set the new item defaults
                                HasAccess = true,
                                LastDownloaded = DateTime.MinValue,
                                LastUsedSequenceNumber = 0,
                                RecordPermission = herdDTO.Accesses.Contains(Permissions.Record),
                                ViewPermission = herdDTO.Accesses.Contains(Permissions.View),
                                ViewEventsPermission = herdDTO.Accesses.Contains(Permissions.ViewEvents),
                                EditPermission = herdDTO.Accesses.Contains(Permissions.Edit)
                            });
                        continue;
                    }

                    herd.Name = herdDTO.Name;

                    herd.CustomerName = string.IsNullOrEmpty(herdDTO.CustomerName) ? null : herdDTO.CustomerName.Trim();
                    herd.HasAccess = true;
                    herd.RecordPermission = herdDTO.Accesses.Contains(Permissions.Record);
                    herd.ViewPermission = herdDTO.Accesses.Contains(Permissions.View);
                    herd.ViewEventsPermission = herdDTO.Accesses.Contains(Permissions.ViewEvents);
                    herd.EditPermission = herdDTO.Accesses.Contains(Permissions.Edit);

                    _dataContext.Herds.Update(herd);

                    // The updated herd fields are copied onto the session herd so its name and
                    // permissions match the table.
                    if (_session.CurrentHerd != null && _session.CurrentHerd.AnimalGroupBPNumber == herdDTO.AnimalGroupBPNumber)
                    {
                        _session.CurrentHerd.Name = herd.Name;
                        _session.CurrentHerd.CustomerName = herd.CustomerName;
                        _session.CurrentHerd.HasAccess = true;
                        _session.CurrentHerd.RecordPermission = herd.RecordPermission;
                        _session.CurrentHerd.ViewPermission = herd.ViewPermission;
                        _session.CurrentHerd.ViewEventsPermission = herd.ViewEventsPermission;
                        _session.CurrentHerd.EditPermission = herd.EditPermission;
                    }
                }
            }
        }, rethrow: true);
        UpdateStatus(x => x.EndPart(HerdDownloadPartType.SavingHerds, 0));
    }

    /// <summary>
    /// Conditions are stored before products are requested, so a products failure leaves new
    /// conditions alongside old products until RetryGet repeats both steps.
    /// </summary>
    public virtual async Task DownloadDiagnosisAndTreatmentsListsSyncAsync()
    {
        //get the dtos
        List<ConditionTypeDTO> conditions = await _mindaAPIService.GetConditionsAsync();

        //if it worked then we have the items to cache
        _dataContext.DiagnosisTypes.Add(conditions);

        //get the dtos
        List<ProductTypeDTO> products = await _mindaAPIService.GetProductsAsync();

        _dataContext.TreatmentTypes.Add(products);
    }

    public virtual async Task DownloadRemovalReasonsSyncAsync()
    {
        var removalReasons = await _mindaAPIService.GetRemovalReasonsAsync();
        _dataContext.RemovalReasons.Add(removalReasons);
    }

    /// <summary>
    /// All four lists are fetched before any is stored, so a failed fetch changes nothing. Each
    /// list replaces its stored values only when it is non-empty; an empty response keeps the
    /// previous values.
    /// </summary>
    public virtual async Task DownloadNaitConstantsSyncAsync()
    {
        var animalDisposalMethods = await _mindaAPIService.GetAnimalDisposalMethodsAsync();
        var eidReplacementReasons = await _mindaAPIService.GetEidReplacementReasonsAsync();
        var productionTypes = await _mindaAPIService.GetProductionTypesAsync();
        var diedTypes = await _mindaAPIService.GetDiedTypesAsync();

        if (animalDisposalMethods.Any())
        {
            _dataContext.MindaEnums.Delete(MindaEnumType.AnimalDisposalMethod);
            _dataContext.MindaEnums.Add(animalDisposalMethods.Select(x => new MindaEnum(x, MindaEnumType.AnimalDisposalMethod)));
        }

        if (eidReplacementReasons.Any())
        {
            _dataContext.MindaEnums.Delete(MindaEnumType.EidReplacementReason);
            _dataContext.MindaEnums.Add(eidReplacementReasons.Select(x => new MindaEnum(x, MindaEnumType.EidReplacementReason)));
        }

        if (productionTypes.Any())
        {
            _dataContext.MindaEnums.Delete(MindaEnumType.ProductionType);
            _dataContext.MindaEnums.Add(productionTypes.Select(x => new MindaEnum(x, MindaEnumType.ProductionType)));
        }

        if (diedTypes.Any())
        {
            _dataContext.MindaEnums.Delete(MindaEnumType.DiedType);
            _dataContext.MindaEnums.Add(diedTypes.Select(x => new MindaEnum(x, MindaEnumType.DiedType)));

        }
    }

    /// <summary>
    /// Returns the share of this season's tests at or above the threshold as "n of m". Only tests
    /// with an SCC above zero and a test date on or after the season's parturition date count.
    /// Tests of 90, 160 and 200 with threshold 150 give "2 of 3"; no qualifying tests, or missing
    /// data, give an empty string.
    /// </summary>
    private string SCCExceeded(AnimalDTO animal, int threshold)
    {
        if (animal is not {Production.SccResults: not null, Production.SeasonToDateResults.ParturitionDate: not null})
        {
            return string.Empty;
        }

        var sccTestsToDisplay = animal.Production.SccResults.Where(result => result.SomaticCellCount > 0 &&
                                                                             result.TestDate >= animal.Production
                                                                                 .SeasonToDateResults
                                                                                 .ParturitionDate);

        if (!sccTestsToDisplay.Any())
        {
            return string.Empty;
        }

        return $"{sccTestsToDisplay.Count(t => t.SomaticCellCount >= threshold)} of {sccTestsToDisplay.Count()}";
    }

    /// <summary>
    /// Age is in whole years from integer division of days by 365: 1200 days gives 3 and 1000 days
    /// gives 2. An age of three or more starts at 150, younger animals at 120.
    /// </summary>
    private int GetAnimalSccThreshold(AnimalDTO animal)
    {
        var age = (int)(DateTime.Today - animal.BirthDate).TotalDays / 365;
        var animalTestThreshold = age > 2 ? 150 : 120; // 150 for animals aged three years or more

        // a three year old that has calved only once keeps the 120 threshold while that calving is recent enough
        if (age == 3)
        {
            var calvingsCount = animal.Reproduction?.Calvings?.Any();
            var calvingDates = calvingsCount ?? false
                ? animal.Reproduction.Calvings.Select(c => c.CalvingDate).OrderBy(d => d).ToList()
                : new();

            // For example, an animal born 1200 days ago (age 3) with a single calving 700 days ago
            // gives 700 < 1034, so 120; with two calvings the list holds two dates and 150 stands.
            if (calvingDates.Count() == 1)
            {
                var differenceBetweenTodayAndCalvingDate = (DateTime.Today - calvingDates.First()).Days;
                var isYoungerThan2HalfYears =
                    differenceBetweenTodayAndCalvingDate < 1034;
                if (isYoungerThan2HalfYears)
                {
                    animalTestThreshold = 120;
                }
            }
        }

        return animalTestThreshold;
    }

    /// <summary>
    /// Values of any length other than 15 are returned unchanged. A 15-character value is recorded
    /// as a troubleshooting event, stripped of whitespace and split with one space after the third
    /// character, so ABCDEFGHIJKLMNO becomes ABC DEFGHIJKLMNO.
    /// </summary>
    private string FormatNaitOnlyEid(string eid)
    {
        // expected format: 02412930000049278
        if (eid.Length != 15)
        {
            return eid;
        }
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, "Download error", "eid downloaded in wrong format");
        IEnumerable<char> eid15 = eid.Where(c => !char.IsWhiteSpace(c));
        string firstPart = string.Join("", eid15.Take(3));
        string secondPart = string.Join("", eid15.Skip(3));
        return firstPart + " " + secondPart;
    }

    /// <summary>
    /// Starts a sync on a background thread and returns at once without awaiting it; completion and
    /// failure show only through the Refresh events.
    /// </summary>
    public void DoBackgroundSync()
    {
        ThreadHelper.RunOnBackgroundThread(async () =>
        {
            await JustDoItAsync();
        });
    }
}
