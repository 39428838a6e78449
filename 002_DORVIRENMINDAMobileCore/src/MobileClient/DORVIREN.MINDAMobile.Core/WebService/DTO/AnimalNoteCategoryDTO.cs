/*
 * Maps an animal note category to the two members sent over the wire.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

[DataContract]
public class AnimalNoteCategoryDTO
{
    public AnimalNoteCategoryDTO()
    {
    }

    public AnimalNoteCategoryDTO(AnimalNoteCategory category)
    {
        Id = category.Id;
        // The domain CategoryName becomes Name on the wire.
        Name = category.CategoryName;
    }

    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public string Name { get; set; }
}
