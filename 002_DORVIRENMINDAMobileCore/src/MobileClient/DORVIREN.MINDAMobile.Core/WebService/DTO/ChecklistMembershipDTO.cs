/*
 * Copies one animal's membership in a checklist into a data contract. It links the animal key to a
 * checklist ID and carries the created and modified audit fields. It also carries the checked and
 * deleted flags, each with the user and date of its last change. ChecklistDTO builds one of these
 * for every animal in a checklist.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

[DataContract]
public class ChecklistMembershipDTO
{
    public ChecklistMembershipDTO()
    {
    }

    public ChecklistMembershipDTO(ChecklistMembership membership)
    {
        this.Id = membership.Id;
        this.AnimalGroupBPNumber = membership.AnimalGroupBPNumber;
        this.ChecklistId = membership.ChecklistId;
        this.AnimalKey = membership.AnimalKey;
        this.CreatedByUserId = membership.CreatedByUserId;
        this.CreatedDate = membership.CreatedDate;
        this.LastModifiedByUserId = membership.LastModifiedByUserId;
        this.LastModifiedDate = membership.LastModifiedDate;

        // Checked and Deleted are independent flags, each tracked with its own last-changed user
        // and date.
        this.Checked = membership.Checked;
        this.LastCheckedChangedByUserId = membership.LastCheckedChangedByUserId;
        this.LastCheckedChangedDate = membership.LastCheckedChangedDate;
        this.Deleted = membership.Deleted;
        this.LastDeletedChangedByUserId = membership.LastDeletedChangedByUserId;
        this.LastDeletedChangedDate = membership.LastDeletedChangedDate;
    }

    [DataMember]
    public Guid Id { get; set; }
    [DataMember]
    public string AnimalGroupBPNumber { get; set; }
    [DataMember]
    public Guid ChecklistId { get; set; }
    [DataMember]
    public int AnimalKey { get; set; }

    [DataMember]
    public string CreatedByUserId { get; set; }
    [DataMember]
    public DateTime CreatedDate { get; set; }
    [DataMember]
    public string LastModifiedByUserId { get; set; }
    [DataMember]
    public DateTime LastModifiedDate { get; set; }
    [DataMember]
    public bool Checked { get; set; }
    [DataMember]
    public string LastCheckedChangedByUserId { get; set; }
    /// <summary>
    /// Nullable, so a membership whose checked state was never changed sends null.
    /// </summary>
    [DataMember]
    public DateTime? LastCheckedChangedDate { get; set; }
    [DataMember]
    public bool Deleted { get; set; }
    [DataMember]
    public string LastDeletedChangedByUserId { get; set; }
    [DataMember]
    public DateTime? LastDeletedChangedDate { get; set; }
}
