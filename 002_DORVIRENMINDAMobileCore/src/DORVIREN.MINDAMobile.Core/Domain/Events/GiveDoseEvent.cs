using DORVIREN.MINDAMobile.Core.Domain.Model;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    //Doubles as the contract for a POST, a PUT (through subclassing) and a response
    //W.r.t subclassing note that a PUT has no other values
    //and we create it from a POST by copying data it's enough to just
    //if it's already POSTed then that's all we need
    public class GiveDoseEvent : AnimalEventBase<GiveDoseEventData>
    {
    }

    [DataContract]
    public class GiveDoseEventData
    {
        [DataMember]
        public Guid HealthPlanId { get; set; }
        [DataMember]
        public Guid PlannedDoseId { get; set; }
        [DataMember]
        public string DoseSummary { get; set; }
    }
}
