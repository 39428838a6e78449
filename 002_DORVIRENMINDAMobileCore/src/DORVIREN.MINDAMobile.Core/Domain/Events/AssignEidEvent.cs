using DORVIREN.MINDAMobile.Core.Domain.Model;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    //Doubles as the contract for a POST, a PUT (through subclassing) and a reponse
    //W.r.t subclassing note that a PUT has no other values.
    //and we create it from a POST by copying data it's enough to just
    //if it's already POSTed then that's all we need
    public class AssignEidEvent : AnimalEventBase<AssignEidEventData>
    {
        public bool MatchesForBatchingEvents(AssignEidEvent newEvent)
        {
            if (newEvent != null)
            {
                if (Data.NaitDestinationName == newEvent.Data.NaitDestinationName &&
                    Data.NaitDestinationNumber == newEvent.Data.NaitDestinationNumber)
                {
                    return true;
                }
            }
            return false;
        }
    }

    [DataContract]
    public class AssignEidEventData
    {
        [DataMember]
        public string Eid { get; set; }
        [DataMember]
        public string NaitDestinationName { get; set; }
        [DataMember]
        public int? NaitDestinationNumber { get; set; }
        [DataMember]
        public MindaEnum ReplacementReason { get; set; }
    }
}
