/*
 * Treatment part of a health record: product code and details, dose amount with its unit as text
 * and as a nullable enum, planned doses, a summary and batch data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ReferenceTreatmentDTO
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public ReferenceProductDTO Product { get; set; }

        [DataMember]
        public decimal? DoseAmount { get; set; }

        [DataMember]
        public string DoseUnitOfMeasureValue { get; set; }

        [DataMember]
        public ReferenceDoseUnitOfMeasureDTO? DoseUnitOfMeasure { get; set; }

        /// <summary>
        /// Each planned dose has a planned date and an administered date that may be null.
        /// </summary>
        [DataMember]
        public List<ReferenceTreatmentPlannedDoseDTO> PlannedDoses { get; set; }

        [DataMember]
        public ReferenceTreatmentSummaryDTO Summary { get; set; }

        [DataMember]
        public DateTimeOffset? BatchExpiryDate { get; set; }

        [DataMember]
        public string BatchNumber { get; set; }
    }
}
