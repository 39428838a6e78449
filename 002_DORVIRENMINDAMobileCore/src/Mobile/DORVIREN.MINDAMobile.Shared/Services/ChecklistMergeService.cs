/*
 * Merges a downloaded checklist or checklist membership into the local object in place. Each group
 * of fields is merged by its own change timestamp. A group is taken from the downloaded copy when
 * its timestamp is newer, and for the completed, deleted and checked groups also when the local
 * timestamp is null. Otherwise local values stay. Both merges end by setting Downloaded.
 */
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public static class ChecklistMergeService
    {
        public static void MergeChecklistData(Checklist localChecklist, Checklist downloadedChecklist)
        {
            if (downloadedChecklist.LastModifiedDate > localChecklist.LastModifiedDate)
            {
                localChecklist.LastModifiedByUserId = downloadedChecklist.LastModifiedByUserId;
                localChecklist.LastModifiedDate = downloadedChecklist.LastModifiedDate;
            }

            // When the name timestamps are equal, the downloaded Name is still taken but the local
            // Description is kept.
            if (downloadedChecklist.LastNameDescriptionChangedDate > localChecklist.LastNameDescriptionChangedDate)
            {
                localChecklist.Name = downloadedChecklist.Name;
                localChecklist.Description = downloadedChecklist.Description;
                localChecklist.LastNameDescriptionChangedByUserId = downloadedChecklist.LastNameDescriptionChangedByUserId;
                localChecklist.LastNameDescriptionChangedDate = downloadedChecklist.LastNameDescriptionChangedDate;
            }
            else if (downloadedChecklist.LastNameDescriptionChangedDate == localChecklist.LastNameDescriptionChangedDate)
            {
                localChecklist.Name = downloadedChecklist.Name;
            }

            // A null local date always takes the downloaded values. A set local date with a null
            // downloaded date keeps the local ones, because the lifted comparison is false.
            if (localChecklist.LastCompletedChangedDate == null || downloadedChecklist.LastCompletedChangedDate > localChecklist.LastCompletedChangedDate)
            {
                localChecklist.Completed = downloadedChecklist.Completed;
                localChecklist.LastCompletedChangedByUserId = downloadedChecklist.LastCompletedChangedByUserId;
                localChecklist.LastCompletedChangedDate = downloadedChecklist.LastCompletedChangedDate;
            }

            if (localChecklist.LastDeletedChangedDate == null || downloadedChecklist.LastDeletedChangedDate > localChecklist.LastDeletedChangedDate)
            {
                localChecklist.Deleted = downloadedChecklist.Deleted;
                localChecklist.LastDeletedChangedByUserId = downloadedChecklist.LastDeletedChangedByUserId;
                localChecklist.LastDeletedChangedDate = downloadedChecklist.LastDeletedChangedDate;
            }

            // Set whatever the comparisons decided.
            localChecklist.Downloaded = true;
        }
        /// <summary>
        /// Creation fields and the deleted-change user and date are copied unconditionally, even
        /// when the local change is newer. Only the modified and checked groups compare timestamps.
        /// </summary>
        public static void MergeChecklistMembership(ChecklistMembership localMembership, ChecklistMembership downloadedMembership)
        {
            localMembership.CreatedByUserId = downloadedMembership.CreatedByUserId;
            localMembership.CreatedDate = downloadedMembership.CreatedDate;
            localMembership.LastDeletedChangedByUserId = downloadedMembership.LastDeletedChangedByUserId;
            localMembership.LastDeletedChangedDate = downloadedMembership.LastDeletedChangedDate;

            if (downloadedMembership.LastModifiedDate > localMembership.LastModifiedDate)
            {
                localMembership.LastModifiedByUserId = downloadedMembership.LastModifiedByUserId;
                localMembership.LastModifiedDate = downloadedMembership.LastModifiedDate;
            }

            // Example: a local checked change at 09:00 and a downloaded one at 09:30 means the
            // downloaded Checked value and its user are taken.
            if (localMembership.LastCheckedChangedDate == null || downloadedMembership.LastCheckedChangedDate > localMembership.LastCheckedChangedDate)
            {
                localMembership.Checked = downloadedMembership.Checked;
                localMembership.LastCheckedChangedByUserId = downloadedMembership.LastCheckedChangedByUserId;
                localMembership.LastCheckedChangedDate = downloadedMembership.LastCheckedChangedDate;
            }

            localMembership.Downloaded = true;
        }
    }
}
