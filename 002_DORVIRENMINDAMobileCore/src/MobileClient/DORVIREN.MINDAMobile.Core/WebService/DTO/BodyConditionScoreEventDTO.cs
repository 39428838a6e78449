/*
 * Carries a body condition score event. The base constructor fills the shared event fields, and
 * this class adds the score.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class BodyConditionScoreEventDTO : AnimalEventDTO
    {
        [DataMember]
        public decimal ConditionScore { get; set; }

        public BodyConditionScoreEventDTO(BodyConditionScoreEvent animalEvent, AssociatedCow associatedCow)
            : base(animalEvent, associatedCow)
        {
            // The domain Score is sent as ConditionScore.
            this.ConditionScore = animalEvent.Data.Score;
        }

        public BodyConditionScoreEventDTO() : base()
        {
        }
    }
}
