/*
 * Data contract pairing an Eid number string with the date and time it started.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricEidDTO
    {
        [DataMember] public string Number { get; set; }
        [DataMember] public DateTime Start { get; set; }
    }
}
