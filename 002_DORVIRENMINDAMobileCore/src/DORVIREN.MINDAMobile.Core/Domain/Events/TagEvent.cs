/*
 * Binds the generic animal event base to the TagEventData payload type.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Events;

public class TagEvent : AnimalEventBase<TagEventData>
{
}
