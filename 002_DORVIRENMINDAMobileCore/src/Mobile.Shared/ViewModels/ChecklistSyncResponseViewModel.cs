/*
 * Reacts when a sync reports that another user deleted, completed, re-opened or updated the open
 * checklist, supplying the dialog texts and the actions for the user's answer. The methods share
 * the ApplicationSession's CurrentChecklist and OriginalChecklist. Deletion and undeletion run on
 * the thread pool and return at once. Completion either drops the checklist from the session or
 * writes it back as uncompleted, and ClearChecklistFromSession nulls the session references.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using System;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ChecklistSyncResponseViewModel
    {
        private DataContext _dataContext;
        private ApplicationSession _session;
        private ApplicationSettings _settings;

        public ChecklistSyncResponseViewModel(DataContext dataContext, ApplicationSession session, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _session = session;
            _settings = settings;
        }

        #region Deleted

        /// <summary>
        /// The hard delete is queued and this returns before it runs; this method does not clear
        /// the checklist from the session.
        /// </summary>
        public void DeleteChecklist(Guid id)
        {
            ThreadPool.QueueUserWorkItem(w =>
            {
                _dataContext.Checklists.HardDeleteChecklist(id);
            });
        }

        /// <summary>
        /// Only the event record happens on the calling thread. The work item reads
        /// CurrentChecklist and OriginalChecklist when it runs, so both must still be set then or
        /// it throws on a null reference.
        /// </summary>
        public void UndeleteChecklist()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Checklist undeleted from sync delete");

            ThreadPool.QueueUserWorkItem(w =>
            {
                var checklist = _session.CurrentChecklist;
                // The deleted-changed and modified stamps get the same user ID but separate
                // DateTime.Now reads, so their times can differ slightly.
                checklist.Deleted = false;
                checklist.LastDeletedChangedByUserId = _settings.UserID;
                checklist.LastDeletedChangedDate = DateTime.Now;
                checklist.LastModifiedByUserId = _settings.UserID;
                checklist.LastModifiedDate = DateTime.Now;
                checklist.Status = ChecklistStatus.Editing;
                _dataContext.Checklists.Update(checklist);

                // Only the in-memory original is marked ReadyForUpload; the stored copy keeps the
                // Editing status set above.
                _session.OriginalChecklist.Status = ChecklistStatus.ReadyForUpload;
            });
        }

        /// <summary>
        /// Each read builds a new instance, and this is the only dialog here flagged Destructive.
        /// </summary>
        public DialogContent ChecklistDeletedDialog => new DialogContent
        {
            Title = "Checklist deleted by another user",
            Message = "This checklist has been deleted by another user. Do you want to delete it too?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Keep",
            Destructive = true
        };

        #endregion

        #region Completed

        public DialogContent ChecklistCompletedDialog => new DialogContent
        {
            Title = "Checklist completed by another user",
            Message = "This checklist has been completed by another user. Do you want to complete it too?",
            PositiveButtonText = "Complete",
            NegativeButtonText = "Keep open"
        };

        public DialogContent ChecklistReopenedDialog => new DialogContent
        {
            Title = "Checklist re-opened by another user",
            Message = "This checklist has been re-opened by another user.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// With the default true, the other user's completion is accepted by clearing the session,
        /// and nothing is written to the store. With false, the store is told the checklist is
        /// uncompleted, and OriginalChecklist is stamped to match and then marked ReadyForUpload.
        /// </summary>
        public void MarkCompletedChecklistFromSync(bool completed = true)
        {
            if (completed)
            {
                ClearChecklistFromSession();
            }
            else
            {
                // This runs synchronously, unlike the delete paths, and needs CurrentChecklist to
                // be non-null.
                _dataContext.Checklists.SetChecklistCompleted(_session.CurrentChecklist.Id, false, _session.CurrentChecklist.AnimalGroupBPNumber, _settings.UserID);
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Checklist uncompleted from sync complete");
                _session.OriginalChecklist.Completed = false;
                _session.OriginalChecklist.LastCompletedChangedByUserId = _settings.UserID;
                _session.OriginalChecklist.LastCompletedChangedDate = DateTime.Now;
                _session.OriginalChecklist.Status = ChecklistStatus.ReadyForUpload;
            }
        }

        #endregion

        #region Update

        public DialogContent ChecklistUpdatedDialog => new DialogContent
        {
            Title = "Checklist updated by another user",
            Message = "This checklist has been updated by another user.",
            PositiveButtonText = "OK"
        };

        public void ClearChecklistFromSession()
        {
            _session.CurrentChecklist = null;
            _session.CurrentChecklistAnimalIds = null;
            _session.OriginalChecklist = null;
        }
        #endregion
    }
}
