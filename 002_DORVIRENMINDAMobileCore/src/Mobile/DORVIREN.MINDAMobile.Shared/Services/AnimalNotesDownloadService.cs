/*
 * Downloads the note categories and animal notes for a herd and merges them into the local
 * database. It runs as a background worker, given the two-hour refresh span, through its
 * JustDoItAsync override, or on demand through DownloadAnimalNotesAsync and DoBackgroundSync. Each
 * request goes through RetryGetAsync. Only when both requests succeed are categories rewritten and
 * notes merged, inside a static lock. The note merge compares server copies with local rows, marks
 * changes unread and treats the note open for editing in the session on its own. It deletes local
 * rows the server no longer returns and stores the download time on the herd. Processing errors
 * are reported through events, not thrown.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Threading.Tasks;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class AnimalNotesDownloadService : BackgroundWorker
    {
        private const string _classname = "AnimalNotesDownloadService";

        /// <summary>
        /// 120 minutes; ShouldDownloadAnimalNotes compares the time since the herd's last notes
        /// download against this.
        /// </summary>
        public const int AnimalNotesRefreshTimeMinutes = 2 * 60;

        private IMindaMobileAPIService _mindaAPIService;
        private DataContext _dataContext;
        private ApplicationSettings _settings;
        private bool _isDownloading;
        /// <summary>
        /// Shared lock taken from the animal repository. It guards animal-key queries and note
        /// deletes and inserts against other users of the same lock.
        /// </summary>
        private readonly object _animalQueryLock;

        /// <summary>
        /// A call is tried up to four times: it gives up once the failure count exceeds 3.
        /// </summary>
        public const int MAX_SUBSEQUENT_FAILURES = 3;

        public System.Action RefreshStart { get; set; }
        public System.Action RefreshFinish { get; set; }

        /// <summary>
        /// Raised when processing downloaded notes throws, not when the download itself fails.
        /// </summary>
        public event System.Action AnimalNotesDataLoadFail;
        public event System.Action AnimalNoteCategoryDataLoadFail;

        /// <summary>
        /// Raised when the note open for editing is missing from the server result and is deleted
        /// locally.
        /// </summary>
        public System.Action EditingNoteDeleted { get; set; }
        /// <summary>
        /// Raised when the server copy of the note being edited is newer than the session's edit
        /// timestamp.
        /// </summary>
        public System.Action EditNoteModifed { get; set; }

        private readonly string TAG = $"{MobileAppConstants.TAG} AnimalNotesDownloadService";
        /// <summary>
        /// Resolved from IoC on each access, so it always reflects the current session object.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public AnimalNotesDownloadService(IMindaMobileAPIService mindaAPIService, DataContext dataContext, ApplicationSettings settings) : base("AnimalNotesDownloadService", TimeSpan.FromMinutes(AnimalNotesRefreshTimeMinutes), 60000)
        {
            _mindaAPIService = mindaAPIService;
            _dataContext = dataContext;
            _settings = settings;
            _animalQueryLock = _dataContext.Animals.AnimalQueryLock;
        }

        public override async Task JustDoItAsync()
        {
            await DownloadAnimalNotesAsync();
        }

        public async Task DownloadAnimalNotesAsync(string animalGroupBpNumber = null, bool force = false)
        {
            // Without an access token the call does nothing, and RefreshStart is not raised.
            if (_settings.AccessToken == null)
            {
                LogHelper.Info(_classname, "Not Signed In");
                return;
            }

            // Without force a current herd is required, because ShouldDownloadAnimalNotes reads
            // its last download time.
            if (_session.CurrentHerd == null && !force)
            {
                LogHelper.Info(_classname, "No current herd");
                return;
            }

            // RefreshFinish is raised only from ProcessNotesDownload, that is, after both
            // downloads succeed.
            RefreshStart?.Invoke();

            if (force || ShouldDownloadAnimalNotes())
            {
                // An explicit group number overrides the selected herd. If both are null, nothing
                // is downloaded.
                string selectedHerdBPNumber = animalGroupBpNumber ?? _settings.SelectedHerdBPNumber;
                if (selectedHerdBPNumber != null)
                {
                    LogHelper.Verbose(_classname, "Downloading animal note categories");
                    // With throwOnCompleteFailure false, exhausted retries yield Successful =
                    // false instead of an exception.
                    NoteSyncResult<List<AnimalNoteCategoryDTO>> animalnoteCategorySyncResult =
                   await RetryGetAsync<List<AnimalNoteCategoryDTO>>(HerdDownloadPartType.AnimalNotes, async () =>
                   {
                       return await _mindaAPIService.GetAnimalNoteCategoriesAsync();
                   }, "Failed getting animal note categories", throwOnCompleteFailure: false);

                    List<AnimalNoteCategoryDTO> animalNoteCategoryDTO = animalnoteCategorySyncResult.Data;

                    LogHelper.Verbose(_classname, "Downloading Animal Notes");

                    NoteSyncResult<AnimalNotesDTO> animalNotesSyncResult =
                   await RetryGetAsync<AnimalNotesDTO>(HerdDownloadPartType.AnimalNotes, async () =>
                   {
                       return await _mindaAPIService.GetAnimalNotesAsync(selectedHerdBPNumber);
                   }, "Failed getting animal notes", throwOnCompleteFailure: false);

                    AnimalNotesDTO notesDTO = animalNotesSyncResult.Data;
                    // Taken after both downloads finish. It becomes the herd's last download time
                    // and the cutoff for deleting uploaded notes.
                    DateTime downloadDate = DateTime.Now;
                    // A partial result is discarded: notes are not processed if categories failed,
                    // and categories are not processed if notes failed.
                    if (animalnoteCategorySyncResult.Successful && animalNotesSyncResult.Successful)
                    {
                        ProcessNotesDownload(selectedHerdBPNumber, animalNoteCategoryDTO, notesDTO, downloadDate);
                    }
                    else
                    {
                        FailedNotesSync(!animalnoteCategorySyncResult.Successful, !animalNotesSyncResult.Successful);
                    }

                }
            }
        }

        public void ProcessNotesDownload(string selectedHerdBPNumber, List<AnimalNoteCategoryDTO> animalNoteCategories, AnimalNotesDTO animalNotes, DateTime animalNotesLastDownloadedTime)
        {
            // _noteLock is static, so processing is serialised across every instance. Categories
            // are written before notes.
            lock (_noteLock)
            {

                ProcessDownloadedAnimalNoteCategories(selectedHerdBPNumber, animalNoteCategories);
                ProcessDownloadedAnimalNotes(selectedHerdBPNumber, animalNotes, animalNotesLastDownloadedTime);
            }
            RefreshFinish?.Invoke();
        }

        private bool ShouldDownloadAnimalNotes()
        {
            // Example: a last download 90 minutes ago gives false; one 120 minutes ago gives true.
            return (DateTime.Now - _session.CurrentHerd.AnimalNotesLastDownloadTime).TotalMinutes >= AnimalNotesRefreshTimeMinutes;
        }

        public void DoBackgroundSync(string animalGroupBpNumber = null, bool force = false)
        {
            // The caller does not wait for the sync or see its outcome.
            DORVIREN.MINDAMobile.Core.Utilities.ThreadHelper.RunOnBackgroundThread(async () =>
            {
                await DownloadAnimalNotesAsync(animalGroupBpNumber, force);
            });
        }

        public void ProcessDownloadedAnimalNotes(string animalGroupBPNumber, AnimalNotesDTO animalNotesDTO, DateTime animalNotesLastDownloadedTime)
        {
            LogHelper.Verbose(_classname, "Processing Animal Notes");
            try
            {
                IEnumerable<AnimalNote> existingNotesList = _dataContext.AnimalNotes.GetAllAnimalNotesForHerd(animalGroupBPNumber);
                // An empty local table means this is the first download, so newly added notes are
                // not marked unread.
                bool isEmptyNoteTable = existingNotesList.Count() == 0;

                if (animalNotesDTO != null)
                {
                    List<AnimalNote> notesFromMindaCloud = animalNotesDTO.Select(x => new AnimalNote()
                    {
                        Id = x.Id,
                        AnimalGroupBpNumber = x.AnimalGroupBPNumber,
                        AnimalKey = x.AnimalKey,
                        CreatedByUserId = x.CreatedByUserId,
                        CreatedDate = x.CreatedDate,
                        CategoryId = x.CategoryId,
                        Note = x.Note,
                        LastModifiedByUserId = x.LastModifiedByUserId,
                        LastModifiedDate = x.LastModifiedDate,
                        Status = AnimalNoteStatus.Downloaded
                    }).ToList();

                    // Notes for animal keys not in this herd locally are skipped. They never enter
                    // notesUploadedAndReturned, so local Downloaded copies of them become deletion
                    // candidates.
                    List<int> currentHerdAnimalKeys = new List<int>();
                    lock (_animalQueryLock)
                    {
                        currentHerdAnimalKeys = _dataContext.Animals.GetAnimalKeysForAnimalsInHerd(animalGroupBPNumber);
                    }

                    List<AnimalNote> notesToAddOrUpdateInLocalDB = new List<AnimalNote>();
                    // Used only to decide whether the note being edited still exists on the
                    // server.
                    HashSet<Guid> notesInMindaCloud = new HashSet<Guid>();
                    // Ids of local notes the server returned. A local note not in this set may be
                    // deleted below.
                    HashSet<Guid> notesUploadedAndReturned = new HashSet<Guid>();

                    Guid? editingNoteId = null;
                    DateTime? editingNoteLastModified = null;

                    if (_session.EditNoteId != null)
                    {
                        editingNoteId = _session.EditNoteId;
                    }

                    if (_session.EditNoteLastModified != null)
                    {
                        editingNoteLastModified = _session.EditNoteLastModified;
                    }


                    foreach (AnimalNote note in notesFromMindaCloud)
                    {
                        if (currentHerdAnimalKeys.Contains(note.AnimalKey))
                        {
                            // The note being edited is never batched. It is saved directly only
                            // when the server copy is newer. Example: server modified at 10:05
                            // against an edit stamp of 10:00 saves it as unread.
                            if (editingNoteId != null && note.Id == editingNoteId)
                            {
                                notesInMindaCloud.Add(note.Id);
                                // With no edit timestamp, the note counts as present on the server
                                // but is not added to the returned set.
                                if (editingNoteLastModified == null)
                                {
                                    continue;
                                }

                                if (note.LastModifiedDate > editingNoteLastModified)
                                {
                                    note.IsUnread = true;
                                    EditNoteModifed?.Invoke();
                                    _dataContext.AnimalNotes.SaveAnimalNote(note);
                                }

                                notesUploadedAndReturned.Add((Guid)editingNoteId);


                                continue;
                            }

                            AnimalNote existingNote = existingNotesList.Where(x => x.Id == note.Id).FirstOrDefault();
                            // A note new to this device is unread unless the local table was
                            // empty.
                            if (existingNote == null)
                            {
                                // Mark a note as unread if there is already an existing set of notes.
                                note.IsUnread = !isEmptyNoteTable;
                                notesToAddOrUpdateInLocalDB.Add(note);
                                continue;
                            }

                            // A newer server copy replaces the local one. An equal or older copy
                            // leaves the local row as it is.
                            if (note.LastModifiedDate > existingNote.LastModifiedDate)
                            {
                                note.IsUnread = true;
                                notesToAddOrUpdateInLocalDB.Add(note);
                                notesInMindaCloud.Add(note.Id);
                            }

                            // Recorded whether or not it was updated, so the local row is
                            // protected from deletion.
                            notesUploadedAndReturned.Add(existingNote.Id);
                        }
                    }

                    // Delete editing note if not in MindaCloud
                    if (editingNoteId != null && !notesInMindaCloud.Contains((Guid)editingNoteId))
                    {
                        EditingNoteDeleted?.Invoke();
                        _dataContext.AnimalNotes.DeleteById((Guid)editingNoteId);
                    }

                    // Anything left over has been removed from MindaCloud
                    List<Guid> notesToDelete = existingNotesList
                        .Where(x => !notesUploadedAndReturned.Contains(x.Id) &&
                        ((x.Status == AnimalNoteStatus.Downloaded) ||
                        (x.Status == AnimalNoteStatus.Uploaded && x.UploadedDate <= animalNotesLastDownloadedTime))
                        )
                        .Select(x => x.Id)
                        .ToList();

                    // Deletion candidates are local notes the server did not return that have
                    // status Downloaded, or status Uploaded with UploadedDate at or before this
                    // download's timestamp. A note uploaded after that timestamp, or with any
                    // other status, is kept.
                    if (notesToDelete != null)
                    {
                        lock (_animalQueryLock)
                        {
                            _dataContext.AnimalNotes.DeleteNotesById(notesToDelete);
                        }
                    }

                    if (notesToAddOrUpdateInLocalDB.Any())
                    {
                        lock (_animalQueryLock)
                        {
                            // The batch insert holds both the animal query lock and the data
                            // context's database lock.
                            _dataContext.RunWithDatabaseLock(() => _dataContext.AnimalNotes.InsertOrReplaceNotes(notesToAddOrUpdateInLocalDB));
                        }
                    }

                    // The session herd's timestamp changes only when it is the herd just synced.
                    // The database row is always updated.
                    if (_session.CurrentHerd != null && _session.CurrentHerd.AnimalGroupBPNumber == animalGroupBPNumber)
                    {
                        _session.CurrentHerd.AnimalNotesLastDownloadTime = animalNotesLastDownloadedTime;
                    }
                    _dataContext.Herds.UpdateHerdAnimalNotesLastDownloadTime(animalGroupBPNumber, animalNotesLastDownloadedTime);
                }
            }
            catch (Exception ex)
            {
                // An exception before this point leaves the herd's last download time unchanged,
                // so the next worker run downloads again.
                LogHelper.Error(_classname, "Failed processing downloaded animal notes", ex);
                AnimalNotesDataLoadFail?.Invoke();
            }
        }


        public void ProcessDownloadedAnimalNoteCategories(string animalGroupBPNumber, List<AnimalNoteCategoryDTO> animalNoteCategoriesDTO)
        {
            LogHelper.Verbose(_classname, "Processing Animal Note Categories");
            try
            {
                if (animalNoteCategoriesDTO != null)
                {
                    var animalNoteCategories = animalNoteCategoriesDTO.Select(x => new AnimalNoteCategory()
                    {
                        Id = x.Id,
                        CategoryName = x.Name,
                    }).ToList();


                    // Categories are replaced as a whole under the database lock. A null list
                    // leaves the stored categories and NoteCatgoriesSynced unchanged.
                    _dataContext.RunWithDatabaseLock(() => _dataContext.Categories.RewriteCategories(animalNoteCategories));
                    _session.NoteCatgoriesSynced = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(_classname, "Failed processing downloaded animal note categories", ex);
                AnimalNoteCategoryDataLoadFail?.Invoke();
            }
        }

        /// <summary>
        /// Only logs. When categories failed, it returns without logging a notes failure.
        /// </summary>
        public void FailedNotesSync(bool animalNotesCategoryFailed, bool animalNotesFailed)
        {
            if (animalNotesCategoryFailed)
            {
                LogHelper.Error(_classname, "Failed to sync animal note categories");
                return;
            }

            if (animalNotesFailed)
            {
                LogHelper.Error(_classname, "Failed to sync animal notes");
            }
        }

        private static object _noteLock = new object();
        /// <summary>
        /// Holds success separately from Data, because a successful call may still return null.
        /// </summary>
        private class NoteSyncResult<T> where T : class
        {
            public bool Successful { get; set; }

            public T Data { get; set; }
        }

        /// <summary>
        /// Retries run straight after each other with no delay. Failures 1 to 3 loop again; the
        /// fourth either rethrows or returns an unsuccessful result.
        /// </summary>
        private async Task<NoteSyncResult<T>> RetryGetAsync<T>(HerdDownloadPartType type, Func<Task<T>> taskToExecute, string message, bool throwOnCompleteFailure = true) where T : class
        {
            int failures = 0;
            while (true)
            {
                try
                {
                    return new()
                    {
                        Successful = true,
                        Data = await taskToExecute()
                    };
                }
                catch (Exception ex)
                {
                    failures++;
                    LogHelper.Error(_classname, message, ex);
                    if ((failures > MAX_SUBSEQUENT_FAILURES) && throwOnCompleteFailure)
                    {
                        // A bare throw keeps the original exception and its stack trace.
                        throw;
                    }
                    else if (failures > MAX_SUBSEQUENT_FAILURES)
                    {
                        return new()
                        {
                            Successful = false,
                            Data = null
                        };
                    }
                }
            }
        }
    }
}
