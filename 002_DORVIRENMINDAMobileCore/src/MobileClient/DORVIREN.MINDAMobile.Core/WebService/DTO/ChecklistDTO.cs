/*
 * Turns a checklist and its animal memberships into one data contract. The mapping constructor
 * copies identity, name, type and each audit pair of user and date. It then converts every
 * membership through ChecklistMembershipDTO. The parameterless constructor leaves all members at
 * defaults for deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

[DataContract]
public class ChecklistDTO
{
    public ChecklistDTO()
    {
    }

    public ChecklistDTO(ChecklistWithChecklistMembership checklist)
    {
        this.Id = checklist.Id;
        this.Name = checklist.Name;
        this.Description = checklist.Description;
        this.AnimalGroupBPNumber = checklist.AnimalGroupBPNumber;
        // An explicit enum cast does not check the value, so an undefined source number is carried
        // through unchanged.
        this.Type = (ChecklistType)checklist.Type;
        
        this.CreatedByUserId = checklist.CreatedByUserId;
        this.CreatedDate = checklist.CreatedDate;
        this.LastModifiedByUserId = checklist.LastModifiedByUserId;
        this.LastModifiedDate = checklist.LastModifiedDate;
        this.LastNameDescriptionChangedByUserId = checklist.LastNameDescriptionChangedByUserId;
        this.LastNameDescriptionChangedDate = checklist.LastNameDescriptionChangedDate;
        // Each state flag is copied with its matching last-changed user and date. Completed and
        // deleted dates are nullable because the state may never have changed.
        this.Completed = checklist.Completed;
        this.LastCompletedChangedByUserId = checklist.LastCompletedChangedByUserId;
        this.LastCompletedChangedDate = checklist.LastCompletedChangedDate;
        this.Deleted = checklist.Deleted;
        this.LastDeletedChangedByUserId = checklist.LastDeletedChangedByUserId;
        this.LastDeletedChangedDate = checklist.LastDeletedChangedDate;

        // ToList projects eagerly, so the DTO holds a fixed list made when it is constructed.
        // Later changes to checklist.Animals are not seen. If Animals is null, Select throws.
        this.ChecklistMemberships = checklist.Animals.Select(m => new ChecklistMembershipDTO(m)).ToList();
    }

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string Description { get; set; }
    [DataMember]
    public string AnimalGroupBPNumber { get; set; }
    [DataMember]
    public ChecklistType Type { get; set; }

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
    /// Null while completion has never been changed. This differs from the non-nullable name and
    /// description date.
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
    public IEnumerable<ChecklistMembershipDTO> ChecklistMemberships { get; set; }
}
