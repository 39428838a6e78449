/*
 * A dated condition score in an animal's history.
 */
using System.Runtime.Serialization;
using System;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class BodyConditionScoreDTO
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public decimal ConditionScore { get; set; }
    }
}
