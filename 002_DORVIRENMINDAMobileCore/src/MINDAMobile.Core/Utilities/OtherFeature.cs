/*
 * Feature switches 0 to 5; EditUnsentEvents, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public enum OtherFeature
	{
		EditUnsentEvents,
		DatabaseLogging,
		BreakdownDetails,
		OutboxNotificationBadge,
		ShowSDSLATag,
		TargetMating
	}
}
