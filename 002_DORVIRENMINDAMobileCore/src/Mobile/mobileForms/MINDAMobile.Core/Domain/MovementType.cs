/*
 * Movement direction; Send, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum MovementType
    {
        Send,
        Receive
    }
}
