/*
 * Turns a domain pregnancy diagnosis event into the web service shape. The base class takes the
 * shared event and cow data, then CopyValuesFromEvent maps the diagnosis, the age and the foetal
 * count to the integer codes the contract uses. A static helper maps the DTO diagnosis enum back
 * to the domain one.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PregnancyDiagnosisEventDTO : AnimalEventDTO
    {
        [DataMember]
        public int PregnancyStatus { get; set; }

        [DataMember]
        public PregnancyDuration PregnancyDuration { get; set; }

        [DataMember]
        public string AssessorPtptCode { get; set; }

        [DataMember]
        public int? NumberOfFoetusObserved { get; set; }

        public PregnancyDiagnosisEventDTO(PregnancyDiagnosisEvent animalEvent, AssociatedCow associatedCow) 
            : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent);
        }

        public void CopyValuesFromEvent(PregnancyDiagnosisEvent animalEvent)
        {
            PregnancyStatus = MapDiagnosis(animalEvent.Data.Diagnosis);
            // A duration is sent only when both the age and its unit are known. If either is null
            // the whole object is null, so Age 8 with a null AgeUnit gives no duration.
            PregnancyDuration = animalEvent.Data.Age == null || animalEvent.Data.AgeUnit == null
                                ? null
                                : new PregnancyDuration() { Value = animalEvent.Data.Age.Value, Unit = (int)animalEvent.Data.AgeUnit.Value };
            // A blank or whitespace assessor leaves AssessorPtptCode as it was, which is null on a
            // new instance.
            if (!string.IsNullOrWhiteSpace(animalEvent.Data.Assessor))
            {
                AssessorPtptCode = animalEvent.Data.Assessor;
            }

            NumberOfFoetusObserved = MapNumberOfFoeti(animalEvent.Data.FoetalCount);
        }

        /// <summary>
        /// Maps the foetal count to a number, giving 0 for unable to determine and 5 for multiple;
        /// null or any other value gives null.
        /// </summary>
        private int? MapNumberOfFoeti(PregnancyDiagnosisFoetalCount? pdFoetalCount)
        {
            return pdFoetalCount switch
            {
                PregnancyDiagnosisFoetalCount.UnableToDetermine => 0,
                PregnancyDiagnosisFoetalCount.One => 1,
                PregnancyDiagnosisFoetalCount.Two => 2,
                PregnancyDiagnosisFoetalCount.Three => 3,
                PregnancyDiagnosisFoetalCount.Four => 4,
                PregnancyDiagnosisFoetalCount.Multiple => 5,
                _ => null
            };
        }

        public PregnancyDiagnosisEventDTO() { }

        /// <summary>
        /// Unknown diagnosis values become -1 rather than throwing.
        /// </summary>
        private int MapDiagnosis(PregnancyDiagnosis diagnosis)
        {
            return diagnosis switch
            {
                PregnancyDiagnosis.Empty => 0,
                PregnancyDiagnosis.Pregnant => 1,
                PregnancyDiagnosis.Doubtful => 2,
                _ => -1
            };
        }

        /// <summary>
        /// Any DTO value outside the three known ones falls back to Doubtful.
        /// </summary>
        public static PregnancyDiagnosis MapDTODiagnosisToDiagnosis(PDDiagnosisDTO dtoDiagnosis)
        {
            return dtoDiagnosis switch
            {
                PDDiagnosisDTO.Empty => PregnancyDiagnosis.Empty,
                PDDiagnosisDTO.Pregnant => PregnancyDiagnosis.Pregnant,
                PDDiagnosisDTO.Doubtful => PregnancyDiagnosis.Doubtful,
                _ => PregnancyDiagnosis.Doubtful
            };
        }
    }
}
