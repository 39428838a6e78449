using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    //Doubles as the contract for a POST, a PUT (through subclassing) and a reponse
    //W.r.t subclassing note that a PUT has no other values
    //and we create it from a POST by copying data it's enough to just
    //if it's already POSTed then that's all we need
    public class CompleteHealthPlanEvent : AnimalEventBase<CompleteHealthPlanEventData>
    {
    }

    [DataContract]
    public class CompleteHealthPlanEventData
    {
        [DataMember]
        public Guid HealthPlanId { get; set; }
    }
}
