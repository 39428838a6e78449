using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class CalvingEvent : AnimalEventBase<CalvingEventData>
    {
        public CalvingEvent()
        {
        }

        /// Whether the calf is being tagged with a BNG tag or a temporary tag.
        public bool IsTempTag { get; set; }
    }
}
