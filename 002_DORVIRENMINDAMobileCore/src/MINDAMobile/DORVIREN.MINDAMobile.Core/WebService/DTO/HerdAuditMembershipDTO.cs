/*
 * Maps one HerdAuditMembership, which links a HerdAuditId to an AnimalKey, into a serializable
 * form with its state, entered id, note and change tracking. HerdAuditDTO builds one of these for
 * each animal.
 */
using System;
using System.Runtime.Serialization;

using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HerdAuditMembershipDTO
    {
        public HerdAuditMembershipDTO() { }
        /// <summary>
        /// Copies each field as it is; only UploadedDate is derived.
        /// </summary>
        public HerdAuditMembershipDTO(HerdAuditMembership membership)
        {
            Id = membership.Id;
            AnimalGroupBPNumber = membership.AnimalGroupBPNumber;
            HerdAuditId = membership.HerdAuditId;
            AnimalKey = membership.AnimalKey;
            CreatedByUserId = membership.CreatedByUserId;
            CreatedDate = membership.CreatedDate;
            LastModifiedByUserId = membership.LastModifiedByUserId;
            LastModifiedDate = membership.LastModifiedDate;
            Deleted = membership.Deleted;
            LastDeletedChangedByUserId = membership.LastDeletedChangedByUserId;
            LastDeletedChangedDate = membership.LastDeletedChangedDate;
            HerdAuditAnimalState = membership.HerdAuditAnimalState;
            LastHerdAuditStateChangedByUserId = membership.LastHerdAuditStateChangedByUserId;
            LastHerdAuditStateChangedDate = membership.LastHerdAuditStateChangedDate;
            HerdAuditEnteredId = membership.HerdAuditEnteredId;
            HerdAuditNote = membership.HerdAuditNote;
            // Uses the same fallback as the parent audit: a null source UploadedDate becomes
            // DateTime.Now at construction, so a parent and its members built in one pass can
            // differ by a few ticks.
            UploadedDate = membership.UploadedDate ?? DateTime.Now;
        }
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string AnimalGroupBPNumber { get; set; }

        [DataMember]
        public Guid HerdAuditId { get; set; }

        /// <summary>
        /// AnimalKey is nullable, so a membership can be sent without an animal key.
        /// </summary>
        [DataMember]
        public int? AnimalKey { get; set; }

        [DataMember]
        public string CreatedByUserId { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public string LastModifiedByUserId { get; set; }

        [DataMember]
        public DateTime LastModifiedDate { get; set; }

        [DataMember]
        public bool Deleted { get; set; }

        [DataMember]
        public string LastDeletedChangedByUserId { get; set; }

        [DataMember]
        public DateTime? LastDeletedChangedDate { get; set; }

        /// <summary>
        /// The domain enum is used directly, so the values sent follow that enum's definition.
        /// </summary>
        [DataMember]
        public HerdAuditAnimalState HerdAuditAnimalState { get; set; }

        [DataMember]
        public string LastHerdAuditStateChangedByUserId { get; set; }

        [DataMember]
        public DateTime? LastHerdAuditStateChangedDate { get; set; }

        [DataMember]
        public string HerdAuditEnteredId { get; set; }

        [DataMember]
        public string HerdAuditNote { get; set; }

        [DataMember]
        public DateTime UploadedDate { get; set; }
    }
}
