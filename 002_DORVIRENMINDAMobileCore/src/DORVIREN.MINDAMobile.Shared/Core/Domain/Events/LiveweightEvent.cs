/*
 * A liveweight event whose data is LiveweightEventData.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public class LiveweightEvent : AnimalEventBase<LiveweightEventData>
    {
    }
}
