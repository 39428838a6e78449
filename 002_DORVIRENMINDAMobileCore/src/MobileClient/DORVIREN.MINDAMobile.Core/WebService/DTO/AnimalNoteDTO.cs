/*
 * Copies an animal note into a data contract member by member. The parameterless constructor
 * leaves every member at its default for deserialization. The mapping constructor copies identity,
 * category, text and audit fields straight across with no conversion.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

[DataContract]
public class AnimalNoteDTO
{
    public AnimalNoteDTO()
    {
    }

    public AnimalNoteDTO(AnimalNote note)
    {
        Id = note.Id;
        // The source property is spelled AnimalGroupBpNumber. The serialized member name keeps the
        // upper-case BP.
        AnimalGroupBPNumber = note.AnimalGroupBpNumber;
        AnimalKey = note.AnimalKey;
        CategoryId = note.CategoryId;
        Note = note.Note;
        CreatedByUserId = note.CreatedByUserId;
        // Dates are copied as they are, with no kind adjustment, unlike AnimalEventDTO.Date.
        CreatedDate = note.CreatedDate;
        LastModifiedByUserId = note.LastModifiedByUserId;
        LastModifiedDate = note.LastModifiedDate;
    }

    [DataMember]
    public Guid Id { get; set; }
    [DataMember]
    public string AnimalGroupBPNumber { get; set; }
    [DataMember]
    public int AnimalKey { get; set; }
    [DataMember]
    public int CategoryId { get; set; }
    [DataMember]
    public string Note { get; set; }
    [DataMember]
    public string CreatedByUserId { get; set; }
    [DataMember]
    public DateTime CreatedDate { get; set; }
    [DataMember]
    public string LastModifiedByUserId { get; set; }
    [DataMember]
    public DateTime LastModifiedDate { get; set; }
}
