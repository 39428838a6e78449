/*
 * Data contract for one animal as received from the web service. It has no constructor logic, so
 * every member is filled by the serializer. Scalar members hold identity and worth figures. Nested
 * DTOs and collections carry ancestry, breed makeup, production, reproduction, health, contracts,
 * weights, condition scores and custom attributes. AnimalsResponse returns these in a sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AnimalDTO
    {
        [DataMember]
        public int AnimalKey { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string BirthId { get; set; }

        [DataMember]
        public string EId { get; set; }

        [DataMember]
        public string AhbId { get; set; }

        /// <summary>
        /// Nullable, so an animal without a management number or location number is sent as null,
        /// not zero.
        /// </summary>
        [DataMember]
        public int? ManagementNumber { get; set; }

        [DataMember]
        public int? NaitLocationNumber { get; set; }

        [DataMember]
        public bool IsDnaProfiled { get; set; }

        /// <summary>
        /// Nullable enum. Null when no profile code is given, separate from the IsDnaProfiled flag.
        /// </summary>
        [DataMember]
        public GeneTestProfileCode? DnaProfileCode { get; set; }

        [DataMember]
        public ConfidenceValueDTO BreedingWorth { get; set; }

        [DataMember]
        public ConfidenceValueDTO ProductionWorth { get; set; }

        [DataMember]
        public string A2Status { get; set; }

        [DataMember]
        public decimal? LactationWorth { get; set; }

        [DataMember]
        public DateTime BirthDate { get; set; }

        [DataMember]
        public AncestryDTO Ancestry { get; set; }

        /// <summary>
        /// Sent as a plain integer rather than an enum, so callers must interpret the number
        /// themselves.
        /// </summary>
        [DataMember]
        public int Sex { get; set; }

        /// <summary>
        /// Each portion pairs a breed code with a count of sixteenths. See BreedPortionDTO.
        /// </summary>
        [DataMember]
        public IEnumerable<BreedPortionDTO> Breed { get; set; }

        [DataMember]
        public ProductionDTO Production { get; set; }

        [DataMember]
        public ReproductionDTO Reproduction { get; set; }

        [DataMember]
        public IEnumerable<HealthRecordDTO> HealthRecords { get; set; }

        [DataMember]
        public ContractDTO ContractCalf { get; set; }

        [DataMember]
        public IEnumerable<ContractDTO> ContractMatings { get; set; }

        [DataMember]
        public IEnumerable<LiveweightDTO> Liveweights { get; set; }

        [DataMember]
        public IEnumerable<BodyConditionScoreDTO> BodyConditionScores { get; set; }

        [DataMember]
        public IEnumerable<CustomAttributeDTO> CustomAttributes { get; set; }
    }
}
