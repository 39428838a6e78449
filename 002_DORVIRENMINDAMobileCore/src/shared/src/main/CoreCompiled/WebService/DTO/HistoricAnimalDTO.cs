/*
 * Serializable record of one animal from a historic lookup. It holds the animal's key, name and
 * location, plus nested contracts for its birth id, Eid, AhbId, management number and preferred
 * identifier. Each nested contract is a separate reference, so any of them stays null when the
 * payload leaves it out.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricAnimalDTO
    {
        [DataMember] public int AnimalKey { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public HistoricBirthIdDTO BirthId { get; set; }
        [DataMember] public HistoricEidDTO Eid { get; set; }
        [DataMember] public HistoricAhbIdDTO AhbId { get; set; }
        [DataMember] public HistoricManagementNumberDTO ManagementNumber { get; set; }
        [DataMember] public HistoricPreferredIdentifierDTO PreferredIdentifier { get; set; }
        [DataMember] public string Location { get; set; }
    }
}
