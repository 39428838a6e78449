/*
 * Wearable event type, only Heat, and status, where Unseen is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum WearableEventType
    {
        Heat
    }

    public enum WearableEventStatus
    {
        Unseen,
        Seen,
        Processed,
        Deleted
    }
}
