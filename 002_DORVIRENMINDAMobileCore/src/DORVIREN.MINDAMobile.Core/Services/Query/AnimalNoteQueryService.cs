/*
 * Stores animal notes in SQLite and moves them through their sync states. A note written or
 * changed on the device is saved with InsertOrReplace, and a downloaded note with
 * InsertOrReplaceNotes. Notes with status ReadyForUpload are split into uploads (not deleted) and
 * deletions (deleted). SetAnimalNoteStatusUploaded then marks them Uploaded. Each method does its
 * database work inside a QueryServiceLocker scope on the lock object given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>Notes about animals, written on the device or downloaded, on their way to and from MINDA.</summary>
    public class AnimalNoteQueryService : QueryServiceBase<AnimalNote>
    {
        /// <summary>
        /// Passes a null connection and a new lock object that no other service holds.
        /// </summary>
        public AnimalNoteQueryService() : base(null, new object())
        {
        }

        /// <summary>
        /// Services built with the same lock object share it.
        /// </summary>
        public AnimalNoteQueryService(SQLiteConnection connection, object notesLock) : base(connection, notesLock)
        {
        }

        public virtual List<AnimalNote> GetAllAnimalNotesForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<AnimalNote>().Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber).ToList();
            }
        }

        /// <summary>The animal's notes not deleted, newest first.</summary>
        public virtual List<AnimalNote> GetAnimalNotesForDisplay(int animalKey, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The filter runs as a SQLite query, and the newest-first sort runs in memory on
                // the fetched list.
                return _connection.Table<AnimalNote>()
                    .Where(x => x.AnimalKey == animalKey && x.AnimalGroupBpNumber == animalGroupBPNumber && !x.Deleted)
                    .ToList()
                    .OrderByDescending(x => x.LastModifiedDate)
                    .ToList();
            }
        }

        public virtual bool CheckForUnreadNotes(int animalKey, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Returns true when at least one note for this animal and herd is unread and not
                // deleted.
                return _connection.Table<AnimalNote>()
                    .Where(x => x.AnimalKey == animalKey && x.AnimalGroupBpNumber == animalGroupBPNumber && x.IsUnread && !x.Deleted)
                    .Count() > 0;
            }
        }

        /// <summary>The note to edit: a copy, so the saved note stays as it is until the edit is saved.</summary>
        public virtual AnimalNote GetNoteByIdForEditing(Guid id, string animalGroupBPNumber, int animalKey)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The note must match on id, herd and animal key together, and null is returned
                // when none does.
                var note = _connection.Table<AnimalNote>()
                    .Where(x => x.Id == id && x.AnimalGroupBpNumber == animalGroupBPNumber && x.AnimalKey == animalKey)
                    .FirstOrDefault();
                return note == null ? null : new AnimalNote(note);
            }
        }

        /// <summary>Saves a note written or changed on the device, new or not.</summary>
        public virtual void SaveAnimalNote(AnimalNote note)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Replaces any stored note with the same primary key, so the caller must set the
                // note's status before saving.
                _connection.InsertOrReplace(note);
            }
        }

        public virtual void InsertOrReplaceNotes(IEnumerable<AnimalNote> notes)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The notes are enumerated once into a list before being written.
                _connection.InsertOrReplaceAll(notes.ToList());
            }
        }

        public virtual void DeleteById(Guid id)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Removes the row by primary key whatever its status, unlike MarkAsDeletedById,
                // which may keep it for upload.
                _connection.Delete<AnimalNote>(id);
            }
        }

        public virtual void DeleteNotesById(List<Guid> ids)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // ids.Contains becomes a SQL IN test, so an empty list deletes nothing.
                _connection.Table<AnimalNote>().Delete(x => ids.Contains(x.Id));
            }
        }

        /// <summary>
        /// The user deleted a note: one MINDA never had goes; one it has is kept, marked deleted, until the deletion is uploaded.
        /// </summary>
        public virtual void MarkAsDeletedById(Guid id, string animalGroupBPNumber, int animalKey, string userId, DateTime deletedDate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var note = _connection.Table<AnimalNote>()
                    .Where(x => x.Id == id && x.AnimalGroupBpNumber == animalGroupBPNumber && x.AnimalKey == animalKey)
                    .FirstOrDefault();
                if (note == null)
                {
                    return;
                }

                // A note with no UploadedDate that wasn't downloaded exists only on the device and
                // is removed outright. A downloaded note is kept and marked below, even if its
                // UploadedDate is null.
                if (note.UploadedDate == null && note.Status != AnimalNoteStatus.Downloaded)
                {
                    _connection.Delete<AnimalNote>(id);
                    return;
                }

                note.Deleted = true;
                note.LastModifiedByUserId = userId;
                note.LastModifiedDate = deletedDate;
                // With Deleted true and status ReadyForUpload, the note appears in
                // GetAllAnimalNotesReadyToDelete and not in GetAllAnimalNotesReadyForUpload.
                note.Status = AnimalNoteStatus.ReadyForUpload;
                _connection.Update(note);
            }
        }

        /// <summary>Notes written or changed on the device, to upload.</summary>
        public virtual List<AnimalNote> GetAllAnimalNotesReadyForUpload()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<AnimalNote>().Where(x => x.Status == AnimalNoteStatus.ReadyForUpload && !x.Deleted).ToList();
            }
        }

        /// <summary>Notes deleted on the device whose deletion is to be uploaded.</summary>
        public virtual List<AnimalNote> GetAllAnimalNotesReadyToDelete()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<AnimalNote>().Where(x => x.Status == AnimalNoteStatus.ReadyForUpload && x.Deleted).ToList();
            }
        }

        /// <summary>
        /// Records that MINDA has the notes (uploaded at <paramref name="uploadedDate"/>); a note changed again since keeps
        /// its newer status.
        /// </summary>
        public virtual void SetAnimalNoteStatusUploaded(List<AnimalNote> notes, DateTime uploadedDate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // All status changes are committed together in one transaction.
                _connection.RunInTransaction(() =>
                {
                    foreach (var note in notes)
                    {
                        // The stored row is re-read, because the caller's copy may be older than
                        // the row now saved.
                        var saved = _connection.Find<AnimalNote>(note.Id);
                        // A note edited after the upload time keeps its status. For example, with
                        // an upload at 10:00 and an edit at 10:05, the note stays ReadyForUpload
                        // and goes in the next upload.
                        if (saved == null || saved.LastModifiedDate > uploadedDate)
                        {
                            continue;
                        }

                        // Both the caller's object and the stored row are set, so the caller's
                        // list matches the database afterwards.
                        saved.Status = note.Status = AnimalNoteStatus.Uploaded;
                        saved.UploadedDate = note.UploadedDate = uploadedDate;
                        _connection.Update(saved);
                    }
                });
            }
        }
    }
}
