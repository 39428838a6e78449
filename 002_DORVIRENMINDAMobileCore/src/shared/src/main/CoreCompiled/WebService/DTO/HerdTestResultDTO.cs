using System.Runtime.Serialization;
using System;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    /// <summary>
    /// DTO for a herd test result.
    /// </summary>
    [DataContract]
    public class HerdTestResultDTO
    {
        /// <summary>
        /// The date associated with the herd test result.
        /// </summary>
        [DataMember]
        public DateTime HerdTestDate { get; set; }

        /// <summary>
        /// The somatic cell count value.
        /// </summary>
        [DataMember]
        public int SomaticCellCount { get; set; }

        /// <summary>
        /// Flag to determine whether somatic cell count exceeded.
        /// </summary>
        [DataMember]
        public bool SomaticCellCountExceeded { get; set; }

        /// <summary>
        /// The am volume associated with the herd test result.
        /// </summary>
        [DataMember]
        public double AmVolume { get; set; }

        /// <summary>
        /// Flag to determine if am volume is derived from milking events.
        /// </summary>
        [DataMember]
        public bool AmVolumeIsDerived { get; set; }

        /// <summary>
        /// The pm volume associated with the herd test result.
        /// </summary>
        [DataMember]
        public double PmVolume { get; set; }

        /// <summary>
        /// Flag to determine if pm volume is derived from milking events.
        /// </summary>
        [DataMember]
        public bool PmVolumeIsDerived { get; set; }

        /// <summary>
        /// The kg of fat associated with the herd test result.
        /// </summary>
        [DataMember]
        public double FatKg { get; set; }

        /// <summary>
        /// The percentage of fat associated with the herd test result.
        /// </summary>
        [DataMember]
        public double FatPercentage { get; set; }

        /// <summary>
        /// Flag to determine if fat is derived from milking events.
        /// </summary>
        [DataMember]
        public bool FatIsDerived { get; set; }

        /// <summary>
        /// The kg of protein associated with the herd test result.
        /// </summary>
        [DataMember]
        public double ProteinKg { get; set; }

        /// <summary>
        /// The percentage of protein associated with the herd test result.
        /// </summary>
        [DataMember]
        public double ProteinPercentage { get; set; }

        /// <summary>
        /// Flag to determine if protein is derived from milking events.
        /// </summary>
        [DataMember]
        public bool ProteinIsDerived { get; set; }

        /// <summary>
        /// The solids kg associated with the herd test result.
        /// </summary>
        [DataMember]
        public double SolidsKg { get; set; }

        /// <summary>
        /// Flag to determine if solids kg is derived from milking events.
        /// </summary>
        [DataMember]
        public bool SolidsKgIsDerived { get; set; }

        /// <summary>
        /// Flag to determine if the herd test result is for the current herd.
        /// </summary>
        [DataMember]
        public bool IsForCurrentHerd { get; set; }
    }
}
