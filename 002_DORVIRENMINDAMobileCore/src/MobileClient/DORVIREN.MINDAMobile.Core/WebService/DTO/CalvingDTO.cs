/*
 * One calving record: the calf, its date, sex, fate, assistance level and notes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class CalvingDTO
    {
        [DataMember]
        public string BirthId { get; set; }

        [DataMember]
        public DateTime CalvingDate { get; set; }

        [DataMember]
        public int CalfSex { get; set; }

        [DataMember]
        public int CalfFate { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public int CalfAnimalKey { get; set; }

        [DataMember]
        public int AssistanceLevel { get; set; }

        /// <summary>
        /// Sent as a sequence of integer codes, not text.
        /// </summary>
        [DataMember]
        public IEnumerable<int> Comments { get; set; }
    }
}
