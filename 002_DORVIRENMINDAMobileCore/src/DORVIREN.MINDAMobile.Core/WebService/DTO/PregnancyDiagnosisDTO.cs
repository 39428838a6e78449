/*
 * Carries a pregnancy diagnosis from the web service: an optional date and a status string, each a
 * data-contract member.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PregnancyDiagnosisDTO
    {
        [DataMember]
        public DateTime? Date { get; set; }

        [DataMember]
        public string Status { get; set; }
    }
}
