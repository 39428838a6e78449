/*
 * A movement event whose data is NaitMovementEventData.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public class NaitMovementEvent : AnimalEventBase<NaitMovementEventData>
    {
    }
}
