/*
 * Data contract naming an identifier type together with the formatted text of that identifier.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricPreferredIdentifierDTO
    {
        [DataMember] public string Type { get; set; }
        [DataMember] public string FormattedId { get; set; }
    }
}
