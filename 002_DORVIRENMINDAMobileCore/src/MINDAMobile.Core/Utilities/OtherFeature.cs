namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public enum OtherFeature
	{
		EditUnsentEvents,
		DatabaseLogging
	}
}
