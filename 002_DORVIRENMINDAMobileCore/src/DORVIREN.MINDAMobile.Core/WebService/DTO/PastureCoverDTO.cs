/*
 * A single pasture cover reading with its date and source, carried in PaddockDTO's list under the
 * same 'Field'-suffixed wire names.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PastureCoverDTO
    {
        [DataMember(Name = "coverField")] public decimal Cover { get; set; }

        [DataMember(Name = "dateField")] public DateTime Date { get; set; }

        [DataMember(Name = "sourceField")] public string Source { get; set; }
    }
}
