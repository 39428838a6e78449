/*
 * Data contract that summarises one lactation: days in milk, parturition and dry-off dates, and
 * totals for volume, fat, protein and solids. Most measures come in pairs of a value and an Excess
 * value. Each measure group also has a flag saying whether it is derived. The class computes none
 * of these figures and only carries what it is given.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class LactationDTO
    {
        #region UI PROPERTIES

        [DataMember]
        public int DaysInMilk { get; set; }

        [DataMember]
        public int ExcessDaysInMilk { get; set; }

        #endregion

        /// <summary>
        /// Both dates are nullable, so either one can be missing independently of the other.
        /// </summary>
        [DataMember]
        public System.DateTime? ParturitionDate { get; set; }

        [DataMember]
        public System.DateTime? DryOffDate { get; set; }

        #region UI PROPERTIES

        [DataMember]
        public double Volume { get; set; }

        [DataMember]
        public double ExcessVolume { get; set; }

        [DataMember]
        public bool VolumeIsDerived { get; set; }

        [DataMember]
        public double FatKg { get; set; }

        [DataMember]
        public double ExcessFatKg { get; set; }

        [DataMember]
        public double FatPercentage { get; set; }

        [DataMember]
        public double ExcessFatPercentage { get; set; }

        [DataMember]
        public bool FatIsDerived { get; set; }

        [DataMember]
        public double ProteinKg { get; set; }

        [DataMember]
        public double ExcessProteinKg { get; set; }

        [DataMember]
        public double ProteinPercentage { get; set; }

        [DataMember]
        public double ExcessProteinPercentage { get; set; }

        [DataMember]
        public bool ProteinIsDerived { get; set; }

        /// <summary>
        /// Solids carry only kilogram values, with no percentage pair like the fat and protein
        /// groups.
        /// </summary>
        [DataMember]
        public double SolidsKg { get; set; }

        [DataMember]
        public double ExcessSolidsKg { get; set; }

        [DataMember]
        public bool SolidsKgIsDerived { get; set; }

        #endregion
    }
}
