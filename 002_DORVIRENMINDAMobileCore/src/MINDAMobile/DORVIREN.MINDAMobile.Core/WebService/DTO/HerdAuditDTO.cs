/*
 * Copies a HerdAuditWithMembership into a serializable audit record for upload. The constructor
 * maps each audit field one to one, including who last changed the name and description, the
 * completion flag and the deletion flag. It also converts every entry in Animals into a
 * HerdAuditMembershipDTO, so one call produces the audit together with all its memberships.
 * UploadedDate falls back to the current time when the source has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HerdAuditDTO
    {
        public HerdAuditDTO() { }
        /// <summary>
        /// Animals must not be null, because Select on a null sequence throws
        /// ArgumentNullException. An empty sequence gives an empty membership list.
        /// </summary>
        public HerdAuditDTO(HerdAuditWithMembership herdAudit)
        {
            Id = herdAudit.Id;
            Name = herdAudit.Name;
            GroupName = herdAudit.GroupName;
            SelectedGroupId = herdAudit.SelectedGroupId;
            Description = herdAudit.Description;
            AnimalGroupBPNumber = herdAudit.AnimalGroupBPNumber;
            CreatedByUserId = herdAudit.CreatedByUserId;
            CreatedDate = herdAudit.CreatedDate;
            LastModifiedByUserId = herdAudit.LastModifiedByUserId;
            LastModifiedDate = herdAudit.LastModifiedDate;
            LastNameDescriptionChangedByUserId = herdAudit.LastNameDescriptionChangedByUserId;
            LastNameDescriptionChangedDate = herdAudit.LastNameDescriptionChangedDate;
            Completed = herdAudit.Completed;
            LastCompletedChangedByUserId = herdAudit.LastCompletedChangedByUserId;
            LastCompletedChangedDate = herdAudit.LastCompletedChangedDate;
            Deleted = herdAudit.Deleted;
            LastDeletedChangedByUserId = herdAudit.LastDeletedChangedByUserId;
            LastDeletedChangedDate = herdAudit.LastDeletedChangedDate;
            // When the source has no upload date, the current local time at construction is used,
            // so two DTOs built from the same dateless audit carry different times.
            UploadedDate = herdAudit.UploadedDate ?? DateTime.Now;
            // ToList runs the projection at once, so items added to herdAudit.Animals later do not
            // appear in this DTO.
            HerdAuditMemberships = herdAudit.Animals.Select(m => new HerdAuditMembershipDTO(m)).ToList();
        }
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public Guid? SelectedGroupId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string AnimalGroupBPNumber { get; set; }

        [DataMember]
        public string CreatedByUserId { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public string LastModifiedByUserId { get; set; }

        [DataMember]
        public DateTime LastModifiedDate { get; set; }

        [DataMember]
        public string LastNameDescriptionChangedByUserId { get; set; }

        [DataMember]
        public DateTime LastNameDescriptionChangedDate { get; set; }

        [DataMember]
        public bool Completed { get; set; }

        [DataMember]
        public string LastCompletedChangedByUserId { get; set; }

        /// <summary>
        /// The completion and deletion change dates are nullable while the creation and
        /// modification dates are not, so these two can be null.
        /// </summary>
        [DataMember]
        public DateTime? LastCompletedChangedDate { get; set; }

        [DataMember]
        public bool Deleted { get; set; }

        [DataMember]
        public string LastDeletedChangedByUserId { get; set; }

        [DataMember]
        public DateTime? LastDeletedChangedDate { get; set; }

        [DataMember]
        public DateTime UploadedDate { get; set; }
        /// <summary>
        /// Declared as IEnumerable, but the constructor always assigns a List.
        /// </summary>
        [DataMember]
        public IEnumerable<HerdAuditMembershipDTO> HerdAuditMemberships { get; set; }
    }
}
