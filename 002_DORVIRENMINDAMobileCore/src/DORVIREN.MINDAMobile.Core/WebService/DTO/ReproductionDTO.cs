/*
 * Reproduction summary for the web service: the expected calving date and expected calf details,
 * sire identifiers and breed make-up, plus matings, the pregnancy diagnosis, calvings and heat
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ReproductionDTO
    {
        [DataMember]
        public DateTime? ExpectedCalvingDate { get; set; }

        /// <summary>
        /// Expected calf values here are ConfidenceValueDTO objects rather than bare numbers.
        /// </summary>
        [DataMember]
        public ConfidenceValueDTO ExpectedCalfBw { get; set; }

        [DataMember]
        public ConfidenceValueDTO ExpectedCalfPw { get; set; }

        /// <summary>
        /// The sire is given several ways: a numeric id, an official id, a bull code and a name,
        /// and each may be absent.
        /// </summary>
        [DataMember]
        public int? ExpectedCalfSire { get; set; }

        [DataMember]
        public string ExpectedCalfSireOfficialId { get; set; }

        [DataMember]
        public int? ExpectedCalfSireBullCode { get; set; }

        [DataMember]
        public string ExpectedCalfSireName { get; set; }

        [DataMember]
        public IEnumerable<BreedPortionDTO> ExpectedCalfSireBreed { get; set; }

        [DataMember]
        public bool? ExpectedCalfShortGestationLength { get; set; }

        [DataMember]
        public bool? ExpectedCalfEmbryoTransfer { get; set; }

        [DataMember]
        public string ExpectedCalfSemenProductType { get; set; }

        [DataMember]
        public string ExpectedCalfSemenProductCode { get; set; }

        [DataMember]
        public IEnumerable<MatingDTO> Matings { get; set; }

        [DataMember]
        public PregnancyDiagnosisDTO PregnancyDiagnosis { get; set; }

        [DataMember]
        public IEnumerable<CalvingDTO> Calvings { get; set; }

        [DataMember]
        public IEnumerable<DateTime> Heats { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays distinct from false.
        /// </summary>
        [DataMember]
        public bool? IsDueDateBasedOnAgedPregnancyDiagnosis { get; set; }
    }
}
