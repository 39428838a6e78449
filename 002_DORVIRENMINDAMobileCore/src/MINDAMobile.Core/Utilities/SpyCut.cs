/*
 * Feature release states; the New label is " New " with a space on each side.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public enum FeatureStatus
    {
		[Description("Pre-release")]
		Prerelease,
		Beta,
		[Description(" New ")]
		New,
		Live,
		Updated,
        [Description("NAIT")]
        Nait,
        NotYetReleased
	}
}
