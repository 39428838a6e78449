/*
 * One recent activity entry from the web service, with its submitter, impersonator, type, date and
 * a nested information block. The date is a DateTimeOffset, so its offset travels with it.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class RecentActivityDTO
    {
        public RecentActivityDTO() { }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string AnimalGroupBpNumber { get; set; }

        [DataMember]
        public DateTimeOffset Date { get; set; }

        [DataMember]
        public string SubmitterId { get; set; }

        [DataMember]
        public string ImpersonatorId { get; set; }

        [DataMember]
        public string ActivityType { get; set; }

        [DataMember]
        public RecentActivityInformationDTO ActivityInformation { get; set; }
    }
}
