/*
 * Holds a pregnancy diagnosis result with an optional foetal age, foetal count and assessor.
 * Animal has no DataMember attribute, so only the other stored fields are serialized. The display
 * properties turn the diagnosis and the age into text.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    [DataContract]
    public class PregnancyDiagnosisEventData
    {
        public Animal Animal { get; set; }

        [DataMember]
        public PregnancyDiagnosis Diagnosis { get; set; }

        /// <summary>
        /// Provide a displayable value, returns 'Pregnant' for a pregnant diagnosis
        /// </summary>
        public string DiagnosisDisplay
        {
            get
            {
                // The Pregnant case is spelled out; every other result uses the enum's
                // Description.
                if (DiagnosisIsPregnant)
                {
                    return "Pregnant";
                }else
                {
                    return Diagnosis.Description();
                }
            }
        }

        public bool DiagnosisIsPregnant
        {
            get
            {
                return Diagnosis == PregnancyDiagnosis.Pregnant;
            }
        }

        [DataMember]
        public PregnancyDiagnosisInterval? AgeUnit { get; set; }

        [DataMember]
        public int? Age { get; set; }

        [DataMember]
        public PregnancyDiagnosisFoetalCount? FoetalCount { get; set; }

        [DataMember]
        public string Assessor { get; set; }

        /// <summary>
        /// Null unless both Age and AgeUnit are set. Otherwise gives the number, then the
        /// lower-cased name of the unit member, then an "s" unless Age is 1. So Age 6 gets the "s"
        /// and Age 1 does not.
        /// </summary>
        public string AgeDisplay
        {
            get
            {
                if(Age == null || AgeUnit == null)
                {
                    return null;
                }

                var unit = AgeUnit.Value.ToString().ToLower();
                var pluralSuffix = Age.Value == 1 ? "" : "s";
                return $"{Age.Value} {unit}{pluralSuffix}";
            }
        }
    }
}
