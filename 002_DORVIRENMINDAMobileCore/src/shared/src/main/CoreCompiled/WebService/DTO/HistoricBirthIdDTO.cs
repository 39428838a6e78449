/*
 * Data contract for a birth identifier split into a prefix, a year and a sequence number, carried
 * with its preformatted text form.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricBirthIdDTO
    {
        [DataMember] public string Prefix { get; set; }
        [DataMember] public int Year { get; set; }
        [DataMember] public int SequenceNumber { get; set; }
        [DataMember] public string FormattedValue { get; set; }
    }
}
