/*
 * Extra detail for a recent activity: source system and id, submitter and impersonator, an
 * activity Guid and the submission type.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class RecentActivityInformationDTO
    {
        public RecentActivityInformationDTO() { }


        [DataMember]
        public string SourceSystem { get; set; }

        [DataMember]
        public string SourceId { get; set; }

        [DataMember]
        public string SubmitterId { get; set; }

        [DataMember]
        public string ImpersonatorId { get; set; }

        /// <summary>
        /// Typed as object, so its serialized form depends on whatever runtime value the sender or
        /// the deserializer puts here.
        /// </summary>
        [DataMember]
        public object AnimalIdentifier { get; set; }

        [DataMember]
        public Guid ActivityId { get; set; }

        [DataMember]
        public string SubmissionType { get; set; }
    }
}
