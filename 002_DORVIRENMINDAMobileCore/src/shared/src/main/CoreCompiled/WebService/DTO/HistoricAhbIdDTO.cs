/*
 * Data contract for one historic identifier made of a herd number, a year and a sequence number,
 * carried alongside a preformatted text form.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricAhbIdDTO
    {
        [DataMember] public int HerdNumber { get; set; }
        [DataMember] public int Year { get; set; }
        [DataMember] public int SequenceNumber { get; set; }
        [DataMember] public string FormattedValue { get; set; }
    }
}
