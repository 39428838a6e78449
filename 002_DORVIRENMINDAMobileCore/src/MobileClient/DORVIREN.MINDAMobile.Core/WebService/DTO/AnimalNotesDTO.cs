/*
 * A named list of note DTOs used as a collection contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

[DataContract]
public class AnimalNotesDTO : List<AnimalNoteDTO>
{
}
